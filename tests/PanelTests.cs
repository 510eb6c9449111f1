// UI panels: the selection panel a selectasset step opens (NewUIMode value cards, live values, the
// asset's SelectedBehaviour hooks, UIItemSelect's row marking, Close; its relationship walk through the PopupListMenu),
// the pinned values panel (PinnedUI), the script image panels (DynamicPanelHandler), and the AR scene's IMGUI bar
// (AugmentedUI).
using System.Linq;
using System.Net.Http;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test starts the client, waits until the site's start script has been framed, then acts
/// through the UI and steps the engine until the expected panel state appears or a limit runs out.
/// </summary>
public class PanelTests : SiteTest
{
    /// <summary>
    /// Types the XML into the script panel's field and steps one frame before clicking Play, so the
    /// steps run as if entered and played by hand.
    /// </summary>
    void RunScript(string xml)
    {
        Program.Resolve("DataCore/ScriptPanel/Fld").GetComponent<InputField>().HostType(xml, true);
        EngineHost.Step(1f / 30f);
        ExecuteEvents.Execute(Program.Resolve("DataCore/ScriptPanel/PlayButton"), new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    }

    /// <summary>
    /// Matches a Text on its own name and on its parent row's name, so the "Value" under
    /// "Temperature" is told apart from the "Value" under "Level". First throws when no such Text
    /// exists, which fails the test.
    /// </summary>
    static Text Row(GameObject panel, string row, string part) =>
        panel.GetComponentsInChildren<Text>().First(t => t.name == part && t.transform.parent.name == row);

    [Fact]
    public void SelectAssetOpensTheSelectionPanelWithLiveValuesAndItsCloseDeselects()
    {
        StartClient("ardi-admin");
        Assert.True(RunUntil(StartScriptFramed, 30), "site not built");
        GameObject tank = GameObject.Find("Dynamic Object Base/Tank A");
        // The hook is given a disabled SelfHider, so the test can see it switched on by the
        // selection and off again by the panel's close.
        OnSelectedEnable hook = tank.AddComponent<OnSelectedEnable>();
        hook.Behave = tank.AddComponent<SelfHider>();
        hook.Behave.enabled = false;
        RunScript("<selectasset target=\"Tank A\"/>");
        GameObject panel = null;
        // The lambda keeps the clone it finds, so the later checks read that same panel.
        Assert.True(RunUntil(() => (panel = GameObject.Find("Selection Panel(Clone)")) != null, 5), "no selection panel");
        Assert.Equal("Tank A", panel.GetComponentsInChildren<Text>().First(t => t.name == "AssetName").text);
        Assert.Equal("42.5C", Row(panel, "Temperature", "Value").text);
        Assert.Equal("65%", Row(panel, "Level", "Value").text);
        Assert.True(hook.Behave.enabled);   // OnSelectedEnable: on with the selection

        // Sets measurement 2:1 to 77.25 through the test server's set endpoint, which answers
        // "OK"; .Result blocks until the reply comes.
        using (var http = new HttpClient())
            Assert.Equal("OK", http.GetStringAsync("http://127.0.0.1:" + server.Port + "/test/set?code=2:1:measurement&value=77.25").Result);
        // Only the leading "77" is checked, so the test does not depend on how many decimals the
        // card shows.
        Assert.True(RunUntil(() => Row(panel, "Temperature", "Value").text.StartsWith("77"), 10), "value card not live");

        // UIItemSelect marks one row at a time; the same row again unmarks it
        UIItemSelect select = panel.AddComponent<UIItemSelect>();
        // SetSelection takes the row objects, which are the parents of the Value texts.
        GameObject temp = Row(panel, "Temperature", "Value").transform.parent.gameObject, level = Row(panel, "Level", "Value").transform.parent.gameObject;
        // Marking Level after Temperature unmarks Temperature: Temperature's value is white again
        // and Level's is red.
        select.SetSelection(temp);
        select.SetSelection(level);
        Assert.Equal(Color.white, Row(panel, "Temperature", "Value").color);
        Assert.Equal(Color.red, Row(panel, "Level", "Value").color);
        // Choosing the marked row a second time clears SelectedItem and turns its value back to
        // white.
        select.SetSelection(level);
        Assert.Null(select.SelectedItem);
        Assert.Equal(Color.white, Row(panel, "Level", "Value").color);

        // "Close" is taken as a mode name; one frame later the clone is gone and the hook is off.
        panel.GetComponent<NewUIMode>().ChangeUIMode("Close");
        EngineHost.Step(1f / 30f);
        Assert.Null(GameObject.Find("Selection Panel(Clone)"));
        Assert.False(hook.Behave.enabled);   // and off when the panel closes
    }

    [Fact]
    public void ImageStepsOpenNamedPanelsAndOnlyAClosablePanelShowsItsCloseButton()
    {
        StartClient("ardi-admin");
        Assert.True(RunUntil(StartScriptFramed, 30), "site not built");
        // "Fixed" turns off both closing and moving; "Loose" keeps the defaults, so only Loose
        // shows a close button.
        RunScript("<addimage name=\"Fixed\" image=\"images/steel.png\" canbeclosed=\"false\" canbemoved=\"false\"/><addimage name=\"Loose\" image=\"images/steel.png\"/>");
        Assert.True(RunUntil(() => DynamicPanelHandler.FindPanelByName("Loose") != null, 5), "no image panel");
        GameObject fixd = DynamicPanelHandler.FindPanelByName("Fixed"), loose = DynamicPanelHandler.FindPanelByName("Loose");
        Assert.False(fixd.GetComponent<DynamicPanel>().CloseButton.activeSelf);
        Assert.False(fixd.GetComponent<DynamicPanel>().CanBeMoved);
        // Panels sit under DataCore by their given name, so Loose's close button is found by its
        // path.
        ExecuteEvents.Execute(Program.Resolve("DataCore/Loose/CloseButton"), new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        EngineHost.Step(1f / 30f);
        Assert.Null(DynamicPanelHandler.FindPanelByName("Loose"));
        Assert.Null(GameObject.Find("DataCore/Loose"));
        // Fixed has no close button, so it is removed with a removeimage step.
        RunScript("<removeimage name=\"Fixed\"/>");
        Assert.True(RunUntil(() => DynamicPanelHandler.FindPanelByName("Fixed") == null, 5), "removeimage left the panel");
    }

    // viewmedia shows the downloaded image in the RawImage of the script image panel
    [Fact]
    public void ViewMediaShowsTheImageInTheScriptImagePanel()
    {
        // No client is started; the image is fetched from the test server's media path.
        Program.Start(null);   // the scene; the image from the site's web server
        RunScript("<viewmedia media=\"http://127.0.0.1:" + server.Port + "/media/images/steel.png\"/>");
        RawImage image = null;
        Assert.True(RunUntil(() => (image = Program.Resolve("DataCore/ScriptImagePanel").GetComponentInChildren<RawImage>()) != null
            && image.texture.width == 8, 10), "no image shown");   // steel.png
    }

    // the selection panel's cards for an asset with "Look Inside": its values row, the actions list, the relationship walker
    [Fact]
    public void SelectionPanelCardsListTheValuesActionsAndRelationships()
    {
        // OpenChildren named "Look Inside" gives the asset that action. The values row's link
        // becomes "#Look Inside", and the action appears in the list after Focus and Show
        // Dashboard, ahead of the relationship actions.
        GameObject tank = Asset(Built(), "Tank A");
        tank.AddComponent<OpenChildren>().Name = "Look Inside";
        RunScript("<selectasset target=\"Tank A\"/>");
        GameObject panel = null;
        Assert.True(RunUntil(() => (panel = GameObject.Find("Selection Panel(Clone)")) != null, 5), "no selection panel");
        Assert.Equal("#Look Inside", Row(panel, "SinglePoint", "PointName").GetComponent<URLButton>().URL);
        panel.GetComponent<NewUIMode>().ChangeUIMode("Actions");
        Assert.Equal(new[] { "Focus", "Show Dashboard", "Look Inside", "Filter By Type", "Connected Via...", "Downstream Via..." },
            panel.transform.Find("Actions").GetComponentsInChildren<Text>().Select(t => t.text).ToArray());
        panel.GetComponent<NewUIMode>().ChangeUIMode("Relationships");
        EngineHost.Step(1f / 30f);
        // Pump P-1 is the asset related to Tank A; its row is an Item clone under the Region of
        // the relationship list.
        Assert.Equal("Pump P-1", Program.Resolve("DataCore/RelList/Region/Item(Clone)/PointName").GetComponent<Text>().text);
        RunScript("<selectasset target=\"Tank B\"/>");   // a second asset's list: the first one's rows go, the templates' Region stays
        // The pattern waits for a new clone, not for the panel found earlier, which can still be
        // found until it is replaced.
        Assert.True(RunUntil(() => GameObject.Find("Selection Panel(Clone)") is GameObject p && p != panel, 5), "second asset not selected");
        GameObject.Find("Selection Panel(Clone)").GetComponent<NewUIMode>().ChangeUIMode("Relationships");
        EngineHost.Step(1f / 30f);
        Assert.Equal("Pump P-1", Program.Resolve("DataCore/RelList/Region/Item(Clone)/PointName").GetComponent<Text>().text);
        // Exactly one Item clone remains after the second list is built, so Tank A's rows were
        // taken out while the Region that holds them stayed.
        Assert.Single(Program.Resolve("DataCore/RelList/Region").transform.Cast<Transform>(), t => t.name == "Item(Clone)");
    }

    [Fact]
    public void WalkingDownARelationshipWithTwoTargetsAsksInAPopupListAndSelectsTheChosenOne()
    {
        StartClient("ardi-admin");
        Assert.True(RunUntil(StartScriptFramed, 30), "site not built");
        // A second Pipe target gives Tank A two targets, so walking down asks in a popup list
        // instead of moving straight to one asset.
        RelatedTo second = GameObject.Find("Dynamic Object Base/Tank A").AddComponent<RelatedTo>();   // Tank A feeds Tank B too
        second.Target = GameObject.Find("Dynamic Object Base/Tank B"); second.Relationship = "Pipe";
        RunScript("<selectasset target=\"Tank A\"/>");
        GameObject panel = null;
        Assert.True(RunUntil(() => (panel = GameObject.Find("Selection Panel(Clone)")) != null, 5), "no selection panel");
        panel.GetComponent<NewUIMode>().DownRelationship();
        EngineHost.Step(1f / 30f);   // the list is built twice: the first one's buttons go at the frame's end
        PopupListMenu menu = panel.GetComponent<NewUIMode>().ListMenu;
        Assert.True(menu.gameObject.activeSelf);
        Assert.Equal("Change To", menu.GetComponentsInChildren<Text>().First(t => t.name == "Heading").text);
        // Inactive buttons and the StyleButton are left out, leaving the two targets and Cancel in
        // list order.
        Button[] items = menu.GetComponentsInChildren<Button>().Where(b => b.gameObject.activeSelf && b.name != "StyleButton").ToArray();
        Assert.Equal(new[] { "Pump P-1", "Tank B", "Cancel" }, items.Select(b => b.GetComponentInChildren<Text>().text).ToArray());
        // items[1] is Tank B; clicking it makes that asset the selection.
        ExecuteEvents.Execute(items[1].gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        Assert.True(RunUntil(() => (panel = GameObject.Find("Selection Panel(Clone)")) != null
            && panel.GetComponentsInChildren<Text>().First(t => t.name == "AssetName").text == "Tank B", 5), "Tank B not selected");
    }

    [Fact]
    public void APinnedPropertyGetsALiveRowAndItsNameUnpinsIt()
    {
        StartClient("ardi-admin");
        Assert.True(RunUntil(StartScriptFramed, 30), "site not built");
        // Uses the same property string that the asset effect passes.
        new PinProperty { property = "2:Temperature" }.Apply();   // as the asset effect pins it
        EngineHost.Step(1f / 30f);
        GameObject row = Program.Resolve("DataCore/Toggles/Pins/List/MeasurementButton(Clone)");
        // The row's three texts are the property name, the asset name and the current value.
        Assert.Equal(new[] { "Temperature", "Tank A", "42.5C" }, row.GetComponentsInChildren<Text>().Select(t => t.text).ToArray());
        using (var http = new HttpClient())
            Assert.Equal("OK", http.GetStringAsync("http://127.0.0.1:" + server.Port + "/test/set?code=2:1:measurement&value=77.25").Result);
        // The value is the row's last Text.
        Assert.True(RunUntil(() => row.GetComponentsInChildren<Text>().Last().text.StartsWith("77"), 10), "pinned value not live");
        // Clicking the row's Name text unpins the property: the pinned list empties and the row
        // leaves the list, so resolving its path throws.
        ExecuteEvents.Execute(Program.Resolve("DataCore/Toggles/Pins/List/MeasurementButton(Clone)/Name"), new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        EngineHost.Step(1f / 30f);
        Assert.Empty(PinnedUI.Pinnie.GetList());
        Assert.Throws<System.Exception>(() => Program.Resolve("DataCore/Toggles/Pins/List/MeasurementButton(Clone)"));
    }

    [Fact]
    public void AugmentedBarOpensTheDisplayModeListAndSwitchesTheMode()
    {
        StartClient("ardi-admin");
        Assert.True(RunUntil(StartScriptFramed, 30), "site not built");
        // DisplayUI is turned off, so only AugmentedUI draws the IMGUI bar.
        Camera.main.GetComponent<DisplayUI>().enabled = false;   // the AR scene's camera holds AugmentedUI in its place
        Camera.main.gameObject.AddComponent<AugmentedUI>();
        Click(g => g.style == "ViewModes");
        Assert.Equal(new[] { "None", "Level", "Running", "Speed", "Temperature" },
            InputHost.LastFrameGUI.Select(g => g.text).SkipWhile(t => t != "None").Take(5).ToArray());
        Click(g => g.text == "Level");
        // Choosing a mode sets the ModeName of DataCore's DisplayModeBase.
        Assert.Equal("Level", DataCore.GetCore().GetComponent<DisplayModeBase>().ModeName);
    }

    /// <summary>
    /// Finds a GUI record from the last frame that matches, hovers over the centre of its rect for
    /// one frame, then clicks it.
    /// </summary>
    void Click(System.Func<GUIRecord, bool> which)
    {
        // The wait's result is not checked; if no record matches, the First below throws and fails
        // the test.
        RunUntil(() => InputHost.LastFrameGUI.Any(which), 2);
        Vector2 p = InputHost.LastFrameGUI.First(which).rect.center;
        InputHost.SetMouseGUIPosition(p.x, p.y); EngineHost.Step(1f / 30f); InputHost.ClickGUI(p.x, p.y);
        for (int i = 0; i < 30; i++) EngineHost.Step(1f / 30f);   // the pull-down slides open
    }

    // The display bar's playlist fetches and runs a script item from a web address, an encrypted one too
    [Fact]
    public void DisplayBarPlaylistFetchesAScriptFromAnHttpsAddress()
    {
        StartClient("ardi-admin");
        Assert.True(RunUntil(StartScriptFramed, 30), "site not built");
        // The playlist is replaced by one Script item at an https address on the test server.
        Camera.main.GetComponent<DisplayUI>().Playlist = new[] { new DisplayUI.PlayListItem { Name = "Tour",
            ItemType = DisplayUI.PlayListItem.PlayListItemType.Script, File = "https://127.0.0.1:" + server.Port + "/media/scripts/tour.xml" } };
        Click(g => g.style == "Movies");
        Click(g => g.text == "Tour");
        // The test checks the log line the fetch writes; it does not check what the script does.
        Assert.Contains(log, l => l.StartsWith("Fetching Script @ https://127.0.0.1"));
    }
}

// The script editor's command tree (no server): LanguageTree reads the script language from Resources and fills its
// TreeList with the world's commands, or with an object's when the ModelList beside it lights that object (its
// properties each get the property commands); a command's row opens its parameter page (StepParameters) that writes
// the step; a row's icon (TreeButton) collapses and expands the rows below it.
public class CommandTreeTests : System.IDisposable
{
    /// <summary>
    /// A unique temp folder for each test instance serves as the Resources root, so runs do not
    /// share language files.
    /// </summary>
    readonly string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ardi-lang-" + System.Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The previous value is kept so that Dispose can put it back after the test.
    /// </summary>
    readonly string old = System.Environment.GetEnvironmentVariable("UNITY_RESOURCES");

    /// <summary>
    /// Dispose restores the variable, resets the engine and then deletes the folder with all its
    /// files.
    /// </summary>
    public void Dispose() { System.Environment.SetEnvironmentVariable("UNITY_RESOURCES", old); EngineHost.Reset(); System.IO.Directory.Delete(dir, true); }

    /// <summary>
    /// RectTransform is put first so the object is a UI object; SetParent with false keeps its
    /// local layout, and a null parent leaves it at the top level.
    /// </summary>
    static GameObject UI(string name, Transform parent, params System.Type[] comps)
    {
        GameObject g = new GameObject(name, comps.Prepend(typeof(RectTransform)).ToArray());
        g.transform.SetParent(parent, false);
        return g;
    }

    [Fact]
    public void LanguageTreeListsTheCommandsOfTheObjectChosenInTheModelListAndARowIconCollapsesItsChildren()
    {
        EngineHost.Reset();
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dir, "Scripting"));
        // Three commands, each in a different context. cameramove has no context, so it is a world
        // command, and its category path gives two nested rows. hide is an object command.
        // setvalue is a property command whose target is filled from the context and whose Value
        // defaults to 0.
        System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "Scripting", "ScriptLanguage.xml"), "<language>"
            + "<function name=\"cameramove\"><category>Camera/Moves</category><name>Move Camera</name></function>"
            + "<function name=\"hide\"><category>Objects</category><name>Hide</name><context>object</context></function>"
            + "<function name=\"setvalue\"><category>Objects</category><name>Set Value</name><context>property</context>"
            + "<argument name=\"target\" type=\"propertypath\" context=\"true\"/><argument name=\"Value\" type=\"text\" default=\"0\"/></function></language>");
        // Resources reads from this folder only after the variable is set; it is set before any
        // tree component starts.
        System.Environment.SetEnvironmentVariable("UNITY_RESOURCES", dir);

        GameObject panel = UI("ScriptEditor", null), content = UI("Content", panel.transform);
        // The row template is a TreeButton with a Title text and an Icon TreeButton set to
        // expandcontract; TreeList copies it under Content for each entry.
        GameObject row = UI("Row", content.transform, typeof(Image), typeof(TreeButton));
        row.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 20);
        UI("Title", row.transform, typeof(Text));
        UI("Icon", row.transform, typeof(Image), typeof(TreeButton)).GetComponent<TreeButton>().Action = TreeButton.ActionType.expandcontract;
        TreeList list = panel.AddComponent<TreeList>();
        list.ToInstance = row; list.Content = content;
        LanguageTree lang = panel.AddComponent<LanguageTree>();
        lang.Tree = list;
        // the parameter page a command row opens: a text editor template, the result field
        GameObject detail = UI("Detail", panel.transform, typeof(Animator)), page = UI("Params", detail.transform);
        GameObject editors = UI("Editors", page.transform), text = UI("text", editors.transform), result = UI("Result", page.transform);
        // The "text" editor template matches the Value argument's type and is kept inactive, so
        // only its copies are shown.
        UI("Title", text.transform, typeof(Text)); UI("InputField", text.transform, typeof(InputField)); text.SetActive(false);
        UI("Field", result.transform, typeof(InputField));
        StepParameters step = page.AddComponent<StepParameters>();
        step.Language = lang; step.Content = editors; step.Result = result; list.ParamPage = step;
        EngineHost.Step(1f / 30f);   // Start: the world's commands
        // Texts under the row template are left out, so only the built rows are counted.
        string[] Shown() => content.GetComponentsInChildren<Text>().Where(t => t.transform.parent != row.transform).Select(t => t.text).ToArray();
        Assert.Equal(new[] { "Camera", "Moves", "Move Camera" }, Shown());

        // the model list beside it: choosing an object's row lights the object and gives the tree that object's commands
        GameObject tank = new GameObject("Tank"), body = new GameObject("Body", typeof(MeshFilter));
        body.transform.SetParent(tank.transform, false);
        tank.AddComponent<SharedVariable>().Name = "Level";
        GameObject models = UI("Models", panel.transform), mrow = UI("Row", models.transform, typeof(Image), typeof(ModelButton));
        UI("Title", mrow.transform, typeof(Text));
        UI("Icon", mrow.transform, typeof(Image), typeof(ModelButton)).GetComponent<ModelButton>().Action = ModelButton.ActionType.treetoggle;
        ModelList modelList = panel.AddComponent<ModelList>();
        modelList.ToInstance = mrow; modelList.Content = models; modelList.baseObject = tank; modelList.Language = lang;
        // NullItemName labels the model-list row that stands for no object.
        modelList.NullItemName = "(World)";
        EngineHost.Step(1f / 30f);
        // Tank's own row is picked: not its icon and not the template.
        ModelButton tankRow = models.GetComponentsInChildren<ModelButton>().First(b => b.G == tank && b.name != "Icon" && b.gameObject != mrow);
        tankRow.Toggle();
        EngineHost.Step(1f / 30f);   // the old rows go at the frame's end
        // With an object chosen, only object and property commands stay: Hide, and Set Value once
        // for the Level property, labelled with its name in bold.
        Assert.Equal(new[] { "Objects", "Hide", "<b>Level</b> - Set Value" }, Shown());
        // The object is lit by an InteractionBeacon on its mesh child, and its row turns yellow.
        Assert.NotNull(body.GetComponent<InteractionBeacon>());
        Assert.Equal(Color.yellow, tankRow.GetComponent<Image>().color);

        // the property command's row opens its parameters: the path from the context, the value prefilled from the property
        tank.GetComponent<SharedVariable>().Value = "65";
        // Obj holds the row's label, which picks the property command's row.
        content.GetComponentsInChildren<TreeButton>().First(b => b.name != "Icon" && (string)b.Obj == "<b>Level</b> - Set Value").Toggle();
        InputField outcome = result.GetComponentInChildren<InputField>();
        // The target is built from the context as "@/" followed by the object's path and the
        // property name.
        Assert.Equal("<setvalue target=\"@/Tank/Level\" Value=\"65\"/>", outcome.text);
        Assert.True(detail.GetComponent<Animator>().GetBool("ShowDetail"));
        // The only editor is Value's; ShowResult writes the step again from the edited field.
        editors.GetComponentsInChildren<InputField>().Single().text = "80";
        step.ShowResult();
        Assert.Equal("<setvalue target=\"@/Tank/Level\" Value=\"80\"/>", outcome.text);

        // The first icon outside the template belongs to the Objects row, so toggling it hides its
        // two command rows and a second toggle brings them back.
        TreeButton icon = content.GetComponentsInChildren<TreeButton>().First(b => b.name == "Icon" && b.transform.parent != row.transform);
        icon.Toggle();
        Assert.Equal(new[] { "Objects" }, Shown());
        icon.Toggle();
        Assert.Equal(3, Shown().Length);
        // The no-object row brings back the world's commands and removes the beacon from the body.
        models.GetComponentsInChildren<ModelButton>().First(b => b.G == null && b.name != "Icon" && b.gameObject != mrow).Toggle();   // no object: the world's commands
        EngineHost.Step(1f / 30f);
        Assert.Equal(new[] { "Camera", "Moves", "Move Camera" }, Shown());
        Assert.Null(body.GetComponent<InteractionBeacon>());
    }
}
