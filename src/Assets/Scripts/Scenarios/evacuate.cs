/// <summary>
/// Scenario step that triggers the core's evacuation points, if present, then finishes immediately.
/// </summary>
public class evacuate : ScriptStep {

    public override void Begin() {
        EvacuationPoints E = DataCore.GetCore().GetComponent<EvacuationPoints>();
        if (E != null) {
            E.Trigger();
        }
        Finished();
    }
}
