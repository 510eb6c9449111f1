using UnityEngine;

public class LODHideContents : MonoBehaviour
{
    public AdvancedLOD.LODItem.HideMode Mode = AdvancedLOD.LODItem.HideMode.hidecontents;
    public AdvancedLOD.LODLevel Level = AdvancedLOD.LODLevel.far;

    void Start()
    {
        AdvancedLOD.RegisterHideContents(this.gameObject, Mode, (int)Level); // object will register under parent base within AdvancedLOD

        Destroy(this); // remove this component from the tree once it has registered.
    }

}
