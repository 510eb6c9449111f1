// The script system against the built sample site: tests/data/sitescript.xml (a step of each class that
// runs without a user) run by RunFile; each step's class and final state is written out, as the run's log.
using System;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ScriptSiteTests : SiteTest
{
    readonly ITestOutputHelper output;
    public ScriptSiteTests(ITestOutputHelper output) { this.output = output; }

    void ReadySite()
    {
        StartClient("ardi-admin");
        GameObject Base = null;
        Assert.True(RunUntil(() => (Base = GameObject.Find("Dynamic Object Base")) != null
            && Base.GetComponentsInChildren<Identity>().Length >= 5 && StartScriptFramed(), 30), "site not built");
        VRCameraState.VREnabled = false;
    }

    [Fact]
    public void SiteScriptRunsEachStep()
    {
        // Added to the server's site document before ReadySite starts the client.
        XmlElement saved = server.Site.Doc.CreateElement("persistent");   // a saved camera "Default" for changecamera
        saved.SetAttribute("user", "admin");
        saved.InnerXml = "<camera name=\"Default\" parent=\"0\" distance=\"20\" position=\"10,0,4\" rotation=\"45,0,0\"/>";
        server.Site.Root.AppendChild(saved);
        ReadySite();
        // playanimation needs a legacy Animation on its target: no site model has one (the FBX loader gives a Laminator), the inspector would set it
        GameObject.Find("Dynamic Object Base/Tank B").AddComponent<Animation>().AddClip(new AnimationClip { name = "Open" }, "Open");
        string file = Path.Combine(AppContext.BaseDirectory, "data", "sitescript.xml");
        ScriptSystem2 S = ScriptSystem2.RunFile(DataCore.GetCore(), file);
        ScriptSystemNewUI ui = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        ScriptStep image = null;
        // The image step is looked for among the first ten steps. OfType skips the nulls GetStep
        // gives past the end.
        Assert.True(RunUntil(() => (image = Enumerable.Range(0, 10).Select(S.GetStep).OfType<showimagemedia>().FirstOrDefault()) != null
            && image.State == ScriptStep.StepStyle.blocking && ui.Next.activeSelf, 10), "showimagemedia not waiting");
        Assert.Equal("Plant overview", ui.Caption.text);
        RunUntil(() => false, 0.5);
        Assert.Equal(ScriptStep.StepStyle.blocking, image.State);   // it waits for Next
        // Sends a pointer click straight to Next, as a user's click would.
        UnityEngine.EventSystems.ExecuteEvents.Execute(ui.Next, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
        Assert.True(RunUntil(() => image.State == ScriptStep.StepStyle.stopped && !ui.Next.activeSelf, 5), "Next not taken");
        var steps = new System.Collections.Generic.List<ScriptStep>();
        // Each pass carries on from where the list stopped until GetStep gives null. It ends once
        // the last step collected is blocking.
        RunUntil(() => { for (int i = steps.Count; S.GetStep(i) != null; i++) steps.Add(S.GetStep(i)); return steps.Count > 0 && steps.Last().State == ScriptStep.StepStyle.blocking; }, 30);
        Assert.Equal(ScriptStep.StepStyle.blocking, steps.Last().State);   // reached the closing block: it waits on the running steps
        RunUntil(() => steps.All(st => st.State != ScriptStep.StepStyle.running || st is pointat), 30);   // all end by themselves but pointat
        foreach (ScriptStep st in steps) output.WriteLine(st.GetType().Name + ": " + st.State);
        var alarms = DataCore.GetCore().GetComponent<AlarmManager>().CurrentAlarms.Select(a => a.Name).ToList();
        foreach (string a in alarms) output.WriteLine("alarm: " + a);
        Assert.Equal(103, steps.Count);   // 101 elements, the for's second pause, the closing block
        Assert.Equal(new[] { "pointat" }, steps.Where(st => st.State == ScriptStep.StepStyle.running).Select(st => st.GetType().Name));
        Assert.Contains(GameObject.Find("Dynamic Object Base/Tank A").GetComponentsInChildren<LightShaft>(), l => l.name.StartsWith("LightShaft"));   // pointat
        Assert.Contains("Spare", GameObject.Find("Dynamic Object Base/Tank B").GetComponent<Tagged>().Tags);   // tagobject
        ScriptSystem2.SkipAll();   // pointat stays until skipped
        // A removed Unity component compares equal to null, so S turns null once the script has
        // removed itself.
        Assert.True(RunUntil(() => S == null, 5), "script not removed");   // the closing block ended: the script removed itself
        Assert.DoesNotContain(alarms, a => a.StartsWith("Trouble Running Script: "));   // changecamera, refreshvision included
        Assert.DoesNotContain(alarms, a => a.Contains("Box1"));   // remove found the shape addshape put on Tank A
        Assert.Null(GameObject.Find("Dynamic Object Base/Tank A/Box1"));
        // Exactly one MeshRenderer on Mesh1.
        Assert.Single(GameObject.Find("Mesh1").GetComponents<MeshRenderer>());   // addmesh built two_parts.obj (its second AddComponent refused)
        Assert.Contains("Subscript finished", log);
        Assert.DoesNotContain("Unable To Start Animation!", log);   // playanimation played Tank B's clip to its end   // runscript waited for subscript.xml to run to its end
    }

    // changecamera to a name the site has not saved: the step hands GetCameraNamed's null on (no check of its own); the
    // engine's catch reports it and the script goes on.
    [Fact]
    public void ChangeCameraToAnUnsavedNameIsReportedAndTheScriptGoesOn()
    {
        ReadySite();
        ScriptSystem2.Run(null, "<script><changecamera name=\"Nowhere\"/><setproperty target=\"Tank A.Temperature\" amount=\"66\"/></script>");
        Assert.True(RunUntil(() => InteractionSystem.GetProp("Tank A.Temperature").Value == "66", 5), "script stopped at changecamera");
        Assert.Contains(DataCore.GetCore().GetComponent<AlarmManager>().CurrentAlarms, a => a.Name.StartsWith("Trouble Running Script: changecamera"));
    }

    // A tutorial as the inspector sets one up (BeginTutorial on a Scenario): a key press, a camera turn, a look at Tank A.
    [Fact]
    public void ScenarioAdvancesOnKeyRotationAndLook()
    {
        ReadySite();
        GameObject go = new GameObject("Tutorial");
        Scenario sc = go.AddComponent<Scenario>();
        // Both checks start disabled. The scenario enables each one when its step comes up, which
        // the later asserts wait for.
        sc.KeyCheck = go.AddComponent<KeyPressCheck>(); sc.KeyCheck.enabled = false;
        sc.RotCheck = go.AddComponent<RotateCheck>(); sc.RotCheck.enabled = false;
        sc.IndicatorPrefab = new GameObject("Indicator", typeof(Canvas));
        sc.Audio = go.AddComponent<AudioSource>();   // with voice-over audio the steps wait for the translation (by StepName; its clips) to load
        sc.TranslationManager = go.AddComponent<Translation>();
        sc.TranslationManager.URLBase = "file://" + Path.Combine(AppContext.BaseDirectory, "data", "ARDI");   // en/translation.txt, no clips
        sc.Steps.Add(new Scenario.Step { StepName = "Key", Style = Scenario.Step.StepType.KeyPress, WaitForKey = new System.Collections.Generic.List<KeyCode> { KeyCode.Space }, Action = "Pressed", Text = "Press space" });
        sc.Steps.Add(new Scenario.Step { StepName = "Turn", Style = Scenario.Step.StepType.Rotation, value = 10, Action = "Rotated", Text = "Turn" });
        sc.Steps.Add(new Scenario.Step { StepName = "Look", Style = Scenario.Step.StepType.description, Action = "Looked", Text = "Look at Tank A" });
        sc.Steps.Add(new Scenario.Step { StepName = "End", Style = Scenario.Step.StepType.EndOfTutorial });
        BeginTutorial bt = go.AddComponent<BeginTutorial>(); bt.Tut = sc;
        RunUntil(() => Scenario.Instance == sc, 2);
        bt.Begin();
        // "Press space now" in place of "Press space" shows the translation has replaced the step
        // text. CL stays null because there is no clip.
        Assert.True(RunUntil(() => sc.KeyCheck.enabled && sc.Steps[0].Text == "Press space now" && sc.Steps[0].CL == null, 5), "translation not loaded");
        RunUntil(() => false, 0.2);   // its clip failed to load (no .ogg/.mp3/.wav): the audio wait ends the frame after
        InputHost.TapKey(KeyCode.Space);
        Assert.True(RunUntil(() => sc.CurrentStep == 1 && sc.RotCheck.enabled, 5), "key press not taken");
        // A 30 degree turn is more than the step's value of 10.
        Camera.main.transform.Rotate(0, 30, 0, Space.World);
        Assert.True(RunUntil(() => sc.CurrentStep == 2, 5), "turn not taken");
        GameObject eye = new GameObject("Eye"), tank = GameObject.Find("Dynamic Object Base/Tank A");
        // The eye sits 20 units in front of the tank, facing it. "Looked" matches the step's
        // Action.
        eye.transform.position = tank.transform.position + new Vector3(0, 0, -20); eye.transform.LookAt(tank.transform);
        CheckRaycast look = tank.AddComponent<CheckRaycast>(); look.Origin = eye; look.ActionComplete = "Looked";
        Assert.True(RunUntil(() => sc.CurrentStep == 3, 5), "look not taken");
        Assert.True(RunUntil(() => !sc.enabled, 5), "tutorial not ended");   // the end step presses Next (stops the audio), then ends
    }

    // setdata injects the value and finishes: the script ends and removes itself
    [Fact]
    public void SetDataSetsTheValueAndTheScriptEnds()
    {
        ReadySite();
        ScriptSystem2 S = ScriptSystem2.Run(null, "<script><setdata asset=\"Tank A\" property=\"Temperature\" value=\"40\"/></script>");
        // Unity's null equality makes the removed script compare equal to null.
        Assert.True(RunUntil(() => S == null, 5), "script not ended");
        Assert.Equal("40", InteractionSystem.GetProp("Tank A.Temperature").Value);
    }

    // unpinproperty takes the "Asset.Property" it was pinned by
    [Fact]
    public void UnpinPropertyRemovesThePinItNames()
    {
        ReadySite();
        ScriptSystem2.Run(null, "<script><pinproperty target=\"Tank B.Level\"/><pinproperty target=\"Tank A.Temperature\"/>"
            + "<unpinproperty target=\"Tank B.Level\"/></script>");
        // Only Tank A's pin is left.
        Assert.Equal(new[] { InteractionSystem.GetProp("Tank A.Temperature") }, DataCore.GetCore().GetComponent<PinSet>().Pins);
    }

    // perspective "*name" finds a nested asset by its name and frames it
    [Fact]
    public void PerspectiveFindsANestedAssetByName()
    {
        ReadySite();
        ScriptSystem2.Run(null, "<script><perspective target=\"*Motor M-1\"/></script>");
        Vector3 motor = GameObject.Find("Dynamic Object Base/Pump P-1/Motor M-1").transform.position;
        // The camera's parent is the pivot, and it must come within half a unit of the motor.
        Assert.True(RunUntil(() => (Camera.main.transform.parent.position - motor).magnitude < 0.5f, 5), "camera at " + Camera.main.transform.parent.position);
        Assert.Empty(DataCore.GetCore().GetComponent<AlarmManager>().CurrentAlarms);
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
