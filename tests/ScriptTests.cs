// The script system: ScriptSystem2 parses an XML script and runs its steps in order on the startup
// scene's DataCore (ScriptSystemNewUI, AlarmManager); the sample-site run is in ScriptSiteTests.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ScriptTests : IDisposable
{
    readonly System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();

    public ScriptTests()
    {
        Application.logMessageReceived += (t, st, type) => { if (type == LogType.Exception) log.Add(t); };
        EngineHost.Reset();
        DataCore.Core = null;
        InterScene.Core = null;
        StartScene.Build();
        VRCameraState.VREnabled = false;   // the scene's VRCameraState (not in the startup scene yet) clears it on enable
        EngineHost.Step(1 / 30f);
    }

    public void Dispose()
    {
        EngineHost.Reset();
        DataCore.Core = null;
        InterScene.Core = null;
    }

    static void Frames(int n, float dt = 1 / 30f) { for (int i = 0; i < n; i++) EngineHost.Step(dt); }

    static string[] Errors() => DataCore.GetCore().GetComponent<AlarmManager>().CurrentAlarms.Select(a => a.Name).ToArray();

    [Fact]
    public void RunsStepsInOrderAndRemovesItself()
    {
        var a = new GameObject("A");
        var b = new GameObject("B");
        ScriptSystem2 S = ScriptSystem2.Run(null, "<script><disable target=\"A\"/><delay duration=\"0.5\"/><disable target=\"B\"/></script>");
        Assert.False(a.activeSelf);
        Assert.True(b.activeSelf);   // the delay blocks
        Assert.True(S.Playing);
        Frames(30);
        Assert.False(b.activeSelf);
        Assert.Empty(Errors());
        Assert.Null(DataCore.GetCore().GetComponent<ScriptSystem2>());
    }

    // A script started on a fresh ScriptSystem2 with the given script properties (for <if>).
    static ScriptSystem2 Start(string xml, string prop = null, string value = null)
    {
        ScriptSystem2 S = DataCore.GetCore().AddComponent<ScriptSystem2>();
        if (prop != null) S.Properties[prop] = value;
        S.StartScript(xml);
        return S;
    }

    static GameObject[] Objects(params string[] names) => names.Select(n => new GameObject(n)).ToArray();

    [Fact]
    public void RunFileLoadsTheScriptFromAFileAndReportsAMissingOne()
    {
        var a = new GameObject("A");
        string file = Path.Combine(Path.GetTempPath(), "ardi-script-" + Guid.NewGuid().ToString("N") + ".xml");
        File.WriteAllText(file, "<script><disable target=\"A\"/></script>");
        try
        {
            ScriptSystem2 S = ScriptSystem2.RunFile(DataCore.GetCore(), file);
            Assert.Equal("file:///" + Path.GetDirectoryName(file), S.Folder);
            for (int i = 0; i < 100 && a.activeSelf; i++) { EngineHost.Step(1 / 30f); System.Threading.Thread.Sleep(5); }
            Assert.False(a.activeSelf, string.Join(" | ", Errors()));
        }
        finally { File.Delete(file); }

        ScriptSystem2.RunFile(DataCore.GetCore(), file);
        for (int i = 0; i < 100 && Errors().Length == 0; i++) { EngineHost.Step(1 / 30f); System.Threading.Thread.Sleep(5); }
        Assert.StartsWith("Error: Unable to retrieve script: Couldn't open file", Errors().Single());
    }

    [Fact]
    public void OptionsMarkersAndCommentsAreNotSteps()
    {
        var a = Objects("A")[0];
        ScriptSystem2 S = Start("<script><option name=\"lockcamera\"/><option name=\"noreturn\"/><option name=\"transitionin\"/>"
            + "<marker name=\"top\"/><!-- note --><disable target=\"A\"/></script>");
        Assert.Equal(new[] { "disable", "block" }, Enumerable.Range(0, S.NumSteps()).Select(i => S.GetStep(i).GetType().Name));
        Assert.False(a.activeSelf);
        var c = Objects("C")[0];   // a saved file's declaration and comment before the script
        Start("<?xml version=\"1.0\" encoding=\"utf-8\"?><!-- saved --><script><disable target=\"C\"/></script>");
        Assert.False(c.activeSelf);

        // a marker name used twice rejects the whole script
        var b = Objects("B")[0];
        Start("<script><marker name=\"m\"/><disable target=\"B\"/><marker name=\"m\"/></script>");
        Assert.True(b.activeSelf);
        Assert.Contains(Errors(), e => e.StartsWith("Error: An item with the same key"));
    }

    [Fact]
    public void ForRepeatsItsStepsWithIndexAndLoop()
    {
        GameObject[] g = Objects("Obj2", "Obj3", "Obj4", "L0", "L1");
        ScriptSystem2 S = Start("<script><for start=\"2\" end=\"3\"><!-- c --><disable target=\"Obj%INDEX%\"/><disable target=\"L%LOOP%\"/></for></script>");
        Assert.Equal(5, S.NumSteps());
        Assert.Equal(new[] { false, false, true, false, false }, g.Select(o => o.activeSelf));

        // a bad bound is reported and the script goes on
        Start("<script><for start=\"x\" end=\"3\"><disable target=\"Obj4\"/></for><disable target=\"Obj4\"/></script>");
        Assert.False(g[2].activeSelf);
        Assert.Contains(Errors(), e => e.StartsWith("Error: Unable to add 'for loop' item"));
    }

    [Fact]
    public void IfRunsItsStepsOnlyWhenThePropertyMatches()
    {
        GameObject[] g = Objects("X", "Y", "Z", "W");
        string xml = "<script><if property=\"mode\" value=\"a|B\"><disable target=\"X\"/><disable target=\"Y\"/></if>"
            + "<if property=\"mode\" value=\"c\"><disable target=\"Z\"/></if><disable target=\"W\"/></script>";
        Start(xml, "mode", "b");
        Assert.Equal(new[] { false, false, true, false }, g.Select(o => o.activeSelf));

        foreach (var o in g) o.SetActive(true);
        Start(xml);   // property not set: no branch runs
        Assert.Equal(new[] { true, true, true, false }, g.Select(o => o.activeSelf));
    }

    [Fact]
    public void BlockingStepsHoldTheScriptAndSkipAllReleasesThem()
    {
        GameObject[] g = Objects("A", "B");
        ScriptSystem2 S = Start("<script><delay duration=\"100\"/><disable target=\"A\"/><pause time=\"0.2\"/><disable target=\"B\"/></script>");
        Frames(3);
        Assert.True(g[0].activeSelf);
        ScriptSystem2.SkipAll();
        Frames(1);
        Assert.False(g[0].activeSelf);
        Assert.True(g[1].activeSelf);   // pause has no skip: it runs its time
        Frames(10);
        Assert.False(g[1].activeSelf);
        Assert.False(S.Playing);
        g[0].SetActive(true);
        Start("<script><focus target=\"none\"/><block/><disable target=\"A\"/></script>");   // focus on none finishes: the block lets the script on
        Frames(2);
        Assert.False(g[0].activeSelf);
    }

    [Fact]
    public void NextFinishesWaitForClickAndCancelStopsTheScript()
    {
        var ui = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        GameObject[] g = Objects("A", "B");
        ScriptSystem2 S = Start("<script><waitforclick caption=\"Press next\"/><disable target=\"A\"/><comment text=\"Cancel me\"/>"
            + "<waitforclick caption=\"Or cancel\"/><disable target=\"B\"/></script>");
        Frames(2);
        Assert.Equal("Press next", ui.Caption.text);
        Assert.True(ui.Next.activeSelf);
        Assert.True(g[0].activeSelf);
        ui.NextButtonPressed();
        Frames(2);
        Assert.False(g[0].activeSelf);
        Assert.Equal("Or cancel", ui.Caption.text);

        ui.CancelButtonPressed();
        Assert.Equal("Are you sure you wish to cancel?", ui.POC.transform.Find("Heading").GetComponent<UnityEngine.UI.Text>().text);
        ui.POC.Commit();
        Frames(2);
        Assert.False(ui.UI.activeSelf);   // the comment was closed
        ui.NextButtonPressed();
        Frames(2);
        Assert.True(g[1].activeSelf);   // the rest never runs
        Assert.Null(DataCore.GetCore().GetComponent<ScriptSystem2>());
        Assert.DoesNotContain(log, e => e.Contains("ScriptSystem"));
    }

    // fadefrom turns the fade image's parent off: the scene gives the image a canvas of its own, not DataCore
    [Fact]
    public void FadeToAndFadeFromLeaveTheUIOnAndTheScriptGoesOn()
    {
        var a = Objects("A")[0];
        Start("<script><fadeto/><fadefrom/><disable target=\"A\"/></script>");
        Frames(45);   // half-way through fadefrom the image is half clear
        Assert.InRange(DataCore.GetCore().GetComponent<ScriptSystemNewUI>().FadeTo.color.a, 0.2f, 0.8f);
        Frames(35);
        Assert.True(DataCore.GetCore().activeSelf);
        Assert.False(a.activeSelf);
    }

    // setsmooth queues the change; the scene's VariableSmoother moves the property to it,
    // from 0 when its value is still empty (as Connect or Link make it)
    [Theory]
    [InlineData("0")]
    [InlineData("")]
    public void SetSmoothMovesThePropertyToItsAmount(string start)
    {
        SharedVariable level = PropertyTests.Asset("Tank", "Level", start);
        Start("<script><setsmooth property=\"Tank.Level\" amount=\"50\" rate=\"100\"/></script>");
        Frames(30);
        Assert.Equal("50", level.Value);
    }

    // lookat turns its object towards the target and, cleaned up at the script's end, back to its own rotation (not the camera's)
    [Fact]
    public void LookAtTurnsTheObjectAndRestoresItsOwnRotation()
    {
        GameObject[] g = Objects("Tank", "Pump");
        g[0].transform.position = new Vector3(10, 0, 0);
        Camera.main.transform.rotation = Quaternion.Euler(45, 225, 0);
        ScriptSystem2.Run(null, "<script><lookat target=\"Tank\" obj=\"Pump\"/></script>");
        Frames(30);
        Assert.InRange(g[1].transform.eulerAngles.y, 10f, 90f);   // turning towards +x, from its own rotation
        Frames(60);
        Assert.Null(DataCore.GetCore().GetComponent<ScriptSystem2>());
        Assert.Equal(Quaternion.identity, g[1].transform.rotation);
    }

    // moveobject without an offset goes to 1,1,1 beside its target
    [Fact]
    public void MoveObjectWithoutAnOffsetGoesBesideItsTarget()
    {
        GameObject[] g = Objects("A", "B");
        g[0].transform.position = new Vector3(5, 0, 0);
        Start("<script><moveobject target=\"B\" to=\"A\"/><delay duration=\"5\"/></script>");   // (the script's end puts it back)
        Frames(90);
        Assert.Equal(new Vector3(6, 1, 1), g[1].transform.position);
        Assert.Empty(Errors());
    }

    [Fact]
    public void RuleSystemTurnsThePlantRulesOffAndOnAgain()
    {
        GameObject rules = GameObject.Find("Plant Rules");
        Start("<script><rulesystem on=\"no\"/></script>");
        Assert.False(rules.activeSelf);
        Start("<script><rulesystem on=\"yes\"/></script>");
        Assert.True(rules.activeSelf);
    }

    [Fact]
    public void AMissingTargetOrUnknownStepIsReportedAndTheScriptGoesOn()
    {
        var a = Objects("A")[0];
        Start("<script><disable target=\"Nope\"/><nosuchstep/><activate target=\"/Nope\"/><disable target=\"A\"/></script>");
        Assert.False(a.activeSelf);
        Assert.Equal(new[] { "Could Not Find Target Object: Nope", "Error: Type Not Found: nosuchstep - Step Will Be Skipped",
            "Unable to locate asset: /Nope" }, Errors().OrderBy(e => e));
    }

    [Fact]
    public void ScriptQueueRunsQueuedSnippetsAsOneScript()
    {
        GameObject[] g = Objects("A", "B");
        ScriptQueue.AddScript("<disable target=\"A\"/>");
        ScriptQueue.AssembleScript("disable", new[] { "target" }, new[] { "B" });
        Frames(1);
        Assert.Equal(new[] { false, false }, g.Select(o => o.activeSelf));
        Assert.Empty(ScriptQueue.Instance.Queue);
    }
}
