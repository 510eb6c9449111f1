// Menus and panels: the connection screens from the server list to a built site, a popup answering its
// caller, ToggleSet keeping one panel open, the sub-site list, the camera name popup, the options window, and the script
// panel with the questionnaire answered through its buttons.
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MenuTests : SiteTest
{
    /// <summary>
    /// Sends a pointer click to the object at path, as the UI event system would, then steps one
    /// 1/30 frame before the caller asserts.
    /// </summary>
    static void Click(string path)
    {
        ExecuteEvents.Execute(Program.Resolve(path), new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        EngineHost.Step(1f / 30f);
    }

    /// <summary>
    /// Types text into the InputField at path through HostType and steps one frame.
    /// </summary>
    static void Type(string path, string text)
    {
        Program.Resolve(path).GetComponent<InputField>().HostType(text, true);
        EngineHost.Step(1f / 30f);
    }

    /// <summary>
    /// Reads the status line of the connection details panel; the connection tests compare against
    /// its exact text.
    /// </summary>
    static string Status() { return Program.Resolve("ConnectionDetails/Status").GetComponent<Text>().text; }

    [Fact]
    public void ConnectionScreensReachABuiltSiteFromATypedServer()
    {
        Program.Start(null);   // no server given, none stored: the connection details come up
        Assert.True(RunUntil(() => Program.Resolve("ConnectionDetails").GetComponent<ConnectionDetails>().IsOpen, 5));
        Assert.Equal("No ARDI Connection Available", Status());

        // Server list, then Add, opens ServerCreator.
        Click("ConnectionDetails/ServerListButton");
        Click("ServerBrowser/AddButton");
        Assert.True(Program.Resolve("ServerCreator").GetComponent<ServerCreator>().IsOpen);
        Click("ServerCreator/ConnectButton");   // an empty URL: the connection fails and the details say so
        Assert.True(RunUntil(() => Status().StartsWith("Failed To Connect To"), 10), Status());
        // Besides the status text, the server component itself must report no connection.
        Assert.False(DataCore.GetCore().GetComponent<ARDIServer>().Connected);

        Click("ServerBrowser/AddButton");
        // The typed address uses the test server's port; the same string is expected back in
        // PlayerPrefs under ServerName.
        Type("ServerCreator/URL", "admin:ardi-admin@127.0.0.1:" + server.Port);
        Click("ServerCreator/ConnectButton");
        GameObject Base = null;
        // The site counts as built once the base object holds at least five Identity components.
        Assert.True(RunUntil(() => (Base = GameObject.Find("Dynamic Object Base")) != null
            && Base.GetComponentsInChildren<Identity>().Length >= 5, 20), "site not built");
        // the server is remembered for the next start; the reloaded scene's details say connected
        Assert.Equal("admin:ardi-admin@127.0.0.1:" + server.Port, PlayerPrefs.GetString("ServerName"));
        Assert.True(RunUntil(() => Status() == "Connected", 5), Status());
    }

    [Fact]
    public void PopupConfirmAnswersItsCallerOnce()
    {
        Program.Start(null);
        EngineHost.Step(1f / 30f);
        // CancelAction is replaced by a counter so the test can see how many times the cancel
        // confirmation reaches its caller.
        ScriptSystemNewUI ui = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        int cancelled = 0;
        ui.CancelAction = () => cancelled++;

        ui.CancelButtonPressed();   // "Are you sure you wish to cancel?"
        Assert.True(ui.POC.gameObject.activeSelf);
        Assert.Equal("Are you sure you wish to cancel?", Program.Resolve("DataCore/POC/Heading").GetComponent<Text>().text);
        ui.POC.Cancel();            // no: the script goes on
        Assert.False(ui.POC.gameObject.activeSelf);
        Assert.Equal(0, cancelled);

        // The first popup was answered with Cancel; this second one is answered with Commit.
        ui.CancelButtonPressed();
        ui.POC.Commit();            // yes: cancelled once, not once per time the popup was raised
        Assert.Equal(1, cancelled);
    }

    /// <summary>
    /// Builds a bare GameObject with an Animator and a UITransition, the smallest panel the
    /// ToggleSet test opens and closes.
    /// </summary>
    static UITransition Panel(string name)
    {
        GameObject g = new GameObject(name);
        g.AddComponent<Animator>();
        return g.AddComponent<UITransition>();
    }

    [Fact]
    public void ToggleSetKeepsOnePanelOpen()
    {
        // Starts from EngineHost.Reset with no scene loaded; the set and its panels are built by
        // hand.
        EngineHost.Reset();
        ToggleSet set = new GameObject("Toggles").AddComponent<ToggleSet>();
        // Three buttons, each bound to its own panel and button image; the order matters because
        // Open() and the asserts index Toggles by position.
        set.Toggles = new[] { "Map", "Camera", "Filter" }.Select(n => new ToggleSet.ToggleButton
            { Name = n, UIElement = Panel(n), Img = new GameObject(n + " Button").AddComponent<Image>() }).ToArray();
        set.Overlapped = true;
        EngineHost.Step(1f / 30f);
        // Local helper giving IsOpen for each panel in Toggles order, e.g. {true, false, false}
        // when only Map is open.
        bool[] Open() { return set.Toggles.Select(t => t.UIElement.IsOpen).ToArray(); }

        set.ToggleTo("Map");
        Assert.Equal(new[] { true, false, false }, Open());
        Assert.False(set.Toggles[1].Img.gameObject.activeSelf);   // overlapped: the other buttons hide
        set.ToggleTo("Camera");
        Assert.Equal(new[] { false, true, false }, Open());
        // The button left behind goes back to PassiveColor and the newly chosen one takes
        // ActiveColor.
        Assert.Equal(set.Toggles[0].PassiveColor, set.Toggles[0].Img.color);
        Assert.Equal(set.Toggles[1].ActiveColor, set.Toggles[1].Img.color);
        set.ToggleTo("Camera");   // again: closes, the buttons come back
        Assert.Equal(new[] { false, false, false }, Open());
        Assert.True(set.Toggles[2].Img.gameObject.activeSelf);

        // Opens Filter so that Escape has exactly one panel to close.
        set.ToggleTo("Filter");
        Assert.True(set.Escape());   // Escape closes the open one, then has nothing left
        Assert.Equal(new[] { false, false, false }, Open());
        Assert.False(set.Escape());
    }

    // the scene's toggle set lists the panels it holds: its buttons open one at a time, Escape closes the open one
    [Fact]
    public void TheScenesToggleButtonsOpenOnePanelAtATimeAndEscapeClosesIt()
    {
        Program.Start(null);
        EngineHost.Step(1f / 30f);
        // The panels sit under DataCore/Toggles and their buttons under Toggles/Buttons with
        // matching names.
        UITransition search = Program.Resolve("DataCore/Toggles/Search").GetComponent<UITransition>(), pins = Program.Resolve("DataCore/Toggles/Pins").GetComponent<UITransition>();
        Click("DataCore/Toggles/Buttons/Search");
        Assert.True(search.IsOpen);
        // Clicking a second button closes the first panel while opening its own.
        Click("DataCore/Toggles/Buttons/Pins");
        Assert.Equal(new[] { false, true }, new[] { search.IsOpen, pins.IsOpen });
        Assert.True(Program.Resolve("DataCore/Toggles").GetComponent<ToggleSet>().Escape());
        Assert.False(pins.IsOpen);
    }

    // a site with more than 4 scripts: the play list scrolls, and a row runs its script and closes the list
    [Fact]
    public void PlayListOfASiteWithManyScriptsRunsTheClickedScript()
    {
        // i runs from 2 to 6, adding five rows Tour 2 to Tour 6 to the site's scripts node before
        // the client starts, all pointing at the same file.
        XmlNode scripts = server.Site.Root.SelectSingleNode("scripts");
        for (int i = 2; i <= 6; i++) scripts.InnerXml += "<script name=\"Tour " + i + "\" file=\"scripts/tour.xml\"/>";
        StartClient("ardi-admin");
        // StartScriptFramed is used as the readiness condition for the built site.
        Assert.True(RunUntil(StartScriptFramed, 30), "site not built");
        Click("DataCore/Toggles/Buttons/Playback");
        Text[] rows = Program.Resolve("DataCore/Toggles/UIPlayList/ScrollRect/Content").GetComponentsInChildren<Text>();
        Assert.Equal(new[] { "Plant Tour", "Tour 2", "Tour 3", "Tour 4", "Tour 5", "Tour 6", "Pump P-1" }, rows.Select(t => t.text).ToArray());   // and the occluder's row
        // The "Script Content" lines are counted first, so the check below needs a new one rather
        // than one from an earlier run.
        int before = log.Count(l => l.StartsWith("Script Content"));
        // The row is picked by the clone name the rows share; the test only needs some script to
        // run.
        Click("DataCore/Toggles/UIPlayList/ScrollRect/Content/VMButton(Clone)");
        Assert.True(RunUntil(() => log.Count(l => l.StartsWith("Script Content")) > before, 5), "script not run");
        // After running a script, the play list panel must be closed.
        Assert.False(Program.Resolve("DataCore/Toggles/UIPlayList").GetComponent<PlayUI>().IsOpen);
    }

    [Fact]
    public void SiteBrowserListsTheSubSitesAndConnectsTheChosenOne()
    {
        // Two sub sites are added and saved to the site before the client connects, so the server
        // offers a choice.
        XmlElement sites = server.Site.Doc.CreateElement("sites");
        sites.InnerXml = "<site url=\"north\">North Plant</site><site url=\"south\">South Plant</site>";
        server.Site.Root.AppendChild(sites);
        server.Site.Save();
        ARDIServer Srv = StartClient("ardi-admin");
        Transform list = null;   // the scene reloads around the new server: the list is the reloaded one
        // Waits for the choose-a-site status and exactly two rows, one per site element added
        // above.
        Assert.True(RunUntil(() => Status() == "You need to choose a site" && (list = Program.Resolve("SiteBrowser/ServerList").transform).childCount == 2, 10), Status());
        Assert.Equal(new[] { "North Plant", "South Plant" }, list.GetComponentsInChildren<Text>().Select(t => t.text).ToArray());

        // Child 1 is South Plant, whose url "south" is expected at the end of the server's web URL
        // as /s/south.
        ExecuteEvents.Execute(list.GetChild(1).gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        GameObject Base = null;
        Assert.True(RunUntil(() => (Base = GameObject.Find("Dynamic Object Base")) != null
            && Base.GetComponentsInChildren<Identity>().Length >= 5, 30), "chosen site not built");
        Assert.Equal(ARDIServer.ConnectionStatus.connected, Srv.Connection);
        Assert.EndsWith("/s/south", Srv.WebServerURL);
    }

    [Fact]
    public void CameraNamePopupSavesTheTypedNameAndItsCancelSavesNothing()
    {
        StartClient("ardi-admin");
        GameObject Base = null;
        Assert.True(RunUntil(() => (Base = GameObject.Find("Dynamic Object Base")) != null
            && Base.GetComponentsInChildren<Identity>().Length >= 5 && StartScriptFramed(), 30), "site not built");
        // Path of the perspectives panel, shared by every resolve below.
        const string UI = "UI/Feature Controls/Perspectives";
        GameObject popup = Program.Resolve(UI + "/PopupText");
        // SaveCamButton opens PopupText, which asks for a name.
        Click(UI + "/SaveCamButton");
        Assert.True(popup.activeSelf);
        Assert.Equal("Choose A Name", Program.Resolve(UI + "/PopupText/Heading").GetComponent<Text>().text);
        Type(UI + "/PopupText/EntryField", "Pump view");
        Click(UI + "/PopupText/CommitButton");   // the name goes to PerspectiveUI, which saves the view on the server
        Assert.False(popup.activeSelf);
        // The saved camera is looked up by name under persistent/camera in the server's site
        // document.
        Assert.True(RunUntil(() => server.Site.One("persistent/camera[@name='Pump view']") != null, 5), "camera not saved");

        Click(UI + "/SaveCamButton");
        Type(UI + "/PopupText/EntryField", "Not saved");
        Click(UI + "/PopupText/CancelButton");
        // Lets frames pass for the full limit, so a late save of the cancelled name would appear
        // in the log.
        RunUntil(() => false, 1);
        Assert.False(popup.activeSelf);
        Assert.DoesNotContain(log, l => l.Contains("Not saved"));
        // Only the Pump view button must exist; the cancelled name gets no CameraChooseButton row.
        Assert.Equal(new[] { "Pump view" }, Program.Resolve(UI).GetComponentsInChildren<Text>()
            .Where(t => t.transform.parent.name == "CameraChooseButton(Clone)").Select(t => t.text).ToArray());
    }

    [Fact]
    public void PerspectivePanelOpensInItsSetAsksADirectionAndConfirmsAnErase()
    {
        StartClient("ardi-admin");
        Assert.True(RunUntil(StartScriptFramed, 30), "site not built");
        const string UI = "UI/Feature Controls/Perspectives";
        PerspectiveUI persp = Program.Resolve(UI).GetComponent<PerspectiveUI>();
        // PIP's state is read first because the assert expects ShowPIP to flip it, not set a fixed
        // value.
        bool pip = persp.PIP.activeSelf;
        persp.ShowPIP();   // picture in picture switched; the panel opens through the ToggleSet over "Feature Controls"
        Assert.True(persp.PIP.activeSelf != pip && persp.IsOpen);
        // a direction for the view from the main popup list: the camera script runs and the panel closes
        persp.Set("all", "", Program.Resolve(UI + "/SaveCamButton"));
        Assert.Equal("Choose A Direction", Program.Resolve("DataCore/PopupMenu/Panel/Heading").GetComponent<Text>().text);
        Click("DataCore/PopupMenu/Panel/Content/StyleButton(Clone)");   // Automatic
        Assert.Contains("Applying Camera Script", log);
        Assert.False(persp.IsOpen);
        // a saved camera is erased once its confirmation is answered yes
        Click(UI + "/SaveCamButton");
        Type(UI + "/PopupText/EntryField", "Pump view");
        Click(UI + "/PopupText/CommitButton");
        Assert.True(RunUntil(() => server.Site.One("persistent/camera[@name='Pump view']") != null, 5), "camera not saved");
        // Each saved camera gets a CameraDelButton clone; its click only asks, and the erase waits
        // for YesButton.
        Click(UI + "/CameraDelButton(Clone)");
        Assert.Equal("Are you sure you want to delete the 'Pump view' camera?", Program.Resolve(UI + "/PopupConf/Heading").GetComponent<Text>().text);
        Click(UI + "/PopupConf/YesButton");
        Assert.True(RunUntil(() => server.Site.One("persistent/camera[@name='Pump view']") == null, 5), "camera not erased");
    }

    [Fact]
    public void WithTwoEnvironmentsTheChosenOneIsLoaded()
    {
        // A second asset with its own environment (one level with an OBJ model) gives the site two
        // environments, so the client lists them instead of loading one.
        XmlElement yard = (XmlElement)server.Site.One("assets").AppendChild(server.Site.Doc.CreateElement("asset"));
        yard.SetAttribute("id", "20"); yard.SetAttribute("name", "North Yard");
        yard.InnerXml = "<environment extents=\"10,10,4\" minx=\"0\" miny=\"0\" width=\"10\" height=\"10\" yaxis=\"down\">"
            + "<level id=\"1\" z=\"0\" options=\"obj\" model=\"models/cube.obj\">Yard</level></environment>";
        server.Site.Save();
        ARDIServer Srv = StartClient("ardi-admin");
        Transform list = null;   // the environment list (AssetBrowser) opens with both
        // Find returns null until the list exists, hence the null check inside the poll.
        Assert.True(RunUntil(() => (list = DataCore.GetCore().transform.Find("ChooseAssetUI/AssetList")) != null && list.childCount == 2, 20), "not listed");
        Assert.Equal(new[] { "Sample Plant", "North Yard" }, list.GetComponentsInChildren<Text>().Select(t => t.text).ToArray());
        Assert.True(list.parent.GetComponent<AssetBrowser>().IsOpen);
        ExecuteEvents.Execute(list.GetChild(1).gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        // The log is read under its lock; ID 20 is the North Yard asset added above.
        Assert.True(RunUntil(() => { lock (log) return log.Contains("Loading Environment for Asset ID 20"); }, 10), "chosen environment not loaded");
        // The 360 scene request must carry environment=20, so the scenes follow the chosen
        // environment.
        Assert.True(RunUntil(() => { lock (log) return log.Contains("Getting Scenes from 360/GetScenes?environment=20"); }, 10), "360 scenes of another environment");
    }

    [Fact]
    public void OptionsWindowSwitchesTouchControlsAndKeepsTheChoice()
    {
        Program.Start(null);
        EngineHost.Step(1f / 30f);
        // The options window starts hidden and is shown by ConfigButton.
        GameObject options = Program.Resolve("ServerBrowser/ConfigWindow");
        Assert.False(options.activeSelf);
        Click("ServerBrowser/ConfigButton");
        Assert.True(options.activeSelf);
        OrbitalCamera orbit = Object.FindObjectOfType<OrbitalCamera>();
        // Each click toggles touch controls: the camera's flag and its TouchControls object
        // follow, and PlayerPrefs TouchControls holds 1 or 0.
        Click("ServerBrowser/ConfigWindow/TouchOption");
        Assert.True(orbit.TouchControlsActivated && orbit.TouchControls.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("TouchControls"));
        Click("ServerBrowser/ConfigWindow/TouchOption");
        Assert.False(orbit.TouchControlsActivated || orbit.TouchControls.activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("TouchControls"));
    }

    [Fact]
    public void ScriptPanelRunsATypedQuestionnaireAnsweredByItsButtons()
    {
        StartClient("ardi-admin");
        // A "Transition Finished" log line is taken as the sign that the site is ready.
        Assert.True(RunUntil(() => log.Any(l => l.StartsWith("Transition Finished")), 30), "site not built");
        // correctanswer="1" points at Tank B, so the first button, Tank A, scores 0 out of 1.
        Type("DataCore/ScriptPanel/Fld", "<addquestion question=\"Hot?\" answers=\"Tank A,Tank B\" correctanswer=\"1\"/><startquestionnaire showscore=\"true\"/>");
        Click("DataCore/ScriptPanel/PlayButton");
        PopupChoice P = Questionnaire.Instance.Popup;
        Assert.True(RunUntil(() => P.gameObject.activeSelf, 5), "question not shown");
        Click("DataCore/Questionnaire/Popup/Panel/Content/StyleButton(Clone)");   // the answer button reaches its PopupChoice: Tank A, wrong
        Assert.EndsWith("You scored 0 out of 1", P.GetComponentsInChildren<Text>().First(t => t.name == "Heading").text);
        // The second click dismisses the score popup, after which Questionnaire.Running must
        // become false.
        Click("DataCore/Questionnaire/Popup/Panel/Content/StyleButton(Clone)");
        Assert.True(RunUntil(() => !Questionnaire.Running, 5), "questionnaire did not end");
    }

    [Fact]
    public void LevelPanelMutesALevelMadeOfAssetsAndItsAssetsMoveOut()
    {
        StartClient("ardi-admin");
        Assert.True(RunUntil(() => log.Any(l => l.StartsWith("Transition Finished")), 30), "site not built");
        GameObject control = Program.Resolve("DataCore/LevelControl"), tankA = GameObject.Find("Tank A"), tankB = GameObject.Find("Tank B");
        Vector3 a = tankA.transform.localPosition, b = tankB.transform.localPosition;
        // Tank A starts the Tanks level and Tank B joins it, both registered on the LevelControl
        // object.
        tankA.AddComponent<CreateLevel>().AddAsLevel("Tanks", control);
        tankB.AddComponent<AddAssetToLevel>().AddToLevel("Tanks", control);
        control.GetComponent<LevelUI>().TotalTravel = 200;   // the builder sets it to the site's height: the sample site's bounds have none
        control.GetComponent<LevelUI>().ToggleUI();   // the panel lists the levels, each with its solo and mute buttons
        EngineHost.Step(1f / 30f);
        // Among the panel's LevelUIButtons, the mute button for Tanks is picked by its name
        // prefix.
        GameObject mute = control.GetComponentsInChildren<LevelUIButton>().First(l => l.LevelName == "Tanks" && l.name.StartsWith("MuteButton")).gameObject;
        ExecuteEvents.Execute(mute, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        // Once muted, the mute button's label changes to >.
        Assert.Equal(">", mute.GetComponentInChildren<Text>().text);
        // Muting moves both tanks down by close to TotalTravel: more than 199 of the 200 set
        // above.
        Assert.True(RunUntil(() => tankA.transform.localPosition.y < a.y - 199 && tankB.transform.localPosition.y < b.y - 199, 5), "level did not move out");
        ExecuteEvents.Execute(mute, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);   // again: back in
        // Unmuting must bring Tank A back within 0.01 of where it started.
        Assert.True(RunUntil(() => Vector3.Distance(tankA.transform.localPosition, a) < 0.01f, 5), "level did not come back");
    }
}
