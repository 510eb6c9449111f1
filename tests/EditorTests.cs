// The in-app editors: EditorTwo places an unplaced asset, tweaks a child asset with the keys and places an
// AR tag, saving to the server; MoveObject's edit rig; F6's stretch editor; the appearance editor; a pipe built from
// a point string (EditorMode.GeneratePipeFromString, as DynamicPipework calls it).
// No refusal test: nothing in src reads ARDIServer.IsEditor, the savers post no credentials and only log the answer.
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EditorTests : SiteTest
{
    GameObject Built(string name, double seconds = 20)
    {
        GameObject Base = null;
        Assert.True(RunUntil(() => (Base = GameObject.Find("Dynamic Object Base")) != null
            && Base.GetComponentsInChildren<Identity>().Length >= 5 && Base.transform.GetChild(0).gameObject.activeSelf, seconds),
            "site not built");
        // The result is not asserted: the test goes on after at most 10 s either way.
        RunUntil(StartScriptFramed, 10);   // the START script's camera move is over
        // First throws if no Identity has this name, so a missing asset fails the test here.
        return Base.GetComponentsInChildren<Identity>().First(i => i.Name == name).gameObject;
    }

    /// <summary>
    /// Each step is a fixed 1/30 s, so held-key times do not depend on the machine. For example, 15
    /// frames is 0.5 s and 30 frames is 1 s.
    /// </summary>
    static void Frames(int n) { for (int i = 0; i < n; i++) EngineHost.Step(1f / 30f); }

    // EditorTwo as the editing scene holds it: on the main camera, an ortho camera, placing onto the ground floor.
    EditorTwo AddEditor()
    {
        GameObject ortho = new GameObject("Ortho Camera");
        ortho.AddComponent<Camera>().enabled = false;
        EditorTwo ed = Camera.main.gameObject.AddComponent<EditorTwo>();
        ed.OrthoCam = ortho.GetComponent<Camera>();
        ed.ARMarkerPrefab = new GameObject("AR Marker");
        ed.PlacementMaterial = new Material(Shader.Find("Standard"));
        // the environment on a layer of its own (the builder's EnvironmentLayerNumber is 0 in the player, as the assets' LayerNumber)
        GameObject.Find("Ground Floor").layer = 8;
        // 1 << 8 is 256, which is layer 8 only. It has to match the layer given to the ground
        // floor just above, or placement hits nothing.
        ed.PlacementHitMask = 1 << 8;
        return ed;
    }

    [Fact]
    public void UnplacedAssetPlacedAndSavedSurvivesARebuild()
    {
        // an asset of the sample plant with no position yet: getunplaceditems lists it
        XmlElement valve = (XmlElement)server.Site.Asset("3").CloneNode(false);
        // CloneNode(false) copies asset 3's attributes but none of its child elements. The new id
        // and name make it a separate asset, and without a position it counts as unplaced.
        valve.SetAttribute("id", "7"); valve.SetAttribute("name", "Valve V-1"); valve.RemoveAttribute("position");
        server.Site.One("assets").AppendChild(valve);
        // The site is written before the client starts, so the client's first build already has
        // the new asset.
        server.Site.Save();
        StartClient("ardi-admin");
        Built("Tank A");
        // getunplaceditems asks for ARDIServer.EnvironmentAsset: OptimisedEnvBuild.Start set it to the picked environment
        Assert.Equal(1, DataCore.GetCore().GetComponent<ARDIServer>().EnvironmentAsset);
        AddEditor();
        Assert.True(RunUntil(() => InputHost.LastFrameGUI.Any(g => g.text == "Valve V-1"), 5), "unplaced list not shown: " + string.Join(" / ", log.Where(l => l.Contains("Unplaced") || l.Contains("Exception")).Take(6)));
        // the button instantiates the asset (OptimisedEnvBuild.Instantiate) and starts placing it under the mouse
        Assert.True(InputHost.ClickGUI("Valve V-1"));
        // The predicate is never true, so this just lets 0.2 s of frames run.
        RunUntil(() => false, 0.2);
        // 7 is the id given to the clone above.
        GameObject placed = Object.FindObjectsOfType<Identity>().First(i => i.ARDIID == 7).gameObject;
        Vector3 ground = new Vector3(0.3f, 0.5f, -0.2f);   // on top of the ground floor (the sample's unit cube at the origin)
        // looking down on the floor (the START script's framing leaves the camera below the floor: its mesh is one-sided from there)
        Camera.main.transform.position = new Vector3(0, 10, -10); Camera.main.transform.LookAt(Vector3.zero);
        RunUntil(() => false, 0.1);
        Vector3 sp = Camera.main.WorldToScreenPoint(ground);
        InputHost.SetMousePosition(sp.x, sp.y);
        RunUntil(() => false, 0.2);
        Assert.True((placed.transform.position - ground).magnitude < 0.05f, "follows the mouse: " + placed.transform.position + " camera at " + Camera.main.transform.position);
        InputHost.MouseDown(0); InputHost.MouseUp(0);
        Assert.True(RunUntil(() => log.Any(l => l.StartsWith("Saved Item Position - ")), 5), "not saved");
        Assert.Contains("Saved Item Position - OK", log);
        string saved = server.Site.Asset("7").GetAttribute("position");
        Quaternion turned = placed.transform.rotation;
        Assert.Equal("0.3,0.2,0.5", saved);   // Unity (0.3, 0.5, -0.2) in the site's frame (yaxis down, z up)

        // the next build (a fresh start of the program) puts the valve where it was placed
        EngineHost.Reset(); DataCore.Core = null; InterScene.Core = null;
        // The statics were cleared just before, so this start builds a new core, the same as a
        // fresh run of the program.
        StartClient("ardi-admin");
        GameObject rebuilt = Built("Valve V-1");
        Assert.True((rebuilt.transform.position - ground).magnitude < 0.5f, "saved " + saved + ", rebuilt at " + rebuilt.transform.position);
        Assert.True(Quaternion.Angle(turned, rebuilt.transform.rotation) < 1, "rotation " + server.Site.Asset("7").GetAttribute("rotation"));
    }

    [Fact]
    public void ChildAssetTweakedWithKeysKeepsItsPlaceUnderItsParent()
    {
        StartClient("ardi-admin");
        GameObject sensor = Built("Level Sensor LT-1");   // child of Tank A (relativeto): site position is local to the tank
        EditorTwo ed = AddEditor();
        RunUntil(() => false, 0.2);
        ed.Select(sensor);
        RunUntil(() => false, 0.2);
        // Move: the arrow keys push it along its right/up; Rotate: turns it about its up axis; a save 0.5 s after the last key.
        // Whole frames: the pose is posted as Unity's one-decimal ToString, a 1 degree check needs a turn that rounds well.
        Assert.True(InputHost.ClickGUI("Move"));
        InputHost.SetMousePosition(Screen.width / 2, Screen.height / 2);   // keys act while the mouse is off the panel
        InputHost.KeyDown(KeyCode.RightArrow); Frames(15); InputHost.KeyUp(KeyCode.RightArrow);
        Assert.True(InputHost.ClickGUI("Rotate"));
        InputHost.SetMousePosition(Screen.width / 2, Screen.height / 2);
        InputHost.KeyDown(KeyCode.UpArrow); Frames(30); InputHost.KeyUp(KeyCode.UpArrow);   // 12 degrees
        Vector3 moved = sensor.transform.position;
        Quaternion turned = sensor.transform.rotation;
        // The sensor must be at least 0.2 from (4, 3, -1) and turned more than 5 degrees. Without
        // this, saving an unchanged pose would still pass the checks after the rebuild.
        Assert.True((moved - new Vector3(4, 3, -1)).magnitude > 0.2f && Quaternion.Angle(turned, Quaternion.identity) > 5, "not tweaked: " + moved + " " + turned.eulerAngles);
        float keysUp = Time.time;   // the last save answered, 0.5 s after the keys
        // Saves are posted 0.5 s after the last key, so waiting only for one answer could pass
        // before the final pose is sent. Waiting until 0.6 s have passed and every "Saving
        // Position Information" has its answer means the rebuild reads the last saved pose.
        Assert.True(RunUntil(() => Time.time > keysUp + 0.6f && log.Count(l => l == "Saving Position Information") == log.Count(l => l.StartsWith("Saved Item Position - ")), 5), "not saved");
        Assert.Contains("Saved Item Position - OK", log);

        EngineHost.Reset(); DataCore.Core = null; InterScene.Core = null;
        StartClient("ardi-admin");
        GameObject rebuilt = Built("Level Sensor LT-1");
        Assert.Equal("Tank A", rebuilt.transform.parent.name);
        Assert.True((rebuilt.transform.position - moved).magnitude < 0.01f, "saved " + server.Site.Asset("6").GetAttribute("position") + ", moved to " + moved + ", rebuilt at " + rebuilt.transform.position);
        Assert.True(Quaternion.Angle(turned, rebuilt.transform.rotation) < 1, "rotation " + server.Site.Asset("6").GetAttribute("rotation"));
        // This checks the world scale, so the result of combining the saved scale with the tank's
        // scale has to survive the rebuild.
        Assert.True((rebuilt.transform.lossyScale - new Vector3(0.4f, 0.4f, 0.6f)).magnitude < 0.01f, "scale " + server.Site.Asset("6").GetAttribute("scale"));
    }

    [Fact]
    public void MoveObjectOpensTheEditRigPlacesAndEscapeEndsIt()
    {
        StartClient("ardi-admin");
        GameObject tankB = Built("Tank B");
        // the edit rig as the editing scene holds it: four view cameras (Perspective first), the selection UI and its placer
        GameObject rig = new GameObject("Edit Mode Base");
        Camera[] views = new Camera[4];
        // View 0 takes the top-right quarter of the screen, then top-left, bottom-right and
        // bottom-left.
        Rect[] rects = { new Rect(0.5f, 0.5f, 0.5f, 0.5f), new Rect(0, 0.5f, 0.5f, 0.5f), new Rect(0.5f, 0, 0.5f, 0.5f), new Rect(0, 0, 0.5f, 0.5f) };
        for (int i = 0; i < 4; i++) { views[i] = new GameObject("View " + i).AddComponent<Camera>(); views[i].rect = rects[i]; views[i].transform.parent = rig.transform; }
        views[0].transform.position = new Vector3(0, 10, -10); views[0].transform.LookAt(Vector3.zero);
        views[0].tag = "MainCamera";   // the main camera while the rig is on (the placer falls back to Camera.main)
        DynamicObjectPlacement placer = rig.AddComponent<DynamicObjectPlacement>();
        placer.EditorCameraParent = rig;
        placer.CollideWith = 1 << 8;
        GameObject.Find("Ground Floor").layer = 8;
        rig.AddComponent<ObjectSelectionUI>().ObjectPlacer = placer;
        // The rig stays off until Move Object turns it on in place of the main camera.
        rig.SetActive(false);
        DataCore.GetCore().GetComponent<EditMode>().EditModeBase = rig;
        // This is kept before the rig turns on. Once views[0], tagged MainCamera, is active,
        // Camera.main would return that view rather than this camera.
        GameObject mainCam = Camera.main.gameObject;
        tankB.AddComponent<MoveObject>().Name = "Move Object";

        Interactor menu = new Interactor(tankB);
        Assert.Contains("Move Object", menu.Interactions);
        menu.Interact("Move Object");
        RunUntil(() => false, 0.2);
        Assert.True(rig.activeSelf && !mainCam.activeSelf, "edit rig not in place of the main camera");
        Assert.True(InputHost.ClickGUI("Move"), string.Join(" / ", InputHost.LastFrameGUI.Select(g => g.text)));
        RunUntil(() => false, 0.1);
        Vector3 ground = new Vector3(0.3f, 0.5f, -0.2f);
        // The mouse is placed through the rig's perspective view, because that view is the camera
        // the placer uses while the rig is on.
        Vector3 sp = views[0].WorldToScreenPoint(ground);
        InputHost.SetMousePosition(sp.x, sp.y);
        RunUntil(() => false, 0.2);
        Assert.True((tankB.transform.position - ground).magnitude < 0.05f, "follows the mouse: " + tankB.transform.position);
        InputHost.MouseDown(0); InputHost.MouseUp(0);
        Assert.True(RunUntil(() => log.Any(l => l.StartsWith("Saved Item Position - ")), 5), "not saved");
        Assert.Contains("Saved Item Position - OK", log);
        // This is the same frame change as the first test: Unity (0.3, 0.5, -0.2) is saved as
        // "0.3,0.2,0.5".
        Assert.Equal("0.3,0.2,0.5", server.Site.Asset("5").GetAttribute("position"));

        InputHost.TapKey(KeyCode.Escape);
        RunUntil(() => false, 0.2);
        Assert.True(!rig.activeSelf && mainCam.activeSelf, "Escape leaves the edit rig on");
    }

    [Fact]
    public void ARTagPlacedWithEditorTwoIsSavedBySetARLocation()
    {
        StartClient("ardi-admin");
        GameObject tankA = Built("Tank A");
        tankA.AddComponent<HasARTag>().Position = tankA.transform.position;   // as FullEnvBuild adds it for an ARTAG property
        EditorTwo ed = AddEditor();
        RunUntil(() => false, 0.2);
        ed.Select(tankA);
        RunUntil(() => false, 0.2);
        Assert.NotNull(tankA.transform.Find("AR Tag"));
        Assert.True(InputHost.ClickGUI("Place AR Tag"));
        Camera.main.transform.position = new Vector3(0, 10, -10); Camera.main.transform.LookAt(Vector3.zero);
        Vector3 ground = new Vector3(0.3f, 0.5f, -0.2f);
        RunUntil(() => false, 0.1);
        Vector3 sp = Camera.main.WorldToScreenPoint(ground);
        InputHost.SetMousePosition(sp.x, sp.y);
        RunUntil(() => false, 0.2);
        InputHost.MouseDown(0); InputHost.MouseUp(0);
        Assert.True(RunUntil(() => log.Any(l => l.StartsWith("Saved AR Tag Position - ")), 5), "not saved");
        Assert.Contains("Saved AR Tag Position - OK", log);
        // Vector3.ToString gives "(x, y, z)". Trimming the brackets and dropping the spaces gives
        // the "x,y,z" form that the attribute holds.
        Assert.Equal(tankA.transform.Find("AR Tag").position.ToString("R").Trim('(', ')').Replace(" ", ""), server.Site.Asset("2").GetAttribute("arposition"));   // the marker's Unity pose, unrounded
        // Placing the tag must leave the asset's own position, in the site frame, untouched.
        Assert.Equal("4,4,0", server.Site.Asset("2").GetAttribute("position"));          // the asset stays where it is
    }

    [Fact]
    public void AppearanceEditorListsTheAssetsModelAndSavesAColour()
    {
        StartClient("ardi-admin");
        Built("Tank A");
        // Asset 2 is the one whose colour and model attributes are checked below.
        InterScene.Core.FocusAsset = 2;
        // the appearance scene's inspector: five dropdowns, the model's stage, the colour button and picker
        AppearanceEditor ae = new GameObject("Appearance Editor").AddComponent<AppearanceEditor>();
        Dropdown[] drops = new[] { "Category", "Type", "Style", "Model", "Skin" }.Select(n => new GameObject(n).AddComponent<Dropdown>()).ToArray();
        ae.CategoryDrop = drops[0]; ae.TypeDrop = drops[1]; ae.StyleDrop = drops[2]; ae.ModelDrop = drops[3]; ae.SkinDrop = drops[4];
        ae.Base = new GameObject("Base").transform; ae.Container = new GameObject("Container"); ae.Placeholder = new GameObject("Placeholder");
        ae.ColourButton = new GameObject("Colour").AddComponent<Image>().gameObject;
        ae.ColourEditor = new GameObject("Picker").AddComponent<ColorPicker>().gameObject;
        ae.AssetMaterial = new Material(Shader.Find("Standard"));
        // A child under Container is the sign that the asset's model has been loaded.
        Assert.True(RunUntil(() => ae.Container.transform.childCount > 0, 5), "model not loaded");
        Assert.Equal("Basic", drops[0].options[drops[0].value].text);
        Assert.Equal("Cube", drops[3].options[drops[3].value].text);
        Assert.Equal("Steel", drops[4].options[drops[4].value].text);
        ae.ColourEditor.GetComponent<ColorPicker>().CurrentColor = Color.red;
        // The picker's colour is pushed to the editor before saving; red is stored as "#FF0000".
        ae.ColourUpdated();
        ae.SaveChanges();
        Assert.True(RunUntil(() => log.Any(l => l.StartsWith("Saved: ")), 5), "not saved");
        Assert.Equal("#FF0000", server.Site.Asset("2").GetAttribute("colour"));
        Assert.Equal("1", server.Site.Asset("2").GetAttribute("model"));
    }

    [Fact]
    public void F6EditsTheSelectedAssetsStretchPointsByDragging()
    {
        XmlElement stretch = server.Site.Doc.CreateElement("Stretch");
        stretch.SetAttribute("axis", "1,0,0"); stretch.SetAttribute("point1", "14,4,1"); stretch.SetAttribute("point2", "18,4,1");
        server.Site.Asset("5")["effects"].AppendChild(stretch);
        server.Site.Save();
        StartClient("ardi-admin");
        GameObject tankB = Built("Tank B");
        StretchEditor editor = StretchEditor.Instance;   // the scene's, beside its KeyboardShortcuts
        Camera.main.GetComponent<VEMouseUI>().Select(tankB);
        InputHost.TapKey(KeyCode.F6);
        RunUntil(() => false, 0.2);
        // The handles are indexed with 0 for the asset itself, 1 for point1 and 2 for point2.
        GameObject handle = GameObject.Find("Stretch Point 2");   // 0 is the asset itself, then the site's points
        Assert.NotNull(handle);
        // The site point "18,4,1" shows up in Unity as (18, 1, -4): x stays, site z becomes Unity
        // y, and site y becomes minus Unity z. This is the same frame change as the positions
        // above.
        Assert.True((handle.transform.position - new Vector3(18, 1, -4)).magnitude < 0.01f, handle.transform.position.ToString());

        // the orbit camera held still: it turns with the same left drag (StretchEditor does not consume the mouse)
        Camera.main.transform.parent.GetComponent<OrbitalCamera>().enabled = false;
        // The camera looks straight along +z at the handle's plane, z = -4. The drag target (20,
        // 2, -4) lies on that plane, so it stays reachable.
        Camera.main.transform.position = new Vector3(18, 1, -14); Camera.main.transform.LookAt(new Vector3(18, 1, -4));
        RunUntil(() => false, 0.1);
        Vector3 from = Camera.main.WorldToScreenPoint(handle.transform.position), to = Camera.main.WorldToScreenPoint(new Vector3(20, 2, -4));
        InputHost.SetMousePosition(from.x, from.y); RunUntil(() => false, 0.1);
        // Each mouse change is followed by frames so the editor sees press, move and release as
        // separate states.
        InputHost.MouseDown(0); RunUntil(() => false, 0.1);
        InputHost.SetMousePosition(to.x, to.y); RunUntil(() => false, 0.1);
        InputHost.MouseUp(0); RunUntil(() => false, 0.1);
        Vector3 end = editor.Target.StretchPoints[2];
        Assert.True((end - new Vector3(20, 2, -4)).magnitude < 0.05f, "dragged to " + end);
        // The model's "Front" part must follow the dragged end point.
        Assert.True((editor.Target.transform.Find("Front").position - end).magnitude < 0.05f, "model not re-stretched");

        InputHost.TapKey(KeyCode.Escape);
        RunUntil(() => false, 0.2);
        Assert.Null(GameObject.Find("Stretch Point 2"));
    }

    [Fact]
    public void PipeFromStringBetweenTwoAssetsHasAMesh()
    {
        StartClient("ardi-admin");
        GameObject tankA = Built("Tank A"), tankB = Built("Tank B");
        EditorMode em = Camera.main.GetComponent<EditorMode>();
        em.PipeRelationship = "Pipe";
        // ARDI points: Tank A (4,4,0), a bend, Tank B (16,4,0); an unreadable point is skipped
        PipeSystem.PipeSystem_SuperpipeElement[] els = em.GeneratePipeFromString("4,4,0 10,4,0 bad 16,4,0");
        Assert.Equal(3, els.Length);
        Assert.Equal(tankA.transform.position, els[0].transform.position);
        Assert.Equal(tankB.transform.position, els[2].transform.position);
        RunUntil(() => false, 0.2);
        Mesh mesh = GameObject.Find("Pipe Pipe").GetComponent<MeshFilter>().sharedMesh;
        Assert.NotNull(mesh);
        Assert.True(mesh.vertexCount > 0);
        // A string with no readable point gives an empty array.
        Assert.Empty(em.GeneratePipeFromString("nothing here"));
    }

    [Fact]
    public void SceneEditRigSelectsByClickThenScalesAndRotatesWithTheMouse()
    {
        StartClient("ardi-admin");
        GameObject tankA = Built("Tank A");
        // the startup scene's edit rig, opened empty; ObjectSelection on its perspective view picks what is clicked
        EditMode em = DataCore.GetCore().GetComponent<EditMode>();
        Camera view = em.EditModeBase.transform.GetChild(0).GetComponent<Camera>();
        ObjectSelection pick = view.gameObject.AddComponent<ObjectSelection>();
        pick.GUICamera = em.EditModeBase.GetComponent<ObjectSelectionUI>(); pick.HitMask = 1 << 8;   // the assets' layer
        em.Begin();
        RunUntil(() => false, 0.1);
        void MouseAt(Vector3 world) { Vector3 sp = view.WorldToScreenPoint(world); InputHost.SetMousePosition(sp.x, sp.y); RunUntil(() => false, 0.1); }
        void Click() { InputHost.MouseDown(0); InputHost.MouseUp(0); }
        MouseAt(tankA.transform.position + new Vector3(0, 0.4f, 0));
        Click();
        Assert.True(RunUntil(() => InputHost.LastFrameGUI.Any(g => g.text == "Tank A"), 1), "not selected");
        // Scale: the distance from the asset to the mouse on the adjustment plane; Rotate: faces the mouse's point
        // (below the menu: IMGUI takes the same clicks)
        Assert.True(InputHost.ClickGUI("Scale"));
        // The mouse goes 5 units from the asset along -z, on the adjustment plane.
        MouseAt(tankA.transform.position + new Vector3(0, 0, -5));
        Click(); Frames(2);
        // Scale follows the distance from the asset to the mouse's point. The mouse was 5 units
        // off along -z, so the scale is (5, 5, 5).
        Assert.True((tankA.transform.localScale - new Vector3(5, 5, 5)).magnitude < 0.05f, "scale " + tankA.transform.localScale);
        Assert.True(RunUntil(() => log.Contains("Saved Item Position - OK"), 5), "not saved");
        Assert.Equal(tankA.transform.localScale.ToString("R").Trim('(', ')').Replace(" ", ""), server.Site.Asset("2").GetAttribute("scale"));   // as posted, unrounded
        Assert.Equal("4,4,0", server.Site.Asset("2").GetAttribute("position"));
        // the live service's "moved" for that save puts the asset back where the server has it: let it land first
        Assert.True(RunUntil(() => log.Contains("Moved - Triggering A Possible Asset Reload On 2"), 5), "no move");
        Assert.True(InputHost.ClickGUI("Rotate"));
        MouseAt(tankA.transform.position + new Vector3(0, 0, -5));
        Click(); Frames(2);
        Assert.True(Vector3.Angle(tankA.transform.forward, Vector3.back) < 2, "facing " + tankA.transform.forward);
        // Two answers are expected here: the scale save from before and the save from this
        // rotation.
        Assert.True(RunUntil(() => log.Count(l => l == "Saved Item Position - OK") == 2, 5), "not saved");
        // Facing the mouse 5 units along -z is a turn of 180 degrees about y.
        Assert.Equal("0,180,0", server.Site.Asset("2").GetAttribute("rotation"));
    }

    [Fact]
    public void ObjectMenuStartsTheStretchEditorAndARTaggerSwapsColliders()
    {
        XmlElement stretch = server.Site.Doc.CreateElement("Stretch");
        stretch.SetAttribute("axis", "1,0,0"); stretch.SetAttribute("point1", "14,4,1"); stretch.SetAttribute("point2", "18,4,1");
        server.Site.Asset("5")["effects"].AppendChild(stretch);
        server.Site.Save();
        PlayerPrefs.SetInt("TouchControls", 1);   // KeyboardShortcuts.Start hands the stored option to the options page
        StartClient("ardi-admin");
        GameObject tankB = Built("Tank B"), tankA = Built("Tank A");
        // This holds only because the stored option was set before the client started.
        Assert.True(Object.FindObjectOfType<OrbitalCamera>().TouchControlsActivated);
        tankB.AddComponent<StretchEditInteraction>();
        RunUntil(() => false, 0.1);
        new Interactor(tankB).Interact("Edit Stretch");
        Assert.NotNull(GameObject.Find("Stretch Point 2"));
        Assert.Same(tankB.GetComponentInChildren<StretchModel>(), StretchEditor.Instance.Target);

        // the AR tagger picks on the mesh while it is on, and Escape gives the box collider back
        ARTagger tagger = new GameObject("AR Tagger").AddComponent<ARTagger>();
        tagger.TagObject(tankA);
        RunUntil(() => false, 0.1);
        Assert.NotNull(tankA.GetComponent<MeshCollider>());
        Assert.Null(tankA.GetComponent<BoxCollider>());
        InputHost.TapKey(KeyCode.Escape);
        RunUntil(() => false, 0.1);
        Assert.Null(tankA.GetComponent<MeshCollider>());
        Assert.NotNull(tankA.GetComponent<BoxCollider>());
    }

    [Fact]
    public void ConnectorGridFacesTheCameraAtTheSelectionAndEditorButtonsShowTooltips()
    {
        // The editor's connector grid: the panel turns to the axis the camera looks along and sits on the selection's plane
        Camera cam = new GameObject("Editor Camera").AddComponent<Camera>();
        ConnectorGrid grid = new GameObject("Grid").AddComponent<ConnectorGrid>();
        grid.Panel = GameObject.CreatePrimitive(PrimitiveType.Plane); grid.Panel.transform.parent = grid.transform;
        grid.PanelCollider = new GameObject("Panel Collider");
        grid.Cam = cam; grid.GridSize = 2;
        grid.SelectedObject = new GameObject("Selected");
        grid.SelectedObject.transform.position = new Vector3(3, 4, 5);
        // The camera looks almost straight down, so the panel lies flat (Y). It sits at the
        // selection's height, y = 4, with x and z at 0, and the grid scale equals GridSize.
        cam.transform.position = new Vector3(0, 10, -1); cam.transform.LookAt(Vector3.zero);   // looking down
        Frames(2);
        Assert.Equal(ConnectorGrid.Orientation.Y, grid.Direction);
        Assert.Equal(new Vector3(0, 4, 0), grid.Panel.transform.position);
        Assert.Equal(new Vector3(2, 2, 2), grid.transform.localScale);
        // Looking along x, the panel moves to the selection's x, which is 3, and its up turns to
        // +x.
        cam.transform.position = new Vector3(-10, 1, 0); cam.transform.LookAt(Vector3.zero);   // looking along x
        Frames(2);
        Assert.Equal(ConnectorGrid.Orientation.X, grid.Direction);
        Assert.Equal(new Vector3(3, 0, 0), grid.Panel.transform.position);
        Assert.True(Vector3.Angle(grid.Panel.transform.up, Vector3.right) < 1, "panel up " + grid.Panel.transform.up);
        Assert.Equal(grid.Panel.transform.rotation, grid.PanelCollider.transform.rotation);

        // an editor button's tooltip shows in its panel while the pointer is on it
        EditPanel panel = new GameObject("Edit Panel").AddComponent<EditPanel>();
        panel.TooltipBox = new GameObject("Tooltip");
        panel.TooltipText = panel.TooltipBox.AddComponent<Text>();
        EditorButton button = new GameObject("Move Button").AddComponent<EditorButton>();
        button.EditorPanel = panel; button.ToolTipText = "Move the asset";
        // Handlers are called directly with a pointer event that has no event system, so no
        // EventSystem object is needed.
        var pointer = new UnityEngine.EventSystems.PointerEventData(null);
        UnityEngine.EventSystems.ExecuteEvents.Execute(button.gameObject, pointer, UnityEngine.EventSystems.ExecuteEvents.pointerEnterHandler);
        Assert.Equal("Move the asset", panel.TooltipText.text);
        Assert.True(panel.TooltipBox.activeSelf);
        UnityEngine.EventSystems.ExecuteEvents.Execute(button.gameObject, pointer, UnityEngine.EventSystems.ExecuteEvents.pointerExitHandler);
        Assert.False(panel.TooltipBox.activeSelf);
    }

    [Fact]
    public void ConnectionEditorPicksSizedPointsAndThePathEditorRoutesTheLink()
    {
        StartClient("ardi-admin");
        GameObject tankA = Built("Tank A"), pump = Built("Pump P-1");
        Assert.True(RunUntil(() => log.Contains("Transition Finished"), 10), "START script's camera move not over");
        // the editing scene's connection editor, its point marker and the path editor with its views and UI
        GameObject marker = GameObject.CreatePrimitive(PrimitiveType.Cube); marker.SetActive(false);
        ConnectionEditor ce = new GameObject("Connection Editor").AddComponent<ConnectionEditor>();
        // Layer 27 is the editor layer. The routing stage checks that the assets' parts have left
        // it again.
        ce.ConPointModel = marker; ce.EditorMask = 1 << 27;
        // The path editor stays off until routing starts, which is asserted below.
        GameObject router = new GameObject("Path Editor"); router.SetActive(false);
        PathEditorControl pe = ce.PathEditor = router.AddComponent<PathEditorControl>();
        pe.DisableWhenActive = new GameObject[0];
        pe.EditorCamera = new GameObject("Editor Camera").AddComponent<Camera>(); pe.EditorCamera.orthographic = true;
        pe.EditorCamera.transform.parent = new GameObject("Editor Pivot").transform;
        pe.EditorCamera2 = new GameObject("Editor Camera 2").AddComponent<Camera>();
        Image[] dirs = new[] { "Left", "Top", "Right", "Front", "Bottom" }.Select(n => new GameObject(n).AddComponent<Image>()).ToArray();
        pe.UILeft = dirs[0]; pe.UITop = dirs[1]; pe.UIRight = dirs[2]; pe.UIFront = dirs[3]; pe.UIBottom = dirs[4];
        pe.UIDirName = new GameObject("Direction", typeof(RectTransform)).AddComponent<Text>();
        pe.UIMouseText = new GameObject("Mouse Text", typeof(RectTransform)).AddComponent<Text>();
        pe.UICanvas = new GameObject("Canvas", typeof(RectTransform)).GetComponent<RectTransform>();
        pe.GridPlane = new GameObject("Grid Plane"); pe.PointIndicator = marker; pe.Laser = GameObject.CreatePrimitive(PrimitiveType.Cube);
        pe.LEA = new GameObject("Route").AddComponent<LinkEditorAdjustable>();
        void MouseAt(Camera cam, Vector3 world) { Vector3 sp = cam.WorldToScreenPoint(world); InputHost.SetMousePosition(sp.x, sp.y); Frames(3); }
        void Click() { InputHost.MouseDown(0); InputHost.MouseUp(0); Frames(3); }

        Camera.main.transform.parent.GetComponent<OrbitalCamera>().enabled = false;   // held still: a press where the pointer lands drags it by the jump
        ce.StartConnecting(tankA);
        ce.RelSelected(0);   // Pipe
        // ConnectionPointEditor: click the asset's surface, move the mouse to size the connector, click, Continue
        foreach (GameObject end in new[] { tankA, pump })
        {
            // 240 frames is 8 s, which gives the camera time to frame the asset while the mouse is
            // off it.
            InputHost.SetMousePosition(2, 2);   // off the asset meanwhile
            Frames(240);   // the camera frames the asset
            Bounds box = end.GetComponent<Collider>().bounds;
            Vector3 sp = Camera.main.WorldToScreenPoint(box.center + new Vector3(0, -box.extents.y / 2, 0));   // below the sensor
            InputHost.SetMousePosition(sp.x, sp.y); Click();   // picked where the mouse lands: the marker, revealed by the fader, gets a collider too
            // Moving 30 pixels from the picked point sizes the connector, which must come out
            // above 0.1.
            InputHost.SetMousePosition(sp.x + 30, sp.y); Frames(3);
            Click();
            ce.Continue();
            Frames(3);
            if (end == tankA)
            {
                Assert.Equal(ConnectionEditor.Stage.destination, ce.CurrentStage);
                MouseAt(Camera.main, pump.transform.position); Click();   // the asset to connect to
                Assert.Same(pump, ce.Destination);
            }
        }
        Assert.Equal(ConnectionEditor.Stage.routing, ce.CurrentStage);
        Assert.DoesNotContain(tankA.GetComponentsInChildren<MeshRenderer>().Concat(pump.GetComponentsInChildren<MeshRenderer>()), r => r.gameObject.layer == 27);   // the parts leave the editor layer
        Bounds a = tankA.GetComponent<Collider>().bounds, b = pump.GetComponent<Collider>().bounds;
        // Bounds.Expand(0.01) grows the size by 0.01, so each face moves out by 0.005. A point
        // lying exactly on the surface still counts as inside despite float error.
        a.Expand(0.01f); b.Expand(0.01f);
        // A point 0.05 inward is inside and a point 0.05 outward is not. Together these show the
        // point sits on the surface with its normal pointing out of the asset.
        Assert.True(a.Contains(ce.SourcePoint.Position - ce.SourcePoint.Normal * 0.05f) && !a.Contains(ce.SourcePoint.Position + ce.SourcePoint.Normal * 0.05f), "source point " + ce.SourcePoint.Position + " " + ce.SourcePoint.Normal + " not on the surface");
        Assert.True(b.Contains(ce.DestinationPoint.Position), "destination point " + ce.DestinationPoint.Position);
        Assert.True(ce.SourcePoint.Radius > 0.1f, "connector not sized: " + ce.SourcePoint.Radius);
        Assert.True(router.activeSelf && pe.LEA.WorldPoints[0].transform.position == ce.SourcePoint.Position, "routing not started");
        // Camera.main is null while the path editor's views stand in for the main camera.
        Assert.Null(Camera.main);   // the path editor's views in place of the main camera
        InputHost.TapKey(KeyCode.Escape);   // cancelled: the main camera is back
        Frames(3);
        Assert.False(router.activeSelf);
        Assert.NotNull(Camera.main);

        // PathEditorTest's button routes between chosen points: along Tank A's +x, then turning into the pump's side
        PathEditorTest pt = new GameObject("Path Test").AddComponent<PathEditorTest>();
        pt.Editor = pe; pt.C = tankA; pt.D = pump;
        // The source point's up is +x, so the route leaves Tank A along +x. The destination
        // point's up is +z.
        pt.CPoint = new GameObject("C Point"); pt.CPoint.transform.position = new Vector3(5, 0, -4); pt.CPoint.transform.up = Vector3.right;
        pt.DPoint = new GameObject("D Point"); pt.DPoint.transform.position = new Vector3(10, 0, -3.3f); pt.DPoint.transform.up = Vector3.forward;
        pt.CDCon();
        // 45 frames is 1.5 s.
        Frames(45);   // the top view's camera move
        // This click adds the bend at (10, 0, -4), giving the second route point.
        MouseAt(pe.EditorCamera, new Vector3(10, 0, -4)); Click();
        Assert.Equal(2, pe.LEA.WorldPoints.Length);
        Assert.True(pe.LEA.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0, "route tube not rebuilt");   // LinkEditorAdjustable
        // Clicking on the destination point ends routing. The route is then (5,0,-4), (10,0,-4),
        // (10,0,-3.3).
        MouseAt(pe.EditorCamera, new Vector3(10, 0, -3.3f)); Click();   // snaps to the destination: the link is made
        Assert.False(router.activeSelf);
        CosmeticLinks link = Assert.Single(ce.Links).GetComponent<CosmeticLinks>();
        // The link is parented under the source asset.
        Assert.Same(tankA.transform, link.transform.parent);
        Vector3[] route = { new Vector3(5, 0, -4), new Vector3(10, 0, -4), new Vector3(10, 0, -3.3f) };
        Assert.True(link.Points.Count == 3 && link.Points.Zip(route, (p, q) => (p - q).magnitude).All(d => d < 0.01f), string.Join(" ", link.Points));
        Assert.True(link.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0);
        Assert.Contains("Connected Tank A to Pump P-1 (Pipe)", log);
    }
}
