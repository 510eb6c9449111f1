// The script system against the built sample site (issue 8): tests/data/sitescript.xml (a step of each class that
// runs without a user) run by RunFile; each step's class and final state is written out, as the run's log.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ScriptSiteTests : SiteTest
{
    readonly ITestOutputHelper output;
    public ScriptSiteTests(ITestOutputHelper output) { this.output = output; }

    // Steps that still fail on the sample site's scene (see the issue note): class, what is missing.
    static readonly string[] KnownGaps = {
        "hideobject", "showobject",   // ShaderHistoryItem: MR.materials[0] out of range once the site's transition ran (cause not found)
        "scriptaddbeacon",    // scene object "LShaft" with the light-shaft prefab child
        "scriptindicator",    // Resources prefab ScriptSystem/Indicators/2D/<Style> with a Text child
        "changecamera",       // "Feature Controls/Perspectives" with PerspectiveUI
        "setdata", "animatedata",   // OptimisedEnvBuild looked up on "Environment" (the scene has it on DataCore)
        "scriptsetoption",    // IconToolbar (and its PointerOverlayUI) not in the scene
        "refreshvision",      // DisplayModeBase looked up on Camera.main (the scene has it on DataCore)
        "emit", "pulseemitter",   // Resources particle prefabs have no ParticleSystem
        "scriptshowlevel" };  // LevelUI's list template

    void ReadySite()
    {
        StartClient("ardi-admin");
        GameObject Base = null;
        Assert.True(RunUntil(() => (Base = GameObject.Find("Dynamic Object Base")) != null
            && Base.GetComponentsInChildren<Identity>().Length >= 5 && log.Any(l => l.StartsWith("Transition Finished")), 30), "site not built");
        VRCameraState.VREnabled = false;
    }

    [Fact]
    public void SiteScriptRunsEachStep()
    {
        ReadySite();
        string file = Path.Combine(AppContext.BaseDirectory, "data", "sitescript.xml");
        ScriptSystem2 S = ScriptSystem2.RunFile(DataCore.GetCore(), file);
        var steps = new System.Collections.Generic.List<ScriptStep>();
        RunUntil(() => { for (int i = steps.Count; S.GetStep(i) != null; i++) steps.Add(S.GetStep(i)); return steps.Count > 0 && steps.Last().State == ScriptStep.StepStyle.blocking; }, 30);
        var alarms = DataCore.GetCore().GetComponent<AlarmManager>().CurrentAlarms.Select(a => a.Name).ToList();
        foreach (ScriptStep st in steps) output.WriteLine(st.GetType().Name + ": " + st.State);
        foreach (string a in alarms) output.WriteLine("alarm: " + a);
        Assert.Equal(95, steps.Count);   // 93 elements, the for's second pause, the closing block
        Assert.Equal(ScriptStep.StepStyle.blocking, steps.Last().State);   // reached the end
        ScriptSystem2.SkipAll();   // the closing block waits on the steps that never finish (magnify, guideto, ...)
        string[] troubled = alarms.Where(a => a.StartsWith("Trouble Running Script: "))
            .Select(a => a.Substring(24, a.IndexOf(':', 24) - 24)).ToArray();
        Assert.Equal(KnownGaps, troubled);
        // the closing block still waits after SkipAll on the never-finishing steps: the script is not removed (issue note)
    }

    [Fact]
    public void SelectAssetOpensThePanelAndSetPropertyKeepsItsValue()
    {
        ReadySite();
        ScriptSystem2.Run(null, "<script><setproperty target=\"Tank A.Temperature\" amount=\"55\"/><selectasset target=\"/Pump P-1\"/></script>");
        RunUntil(() => false, 3);   // several live-data polls: only changed points come back, the set value stays
        Assert.Equal("55", InteractionSystem.GetProp("Tank A.Temperature").Value);
        Assert.Equal("Pump P-1", VEMouseUI.Instance.GetSelection().name);
        Assert.Equal("Pump P-1", VEMouseUI.Instance.GetSelectionUI().GetComponentsInChildren<UnityEngine.UI.Text>()
            .First(t => t.name == "AssetName").text);
        Assert.Empty(DataCore.GetCore().GetComponent<AlarmManager>().CurrentAlarms);
    }
}
