// Display (vision) modes: DisplayModeBase on DataCore recolours the assets carrying a mode's property by
// their live values along the mode's scale (the startup scene's scale runs blue, low, to red, high), fades the rest,
// and fills the legends. The sample-site run is DisplayModeSiteTests; the rules are checked on small scenes here.
using System;
using System.Linq;
using System.Net.Http;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs against the sample site served by SiteTest.
/// </summary>
public class DisplayModeSiteTests : SiteTest
{
    /// <summary>
    /// sharedMaterial holds whatever colour the display mode applied.
    /// </summary>
    static Color Colour(string path) => GameObject.Find(path).GetComponent<Renderer>().sharedMaterial.color;

    [Fact]
    public void ServerModeRecoloursAssetsByLiveValueAndFollowsChanges()
    {
        StartClient("ardi-admin");
        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        // the builder makes a mode per MEASUREMENT and STATUS property of the configuration, and binds Tank A's temperature
        Assert.True(RunUntil(() => Array.Exists(DMB.DisplayModes, m => m.Name == "Speed")
            && InteractionSystem.GetProp("Tank A.Temperature")?.Value == "42.5", 20), "modes or values not loaded");
        // The configuration yields four modes.
        Assert.Equal(new[] { "Level", "Running", "Speed", "Temperature" }, Array.ConvertAll(DMB.DisplayModes, m => m.Name));

        // The short run of frames after a script lets its effect show before the checks.
        ScriptSystem2.Run(null, "<script><visionmode name=\"Temperature\"/></script>");
        RunUntil(() => false, 0.2);
        // fixed range 0..120 from the configuration: 42.5 and 55 sit on the scale, Tank B (no temperature) is faded
        Assert.Equal("0 - 120", DMB.Range);
        // A fixed range gives r = 2t − 0.5, where t is the value's place on the range. 42.5 of
        // 0–120 gives r ≈ 0.208, and 55 gives r ≈ 0.417.
        Assert.Equal(2 * 42.5f / 120 - 0.5f, Colour("Dynamic Object Base/Tank A").r, 3);
        Assert.Equal(2 * 55f / 120 - 0.5f, Colour("Dynamic Object Base/Pump P-1/Motor M-1").r, 3);
        // Faded assets get alpha 0.2.
        Assert.Equal(0.2f, Colour("Dynamic Object Base/Tank B").a, 3);
        Assert.Equal("Motor M-1", DMB.GetHighestValue().name);
        Assert.Equal("Tank A", DMB.GetLowestValue().name);

        // 110 is far enough up the 0–120 scale (t ≈ 0.92) that Tank A should turn pure red.
        using (HttpClient http = new HttpClient())
            Assert.Equal("OK", http.GetStringAsync("http://127.0.0.1:" + server.Port + "/test/set?code=2:1:measurement&value=110").Result);
        Assert.True(RunUntil(() => Colour("Dynamic Object Base/Tank A") == Color.red, 5),
            "not recoloured: " + Colour("Dynamic Object Base/Tank A"));
        Assert.Equal("Tank A", DMB.GetHighestValue().name);

        // the range steps: a locked range re-places the values, unlock goes back to the mode's own range
        ScriptSystem2.Run(null, "<script><lockrange minimum=\"0\" maximum=\"40\"/></script>");
        RunUntil(() => false, 0.2);
        Assert.Equal("0 - 40", DMB.Range);
        // 55 lies above the locked maximum of 40, so Motor M-1 is shown at full red.
        Assert.Equal(Color.red, Colour("Dynamic Object Base/Pump P-1/Motor M-1"));
        ScriptSystem2.Run(null, "<script><unlockrange/></script>");
        RunUntil(() => false, 0.2);
        Assert.Equal("0 - 120", DMB.Range);

        // back to normal: the assets get their own materials again
        DMB.ModeName = "None";
        // Turning the mode off restores the assets' own materials, so Tank B's alpha is 1 again.
        Assert.False(DMB.Active);
        Assert.Equal(1f, Colour("Dynamic Object Base/Tank B").a);
    }

    [Fact]
    public void ModeAppliesTheVisionEffectsOfItsAssetsAndUndoesThem()
    {
        Effects("3", "<Magnify amount='2' />");
        GameObject pump = Asset(Built(), "Pump P-1");
        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        Vector3 own = pump.transform.localScale;
        DMB.ModeName = "Speed";          // Pump P-1 carries Speed: magnified
        // amount='2' doubles the scale. Leaving the mode restores it exactly.
        Assert.Equal(2 * own, pump.transform.localScale);
        DMB.ModeName = "Temperature";    // it has none
        Assert.Equal(own, pump.transform.localScale);
    }

    [Fact]
    public void GradientFollowsLiveValuesInTheModesOfItsProperties()
    {
        Effects("2", "<Gradient properties='Temperature,Level' axis='0,1,0' />");
        Effects("5", "<Gradient properties='Level' axis='0,1,0' />");   // one property: no span
        GameObject Base = Built();
        Mesh mesh = Asset(Base, "Tank A").GetComponent<MeshFilter>().mesh;
        // A single property gives no span to divide by, yet its vertex colours must still be
        // numbers, not NaN.
        Assert.DoesNotContain(Asset(Base, "Tank B").GetComponent<MeshFilter>().mesh.colors, c => float.IsNaN(c.r));
        Vector3[] v = mesh.vertices;
        // These are the vertices with the lowest and highest y, matching the gradient axis 0,1,0.
        int bottom = Array.IndexOf(v, v.OrderBy(p => p.y).First()), top = Array.IndexOf(v, v.OrderBy(p => p.y).Last());
        DataCore.GetCore().GetComponent<DisplayModeBase>().ModeName = "Temperature";
        // the lower half shows Temperature, the upper Level, each on the span of the two: 42.5 lowest, 65 highest
        Assert.Equal(0f, mesh.colors[bottom].r);
        Assert.Equal(1f, mesh.colors[top].r);
        // At 90, Temperature overtakes Level's 65, so the two ends swap colours.
        Assert.True(server.Site.SetLive("2:1:measurement", "90"));
        Assert.True(RunUntil(() => mesh.colors[bottom].r == 1f && mesh.colors[top].r == 0f, 5), "gradient not following: " + mesh.colors[bottom]);
    }

    [Fact]
    public void DisplayModePanelListsTheSitesModesAndSwitchesToTheChosenOne()
    {
        StartClient("ardi-admin");
        // Building the site may take up to 30 s.
        Assert.True(RunUntil(StartScriptFramed, 30), "site not built");
        // VisionModeUI, "Display Mode" in the ToggleSet over "Feature Controls": its tree lists the modes the site's assets carry
        Program.Resolve("UI/Feature Controls").GetComponent<ToggleSet>().ToggleTo("Display Mode");
        VisionModeUI ui = Program.Resolve("UI/Feature Controls/Display Mode").GetComponent<VisionModeUI>();
        Assert.True(ui.IsOpen);
        // Only the Text objects named "Name" are taken. names[3], "Temperature", is clicked
        // through its parent button.
        UnityEngine.UI.Text[] names = ui.GetComponentsInChildren<UnityEngine.UI.Text>().Where(t => t.name == "Name").ToArray();
        Assert.Equal(new[] { "Level", "Running", "Speed", "Temperature" }, names.Select(t => t.text).ToArray());
        // a mode's button switches to it and closes the panel
        UnityEngine.EventSystems.ExecuteEvents.Execute(names[3].transform.parent.gameObject,
            new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
        Assert.Equal("Temperature", DataCore.GetCore().GetComponent<DisplayModeBase>().ModeName);
        Assert.False(ui.IsOpen);
    }
}

/// <summary>
/// xUnit makes a new instance per test, so each test gets a freshly built startup scene. The scene
/// is torn down in Dispose.
/// </summary>
public class DisplayModeTests : IDisposable
{
    readonly DisplayModeBase DMB;
    readonly GameObject Root;

    public DisplayModeTests()
    {
        // The static cores are cleared so GetCore finds the new scene's DataCore.
        EngineHost.Reset();
        DataCore.Core = null;
        InterScene.Core = null;
        StartScene.Build();
        // One step lets the new scene's components start.
        EngineHost.Step(1 / 30f);
        DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        Root = new GameObject("Dynamic Object Base");
    }

    public void Dispose()
    {
        EngineHost.Reset();
        DataCore.Core = null;
        InterScene.Core = null;
    }

    // an asset with a renderer and the given property values
    GameObject Asset(string name, params (string prop, string value)[] props)
    {
        // Each property becomes its own SharedVariable component on the asset.
        GameObject G = new GameObject(name);
        G.transform.SetParent(Root.transform);
        G.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
        foreach (var (prop, value) in props)
        {
            SharedVariable SV = G.AddComponent<SharedVariable>();
            SV.Name = prop;
            SV.Value = value;
        }
        return G;
    }

    /// <summary>
    /// Title is set equal to the name. With no bounds given, the default range is 0–100.
    /// </summary>
    static DisplayModeInfo Mode(string name, DisplayModeInfo.RangeType style, float min = 0, float max = 100)
    {
        DisplayModeInfo M = new DisplayModeInfo();
        M.Name = name;
        M.Title = name;
        M.RangeStyle = style;
        M.DefaultRange = new Vector2(min, max);
        return M;
    }

    static Color Colour(GameObject G) => G.GetComponent<Renderer>().sharedMaterial.color;

    [Fact]
    public void RangeStylesPlaceValuesOnTheScale()
    {
        GameObject Low = Asset("Low", ("Flow", "10")), High = Asset("High", ("Flow", "30"));
        DMB.DisplayModes = new[] { Mode("Flow", DisplayModeInfo.RangeType.floating), Mode("Delta", DisplayModeInfo.RangeType.zerocenter) };
        DMB.ReloadObjectList();
        DMB.ModeName = "Flow";
        // floating: the range is the values' own span, lowest blue and highest red
        Assert.Equal("10 - 30", DMB.Range);
        Assert.Equal(Color.blue, Colour(Low));
        Assert.Equal(Color.red, Colour(High));
        // 25 sits three quarters of the way from 10 to 30, so the first component is 0.75.
        Assert.Equal(new Vector3(0.75f, 0.5f, 0), DMB.CalcValue(25));

        // zero-centred: symmetric about zero from the largest magnitude
        Low.AddComponent<SharedVariable>().Name = "Delta";
        // Index 1 is the Delta variable just added; High has no Delta at all.
        Low.GetComponents<SharedVariable>()[1].Value = "-5";
        DMB.ReloadObjectList();
        DMB.ModeName = "Delta";
        // The largest magnitude is 5, giving a range of −5 to 5.
        Assert.Equal("-5 - 5", DMB.Range);
        Assert.Equal(Color.blue, Colour(Low));
        Assert.Equal(0.2f, Colour(High).a, 3);   // not in this mode: faded

        // a locked-range mode keeps its range; the current one can be locked and survives value changes
        DMB.ModeName = "Flow";
        // While the range is locked, the value changes leave it at 10–30. AutoRange recomputes it
        // from the values, so the new 90 widens it.
        DMB.LockCurrentRange();
        High.GetComponent<SharedVariable>().SetValue(90f);
        DMB.DataChanged();
        Assert.Equal("10 - 30", DMB.Range);
        DMB.AutoRange();
        Assert.Equal("10 - 90", DMB.Range);
    }

    [Fact]
    public void SubModesAreGroupedUnderTheirParentAndChosenAlone()
    {
        GameObject In = Asset("In", ("Flow - Inlet", "5")), Out = Asset("Out", ("Flow - Outlet", "8"));
        DMB.DisplayModes = new[] { Mode("Flow", DisplayModeInfo.RangeType.floating), Mode("Flow - Inlet", DisplayModeInfo.RangeType.floating),
            Mode("Flow - Outlet", DisplayModeInfo.RangeType.floating) };
        // Names of the form "Flow - Inlet" become sub-mode "Inlet" of the mode "Flow".
        DMB.ProcessSubModes();
        Assert.Equal(new[] { "Inlet", "Outlet" }, DMB.DisplayModes[0].SubModes);
        Assert.Equal("Flow", DMB.DisplayModes[2].SubModeOf);

        DMB.ReloadObjectList();
        DMB.ModeName = "Flow";          // the parent shows all of its sub-modes
        Assert.Equal("5 - 8", DMB.Range);
        Assert.Equal(Color.red, Colour(Out));
        DMB.SubModeName = "Inlet";      // one sub-mode alone
        // A single value gives a zero-width range, 5–5.
        Assert.Equal("5 - 5", DMB.Range);
        Assert.Equal(0.2f, Colour(Out).a, 3);
        Assert.Same(In, DMB.GetHighestValue());
        DMB.SubModeName = "All";
        Assert.Same(Out, DMB.GetHighestValue());
    }

    // the T key (DisplayModeSwitch) toggles the thermal mode on DataCore's DisplayModeBase
    [Fact]
    public void TKeyTogglesTheThermalMode()
    {
        // The switch works from any object and acts on DataCore's DisplayModeBase.
        new GameObject("Switch").AddComponent<DisplayModeSwitch>();
        InputHost.TapKey(KeyCode.T);
        EngineHost.Step(1 / 30f);
        Assert.Equal("Thermal", DMB.ModeName);
    }

    [Fact]
    public void RegionsAreListedAndToggled()
    {
        GameObject Region = new GameObject("North");
        Region.AddComponent<DisplayRegion>().Name = "North";
        GameObject Part = Asset("Tank", ("Level", "50"));
        Part.transform.SetParent(Region.transform);
        DMB.ReloadObjectList();
        // The tank is found under its DisplayRegion parent, so exactly one region is listed.
        Assert.Single(DMB.Regions);
        Assert.Equal("North", DMB.Regions[0].Region.Name);

        DMB.Activate(DMB.Regions[0].Region.gameObject, false);
        Assert.False(Part.GetComponent<Renderer>().enabled);
        DMB.Activate(DMB.Regions[0].Region.gameObject, true);
        Assert.True(Part.GetComponent<Renderer>().enabled);
    }

    [Fact]
    public void ModeWithNoAssetsShowsAnEmptyLegend()
    {
        GameObject Tank = Asset("Tank", ("Level", "50"));
        // the legend panel: a box holding the item template (swatch and its name)
        DisplayModeLegend Legend = new GameObject("Legend", typeof(RectTransform)).AddComponent<DisplayModeLegend>();
        // The legend adds one item per table entry to Box, next to the template.
        GameObject Box = new GameObject("Box", typeof(RectTransform));
        Box.transform.SetParent(Legend.transform);
        Legend.LegendBase = new GameObject("LegendBase", typeof(RectTransform), typeof(UnityEngine.UI.Image));
        Legend.LegendBase.transform.SetParent(Box.transform);
        new GameObject("Text", typeof(RectTransform), typeof(UnityEngine.UI.Text)).transform.SetParent(Legend.LegendBase.transform);
        DisplayModeInfo Discrete = Mode("State", DisplayModeInfo.RangeType.fixedrange, 0, 10);
        Discrete.ColourLookup = new ColourLookupTable();
        Discrete.ColourLookup.Set(1, "Open", Color.green);
        DMB.DisplayModes = new[] { Discrete, Mode("Pressure", DisplayModeInfo.RangeType.floating) };
        DMB.ReloadObjectList();

        DMB.ModeName = "Pressure";      // nothing carries it: everything fades, nothing highest, no table
        Assert.True(DMB.Active);
        // With no values, the mode keeps its default 0–100 range.
        Assert.Equal("0 - 100", DMB.Range);
        Assert.Null(DMB.GetHighestValue());
        Assert.Empty(Legend.Tables);
        Assert.Equal(0.2f, Colour(Tank).a, 3);

        DMB.ModeName = "State";         // a discrete mode puts its table in the legend
        Assert.Same(Discrete.ColourLookup, Assert.Single(Legend.Tables));
        Assert.Equal(2, Box.transform.childCount);   // the template and the item made for "Open"
        Assert.Equal("Open", Box.transform.GetChild(1).GetComponentInChildren<UnityEngine.UI.Text>().text);
        // QuickClose empties the legend and gives the assets back their own materials.
        DMB.QuickClose();
        Assert.Empty(Legend.Tables);
        Assert.Equal(1f, Colour(Tank).a);
    }
}
