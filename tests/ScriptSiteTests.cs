// The script system against the built sample site (issue 8): tests/data/sitescript.xml run by RunFile; each
// step's class and final state is written out, as the run's log.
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

    [Fact]
    public void SiteScriptRunsEachStep()
    {
        StartClient("ardi-admin");
        GameObject Base = null;
        Assert.True(RunUntil(() => (Base = GameObject.Find("Dynamic Object Base")) != null
            && Base.GetComponentsInChildren<Identity>().Length >= 5, 20), "site not built");
        VRCameraState.VREnabled = false;
        string file = Path.Combine(AppContext.BaseDirectory, "data", "sitescript.xml");
        ScriptSystem2 S = ScriptSystem2.RunFile(DataCore.GetCore(), file);
        var steps = new System.Collections.Generic.List<ScriptStep>();
        RunUntil(() => { for (int i = steps.Count; S != null && S.GetStep(i) != null; i++) steps.Add(S.GetStep(i)); return S == null || (steps.Count > 0 && !S.Playing); }, 20);
        var alarms = DataCore.GetCore().GetComponent<AlarmManager>().CurrentAlarms.Select(a => a.Name).ToList();
        foreach (ScriptStep st in steps) output.WriteLine(st.GetType().Name + ": " + st.State);
        foreach (string a in alarms) output.WriteLine("alarm: " + a);
        lock (log) foreach (string l in log.Where(l => l.Contains("Trouble") || l.Contains("Exception"))) output.WriteLine("log: " + l);
        Assert.Equal(21, steps.Count);   // 19 elements, the for's second pause, the closing block
        Assert.All(steps, st => Assert.True(st.State == ScriptStep.StepStyle.stopped || st.State == ScriptStep.StepStyle.finished));
        Assert.True(RunUntil(() => DataCore.GetCore().GetComponent<ScriptSystem2>() == null, 2));   // removed itself
    }
}
