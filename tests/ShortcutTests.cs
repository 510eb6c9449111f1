// Panels: the pins panel a PinThis button fills (PinList), and the startup scene's keyboard
// shortcuts on a selected asset: F8 the binding editor (BehaviourModelList with its AssetBindingDetails), F6 the
// stretch editor, F7 the asset's rebuild in place.
using System.Linq;
using System.Net.Http;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The tests drive the UI through Program.Resolve paths and direct pointer events instead of screen
/// positions, and each starts the client as admin and waits for the START script's framing.
/// </summary>
public class ShortcutTests : SiteTest
{
    /// <summary>
    /// ExecuteEvents calls the object's click handler directly, so no raycast or screen position is
    /// involved.
    /// </summary>
    static void Click(string path) =>
        ExecuteEvents.Execute(Program.Resolve(path), new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

    /// <summary>
    /// Three frames at 1/30 s follow the tap so that the key's handlers have run before anything is
    /// asserted.
    /// </summary>
    static void Key(KeyCode k) { InputHost.TapKey(k); for (int i = 0; i < 3; i++) EngineHost.Step(1f / 30f); }

    /// <summary>
    /// The log is filled by SiteTest's OnLog under the same lock, so it is read under that lock
    /// too.
    /// </summary>
    bool Logged(string text) { lock (log) return log.Any(l => l.Contains(text)); }

    [Fact]
    public void APinThisButtonPinsALiveRowAndTheRowsInfoButtonUnpinsIt()
    {
        StartClient("ardi-admin");
        Assert.True(RunUntil(StartScriptFramed, 30), "site not built");
        PinThis pin = Program.Resolve("DataCore/PinThisButton").GetComponent<PinThis>();
        pin.Code = "2:1:measurement"; pin.PropertyName = "Tank A Temperature";   // the inspector's values
        Click("DataCore/PinThisButton");
        // The second click must not add another row, which the Single over every PinThis under the
        // row's parent checks.
        Click("DataCore/PinThisButton");   // pinned once only
        GameObject row = Program.Resolve("DataCore/PinList/ScrollList/Interior/Row(Clone)");
        Assert.Single(row.transform.parent.GetComponentsInChildren<PinThis>(), p => p.Code == "2:1:measurement");
        Assert.Equal("Tank A Temperature", row.transform.Find("FieldName").GetComponent<Text>().text);
        SharedVariable value = row.transform.Find("Value").GetComponent<SharedVariable>();
        Assert.True(RunUntil(() => value.Value == "42.5", 5), "pin not bound: " + value.Value);
        // The test server's set endpoint changes the live value, and Wait blocks until the server
        // has answered.
        using (var http = new HttpClient())
            http.GetStringAsync("http://127.0.0.1:" + server.Port + "/test/set?code=2:1:measurement&value=77.25").Wait();
        Assert.True(RunUntil(() => value.Value == "77.25", 10), "pinned value not live");
        Click("DataCore/PinList/ScrollList/Interior/Row(Clone)/InfoButton");
        EngineHost.Step(1f / 30f);
        // After the info button and one frame the row is gone, so resolving its path throws.
        Assert.Throws<System.Exception>(() => Program.Resolve("DataCore/PinList/ScrollList/Interior/Row(Clone)"));
    }

    [Fact]
    public void F8OpensTheBindingEditorOnTheSelectedAssetF6AndF7ActOnItAndF8ClosesIt()
    {
        StartClient("ardi-admin");
        Assert.True(RunUntil(StartScriptFramed, 30), "site not built");
        // The asset is selected the way a user would do it: a selectasset step is typed into the
        // script field and then played.
        Program.Resolve("DataCore/ScriptPanel/Fld").GetComponent<InputField>().HostType("<selectasset target=\"Tank A\"/>", true);
        EngineHost.Step(1f / 30f);
        Click("DataCore/ScriptPanel/PlayButton");
        Assert.True(RunUntil(() => Camera.main.GetComponent<VEMouseUI>().GetSelection() != null, 5), "not selected");
        GameObject editor = Program.Resolve("Shortcuts/BindingUI");
        Key(KeyCode.F8);
        Assert.True(editor.activeSelf);
        // Titles keeps only Text components whose parent is a Row(Clone), which leaves out headers
        // and other labels.
        Text[] Titles(string list) => editor.transform.Find("Models/" + list).GetComponentsInChildren<Text>(list == "Commands")   // shown model rows; all command rows
            .Where(t => t.transform.parent.name == "Row(Clone)").ToArray();
        Assert.Equal(new[] { "Tank A", "Level Sensor LT-1" }, Titles("Content").Select(t => t.text).ToArray());   // the selection's own tree
        Assert.Same(GameObject.Find("Dynamic Object Base"), editor.GetComponentInChildren<StepParameters>().PathRoot);
        Click("Shortcuts/BindingUI/Models/Content/Row(Clone)");   // its first row: the asset's properties from the server
        Assert.True(RunUntil(() => Titles("Commands").Any(t => t.text == "Temperature"), 5), "asset info not listed");
        // The rows after the "Properties" heading are the asset's properties in server order.
        Assert.Equal(new[] { "Properties", "Temperature", "Level" }, Titles("Commands").Select(t => t.text).SkipWhile(t => t != "Properties").Take(3).ToArray());
        Key(KeyCode.F8);
        Assert.False(editor.activeSelf);
        Key(KeyCode.F6);
        Assert.True(Logged("No stretch model on Tank A"));
        // The object is taken before F7 so that the rebuild is proved by a different object
        // appearing at the same path.
        GameObject tank = GameObject.Find("Dynamic Object Base/Tank A");
        Key(KeyCode.F7);
        Assert.True(Logged("Asset Changed - Forcing Reload On 2"));
        Assert.True(RunUntil(() => GameObject.Find("Dynamic Object Base/Tank A") is GameObject g && g != tank, 10), "not rebuilt");
    }

    // the binding editor's parameter page: a command's text parameters get editors, its context argument takes the
    // selected asset, and the step is written in its result
    [Fact]
    public void StepParametersWriteTheCommandWithTheTypedParameter()
    {
        string old = System.Environment.GetEnvironmentVariable("UNITY_RESOURCES");   // the project's Resources, as the player serves them
        // The path climbs four folders from the test binaries to the project's
        // src/Assets/Resources, and finally restores the old value.
        System.Environment.SetEnvironmentVariable("UNITY_RESOURCES", System.IO.Path.Combine(System.AppContext.BaseDirectory, "..", "..", "..", "..", "src", "Assets", "Resources"));
        try
        {
            StartClient("ardi-admin");
            Assert.True(RunUntil(StartScriptFramed, 30), "site not built");
            ScriptSystem2.Run(null, "<script><selectasset target=\"Tank A\"/></script>");
            Assert.True(RunUntil(() => Camera.main.GetComponent<VEMouseUI>().GetSelection() != null, 5), "not selected");
            Key(KeyCode.F8);   // the editor opens and reads the script language
            StepParameters page = Program.Resolve("Shortcuts/BindingUI/Parameters").GetComponent<StepParameters>();
            InputField result = Program.Resolve("Shortcuts/BindingUI/Parameters/Result/Field").GetComponent<InputField>();
            // Refresh returns false for activate, whose only argument comes from the selection,
            // and it writes the result at once.
            Assert.False(page.Refresh("activate"));
            Assert.Equal("<activate target=\"Tank A\"/>", result.text);
            // changecamera returns true because it has a text parameter, which gets a text(Clone)
            // editor in Content.
            Assert.True(page.Refresh("changecamera"));
            Program.Resolve("Shortcuts/BindingUI/Parameters/Content/text(Clone)/InputField").GetComponent<InputField>().HostType("Top", true);
            // ShowResult rebuilds the result from the typed parameter before the result is
            // compared.
            page.ShowResult();
            Assert.Equal("<changecamera name=\"Top\"/>", result.text);
        }
        finally { System.Environment.SetEnvironmentVariable("UNITY_RESOURCES", old); }
    }
}
