// Dynamic behaviours: the builder turns each asset's <effects> into DynamicX behaviours (OptimisedEnvBuild
// ApplyBehaviours -> Apply()); their responses follow the live values the server pushes.
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Site edits are made before BuildSite so the build reads them, and live values are changed
/// afterwards through Set. Conditions are then polled with RunUntil under a time limit, and a
/// predicate that never holds serves as a plain wait for the whole limit.
/// </summary>
public class BehaviourTests : SiteTest
{
    /// <summary>
    /// Paths are relative to the Dynamic Object Base object, with nested assets written as
    /// "Parent/Child", such as "Pump P-1/Motor M-1"; a missing object gives null, which BuildSite's
    /// polling relies on.
    /// </summary>
    GameObject Asset(string path) { return GameObject.Find("Dynamic Object Base/" + path); }

    void BuildSite()
    {
        StartClient("ardi-admin");
        // The build counts as done when Tank B, its property text, the pump's spin and the motor's
        // pivot all exist; if they are not there within 25 seconds the test fails with the
        // message.
        Assert.True(RunUntil(() => Asset("Tank B") != null && GameObject.Find("Tank B Property Text") != null
            && Asset("Pump P-1").GetComponent<scriptedspin>() != null && Asset("Pump P-1/Motor M-1").GetComponent<PivotResponse>() != null, 25),
            "site not built with its behaviours");
        RunUntil(() => false, 1);   // bindings resolve and the first live values arrive
    }

    // adds a child asset to an asset of the site copy: a copy of Level Sensor LT-1 (model 1, scale 0.2) without its values
    void Child(string id, string name, string parent)
    {
        // CloneNode(false) copies the element and its attributes but no child nodes; the copy
        // keeps asset 6's other attributes and is appended next to it in the same list.
        XmlElement a = (XmlElement)server.Site.Asset("6").CloneNode(false);
        a.SetAttribute("id", id); a.SetAttribute("name", name); a.SetAttribute("parent", parent); a.SetAttribute("tag", name);
        server.Site.Asset("6").ParentNode.AppendChild(a);
    }

    void Set(string code, string value)
    {
        // A code pairs an asset id and a property id with the live element, as "5:4:measurement"
        // for Tank B's Level; SetLive returning false fails the test with the code as the message.
        Assert.True(server.Site.SetLive(code, value), code);
    }

    [Fact]
    public void EachFamilyFollowsItsLiveValue()
    {
        // Tank A is turned 90 degrees about z and saved before the build, so the shake check later
        // measures against a rotation that is not the identity.
        server.Site.Asset("2").SetAttribute("rotation", "0,0,90");
        server.Site.Save();
        BuildSite();
        GameObject tankA = Asset("Tank A"), pump = Asset("Pump P-1"), motor = Asset("Pump P-1/Motor M-1"), tankB = Asset("Tank B");
        Quaternion turned = tankA.transform.localRotation;
        // The sensor is a child of Tank A, so it is found through its Identity name rather than a
        // path.
        GameObject sensor = tankA.GetComponentsInChildren<Identity>().First(i => i.Name == "Level Sensor LT-1").gameObject;
        TextMesh text = GameObject.Find("Tank B Property Text").GetComponentInChildren<TextMesh>();

        // before: Tint, Vibrate, Visibility off (their enable conditions fail); Spin on (Running = 1); Pivot at Temperature 55; text "Auto"
        Assert.False(tankA.GetComponent<TintResponse>().enabled);
        Assert.False(tankA.GetComponent<VibrateResponse>().enabled);
        Assert.False(sensor.GetComponent<InvisibleResponse>().enabled);
        Assert.True(pump.GetComponent<scriptedspin>().enabled);
        Assert.Equal(55f, motor.GetComponent<PivotResponse>().amount);
        Assert.Equal(30f, tankB.GetComponent<AnalogueTintResponse>().Value);
        Assert.Equal("Auto", text.text);
        Quaternion pumpTurn = pump.transform.rotation;
        // After 0.3 seconds a running spin must have changed the pump's world rotation.
        RunUntil(() => false, 0.3);
        Assert.NotEqual(pumpTurn, pump.transform.rotation);   // spinning

        // Tint and Vibrate on Tank A: Level > 90
        Set("2:4:measurement", "95");
        Set("3:2:state", "0");          // Spin stops
        Set("4:1:measurement", "10");   // Pivot follows Temperature
        Set("5:4:measurement", "90");   // AnalogueTint follows Level
        Set("5:3:text", "Manual");      // Text
        Set("6:4:measurement", "95");   // Visibility: hidden while Level > 90
        // Four of the six new values are polled for; the further 0.5 seconds lets the rest, and
        // the vibration and tint, take effect before the checks.
        Assert.True(RunUntil(() => text.text == "Manual" && motor.GetComponent<PivotResponse>().amount == 10f
            && tankA.GetComponent<TintResponse>().enabled && sensor.GetComponent<InvisibleResponse>().enabled, 10), "values not applied");
        RunUntil(() => false, 0.5);

        Assert.Equal(Color.red, tankA.GetComponent<MeshRenderer>().sharedMaterial.color);                // Tint: colour A
        Assert.True(tankA.GetComponent<VibrateResponse>().enabled);
        Assert.NotEqual(0f, tankA.transform.localEulerAngles.z);                                          // shaken about z
        Assert.InRange(Quaternion.Angle(turned, tankA.transform.localRotation), 0.01f, 4.1f);             // about its own turn (amount 2: 4 degrees at most)
        Assert.False(pump.GetComponent<scriptedspin>().enabled);
        pumpTurn = pump.transform.rotation;
        RunUntil(() => false, 0.3);
        Assert.Equal(pumpTurn, pump.transform.rotation);                                                  // stopped
        // Multiplying Initial on the left applies the 10-degree turn about the parent's y axis, so
        // the motor must sit exactly that far from its recorded starting rotation.
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 10, 0) * motor.GetComponent<PivotResponse>().Initial,
            motor.transform.localRotation) < 0.01f);                                                      // pivoted by 10 about y
        Assert.Equal(90f, tankB.GetComponent<AnalogueTintResponse>().Value);
        Color tint = tankB.GetComponent<MeshRenderer>().sharedMaterial.color;                          // AnalogueTint: 4/5 from mid (white) to high (red)
        // Four fifths of the way from white (1,1,1) to red (1,0,0) leaves red at 1 and green and
        // blue at 1 - 0.8 = 0.2.
        Assert.True(Mathf.Abs(tint.g - 0.2f) < 0.01f && tint.r == 1f && tint.b == tint.g, "tint " + tint);
        Assert.False(sensor.GetComponent<MeshRenderer>().enabled);                                        // hidden
    }

    [Fact]
    public void MissingPropertyWaitsWithoutThrowing()
    {
        BuildSite();
        GameObject tankB = Asset("Tank B");
        Quaternion before = tankB.transform.localRotation;
        // the builder's own way: a DynamicX with the effect's attributes, then Apply()
        var pivot = new DynamicPivot { gameObject = tankB, amount = "[No Such Property]", axis = "0,0,1" };
        var vibrate = new DynamicVibrate { gameObject = tankB, EnabledValue = "[Also Missing>1]" };
        pivot.Apply();
        vibrate.Apply();
        // Exception lines are counted before the wait, so an equal count afterwards shows none
        // were logged while the behaviours waited.
        int errors = log.Count(l => l.Contains("Exception"));
        RunUntil(() => false, 1);

        Assert.False(tankB.GetComponent<VibrateResponse>().enabled);                 // enable condition unresolved: stays off
        Assert.Equal(0f, tankB.GetComponent<PivotResponse>().amount);                // amount waits for the property
        Assert.True(Quaternion.Angle(before, tankB.transform.localRotation) < 0.01f);
        Assert.Equal(errors, log.Count(l => l.Contains("Exception")));

        // the property appearing later binds it (DependLate)
        var sv = tankB.AddComponent<SharedVariable>();
        sv.Name = "No Such Property";
        // The value 30 is what the pivot amount must pick up once the late property is bound.
        sv.Value = "30";
        InteractionSystem.ISys.UpdateList();
        Assert.True(RunUntil(() => tankB.GetComponent<PivotResponse>().amount == 30f, 5), "late property not bound");
    }

    [Fact]
    public void MotionFamiliesFollowTheirValues()
    {
        // In XML text "&lt;" is '<', so the condition read is Level<50.
        Effects("2", "<VibratePos amount='1' speed='4' axis='0,1,0' enabled='[Level&lt;50]' />");
        Effects("5", "<HoverEffect Amount='[Level]' Axis='0,0,1' />");
        Effects("4", "<Bounce Amount='0.5' Speed='2' Axis='0,1,0' />");
        Effects("6", "<Parent asset='3' offset='0,0,3' />");
        BuildSite();
        GameObject tankA = Asset("Tank A"), pump = Asset("Pump P-1"), motor = Asset("Pump P-1/Motor M-1"), tankB = Asset("Tank B");
        GameObject sensor = tankA.GetComponentsInChildren<Identity>().First(i => i.Name == "Level Sensor LT-1").gameObject;

        // VibratePos: off while Level 65 is not below 50
        Assert.False(tankA.GetComponent<VibratePosResponse>().enabled);
        Vector3 a = tankA.transform.localPosition, b = tankB.transform.localPosition, m = motor.transform.localPosition;
        RunUntil(() => false, 0.3);
        // Still disabled, VibratePos must leave Tank A exactly where it was over 0.3 seconds,
        // while the always-on Bounce moves the motor.
        Assert.Equal(a, tankA.transform.localPosition);
        Assert.NotEqual(m, motor.transform.localPosition);                                              // Bounce
        // The Parent effect places the sensor at the point (0,0,3) in the pump's own space, which
        // localToWorldMatrix turns into world coordinates.
        Assert.True(Vector3.Distance(pump.transform.localToWorldMatrix.MultiplyPoint(new Vector3(0, 0, 3)), sensor.transform.position) < 0.01f);
        Vector3 s = sensor.transform.position;
        RunUntil(() => false, 0.3);
        Assert.NotEqual(s, sensor.transform.position);                                                  // carried round by the spinning pump

        Set("2:4:measurement", "40");
        Set("5:4:measurement", "80");
        Set("3:2:state", "0");
        // Level 40 enables VibratePos, Running 0 stops the spin and Level 80 on Tank B becomes the
        // hover amount.
        Assert.True(RunUntil(() => tankA.GetComponent<VibratePosResponse>().enabled && !pump.GetComponent<scriptedspin>().enabled
            && tankB.GetComponent<Hover>().Amount == 80f, 10), "values not applied");
        RunUntil(() => false, 0.3);
        Assert.NotEqual(a, tankA.transform.localPosition);                                              // shaking
        // Hover runs along axis 0,0,1, so raising Amount from 30 to 80 moves Tank B by 50 along
        // local z from where it stood at 30.
        Assert.True(Vector3.Distance(b + new Vector3(0, 0, 50), tankB.transform.localPosition) < 0.01f); // hover 30 -> 80
        s = sensor.transform.position;
        RunUntil(() => false, 0.3);
        Assert.Equal(s, sensor.transform.position);                                                     // pump stopped
    }

    [Fact]
    public void AppearanceFamiliesFollowTheirValues()
    {
        Effects("5", "<VisibleInRange Property='Level' />");
        Effects("3", "<Lightup colour='0,1,0,1' enabled='[Running]' />");
        Effects("2", "<TextureMove speed='[Temperature]' direction='1,0' />");
        BuildSite();
        GameObject tankA = Asset("Tank A"), pump = Asset("Pump P-1"), tankB = Asset("Tank B");
        Material tex = tankA.GetComponent<MeshRenderer>().material;

        Assert.True(tankB.GetComponent<MeshRenderer>().enabled);                                        // Level 30 in 0..100
        Assert.Equal(1f, pump.GetComponent<MeshRenderer>().material.GetColor("_Paint").a);              // lit while running
        Vector2 o = tex.GetTextureOffset("_MainTex");
        RunUntil(() => false, 0.3);
        // At 42.5 per second, 0.3 seconds scrolls about 12.75, so the lower bound of 5 leaves room
        // for a late first frame.
        Assert.True(tex.GetTextureOffset("_MainTex").x > o.x + 5);                                      // 42.5 per second

        // Level 150 falls outside 0..100, Running 0 switches Lightup off and Temperature 0 sets
        // the scroll speed to zero.
        Set("5:4:measurement", "150");
        Set("3:2:state", "0");
        Set("2:1:measurement", "0");
        Assert.True(RunUntil(() => !tankB.GetComponent<MeshRenderer>().enabled
            && pump.GetComponent<MeshRenderer>().material.GetColor("_Paint").a == 0f, 10), "values not applied");
        RunUntil(() => false, 0.3);
        // The first 0.3 seconds lets speed 0 take effect; the offset is then sampled and must not
        // move over the next 0.3.
        o = tex.GetTextureOffset("_MainTex");
        RunUntil(() => false, 0.3);
        Assert.Equal(o, tex.GetTextureOffset("_MainTex"));                                              // stopped at speed 0
    }

    [Fact]
    public void ShapeAndDerivedFamilies()
    {
        // Math with function "-" makes Margin = Level - Temperature on Tank A.
        Effects("2", "<Math name='Margin' pointa='[Level]' pointb='[Temperature]' function='-' />");
        Effects("5", "<HoverEffect Amount='[Level]' Axis='0,0,1' /><Trace updaterate='30' />");
        Effects("6", "<OffsetModel PositionOffset='0,0,1' />");
        Effects("3", "<Stretch axis='1,0,0' points='10,4,0|20,4,0' />");
        BuildSite();
        GameObject tankA = Asset("Tank A"), pump = Asset("Pump P-1"), tankB = Asset("Tank B");
        GameObject sensor = tankA.GetComponentsInChildren<Identity>().First(i => i.Name == "Level Sensor LT-1").gameObject;

        SharedVariable margin = tankA.GetComponents<SharedVariable>().First(v => v.Name == "Margin");
        Assert.Equal(22.5f, margin.AsFloat);                                                            // Level 65 - Temperature 42.5
        // InverseTransformVector removes the sensor's rotation and scale, so the world offset of 1
        // along z is compared with the mesh bounds in the mesh's own units.
        Assert.True(Vector3.Distance(sensor.transform.InverseTransformVector(new Vector3(0, 0, 1)),
            sensor.GetComponent<MeshFilter>().mesh.bounds.center) < 0.01f);                              // model offset 1 along z inside its asset
        // The points 10,4,0 and 20,4,0 lie 10 apart along x, the stretch axis; precision 1
        // compares to one decimal place.
        Assert.Equal(10, pump.GetComponent<MeshFilter>().mesh.bounds.size.x, 1);                        // stretched over the 10 between its points

        tankB.GetComponent<ToggleEffects>().Interact(null);                                             // "Show Trails"
        Mesh trail = GameObject.Find("Tank B Trail").GetComponent<MeshFilter>().mesh;
        int before = trail.vertexCount;
        Set("2:4:measurement", "80");
        Set("5:4:measurement", "80");
        // Level 80 minus Temperature 42.5 gives 37.5, and Tank B's Level 80 becomes the hover
        // amount.
        Assert.True(RunUntil(() => margin.AsFloat == 37.5f && tankB.GetComponent<Hover>().Amount == 80f, 10), "values not applied");
        RunUntil(() => false, 0.5);
        // With trails shown, the hover movement must add vertices to the trail mesh.
        Assert.True(trail.vertexCount > before, "trail " + before + " -> " + trail.vertexCount);
    }

    [Fact]
    public void AnimateScrubsTheModelAnimationByValue()
    {
        BuildSite();
        GameObject tankB = Asset("Tank B");
        float z = tankB.transform.localPosition.z;
        // a model animation as the FBX creator leaves it: a Laminator with a translation over z by 10
        var anim = new Lamination.LanimBuilder();
        Lamination.ChannelBuilder ch = anim.AddChannel("Translate:Z");
        // Keyframes at times 0 and 1 move z linearly by 10, so a time t puts the asset at z + 10t.
        ch.Keyframes.Add(0, z);
        ch.Keyframes.Add(1, z + 10);
        tankB.AddComponent<Laminator>().anim = anim.Create();
        new DynamicAnimate { gameObject = tankB, amount = "[Level]" }.Apply();

        // Level 30 must land at z + 3 and Level 80 at z + 8, so the clip time follows Level / 100.
        Assert.True(RunUntil(() => Mathf.Abs(tankB.transform.localPosition.z - (z + 3)) < 0.01f, 5), "Level 30: " + tankB.transform.localPosition);
        Set("5:4:measurement", "80");
        Assert.True(RunUntil(() => Mathf.Abs(tankB.transform.localPosition.z - (z + 8)) < 0.01f, 5), "Level 80: " + tankB.transform.localPosition);
    }

    /// <summary>
    /// Reads the alarm list currently held by the AlarmManager on the data core.
    /// </summary>
    static System.Collections.Generic.List<AlarmDetail> Alarms() { return DataCore.GetCore().GetComponent<AlarmManager>().CurrentAlarms; }

    [Fact]
    public void VisibilityAlertAndAnimationFollowTheirValues()
    {
        // "&gt;" becomes '>', so the condition is Level>50; the asserts expect Tank B hidden at
        // Level 30 and shown once Level is 80.
        Effects("5", "<Visibility Invert='true' enabled='[Level&gt;50]' />");
        Effects("3", "<PropertyAlert property='Speed' comparison='more' value='1500' />");
        BuildSite();
        GameObject tankA = Asset("Tank A"), tankB = Asset("Tank B");
        float z = tankA.transform.localPosition.z;
        var anim = new Lamination.LanimBuilder();   // a model animation: translation over z by 10
        Lamination.ChannelBuilder ch = anim.AddChannel("Translate:Z");
        ch.Keyframes.Add(0, z);
        ch.Keyframes.Add(1, z + 10);
        tankA.AddComponent<Laminator>().anim = anim.Create();
        // The one-shot must play forward while Level>90 holds and back to the start when it does
        // not.
        new DynamicAnimateOneShot { gameObject = tankA, speed = "100", EnabledValue = "[Level>90]" }.Apply();

        Assert.False(tankB.GetComponent<MeshRenderer>().enabled);                 // inverted: hidden while Level 30 is not above 50
        Assert.DoesNotContain(Alarms(), a => a.Name == "Alarm on Pump P-1");     // Speed 1450
        Assert.True(RunUntil(() => Mathf.Abs(tankA.transform.localPosition.z - z) < 0.01f, 5), "not at rest");   // one-shot off: runs back to the start

        Set("5:4:measurement", "80");
        // Speed 1600 passes the alert's 1500 threshold and Level 95 enables the one-shot, which
        // must reach the end of its clip at z + 10.
        Set("3:5:measurement", "1600");
        Set("2:4:measurement", "95");
        Assert.True(RunUntil(() => tankB.GetComponent<MeshRenderer>().enabled && Alarms().Any(a => a.Name == "Alarm on Pump P-1")
            && Mathf.Abs(tankA.transform.localPosition.z - (z + 10)) < 0.01f, 10), "values not applied: " + tankA.transform.localPosition);
        // Level 50 no longer passes >90, so the clip must play back to z.
        Set("2:4:measurement", "50");
        Assert.True(RunUntil(() => Mathf.Abs(tankA.transform.localPosition.z - z) < 0.01f, 10), "not played back: " + tankA.transform.localPosition);
    }

    [Fact]
    public void PropertyAlertWindowTakesANegativeLowerBound()
    {
        // The window "-10-50" begins with a minus, so its parsing has to take it as the sign of
        // -10 rather than as the separator before 50; Level 40 then lies inside and must raise the
        // alarm.
        Effects("5", "<PropertyAlert property='Level' comparison='in' value='-10-50' />");
        BuildSite();
        Set("5:4:measurement", "40");
        Assert.True(RunUntil(() => Alarms().Any(a => a.Name == "Alarm on Tank B"), 5), "no alarm");   // Level 40 within -10..50
    }

    [Fact]
    public void ActionFamiliesAddWhatTheyAct()
    {
        Effects("2", "<LockLayer layername='Dynamic Object Base/Tank B' /><Canopen OpenText='Open lid' CloseText='Close lid' /><AutoFocus />");
        BuildSite();
        GameObject tankA = Asset("Tank A"), tankB = Asset("Tank B");
        OpenClose oc = tankA.GetComponent<OpenClose>();

        Assert.Contains(tankA, DataCore.GetCore().GetComponent<AutoFocusRegister>().Objects);
        // Tank A is lifted by 3; LockLayer must carry Tank B to the same height, compared to three
        // decimal places.
        tankA.transform.position += new Vector3(0, 3, 0);
        RunUntil(() => false, 0.2);
        Assert.Equal(tankA.transform.position.y, tankB.transform.position.y, 3);      // layer locked to the asset's height

        Assert.Equal("Open lid", oc.Name);                                             // no model animation: opens by fading
        oc.Interact(null);
        // Opening fades Tank A's material below alpha 0.25 and renames the action to its close
        // text; closing restores the alpha and the open text.
        Assert.True(RunUntil(() => tankA.GetComponent<MeshRenderer>().material.color.a < 0.25f, 5), "not faded");
        Assert.Equal("Close lid", oc.Name);
        oc.Interact(null);
        Assert.True(RunUntil(() => tankA.GetComponent<MeshRenderer>().material.color.a > 0.99f, 5), "not restored");
        Assert.Equal("Open lid", oc.Name);
    }

    [Fact]
    public void MarkerAndPipeFamiliesBuildTheirObjects()
    {
        Effects("2", "<ShowSequenceMarkers Relationship='Pipe' Frequency='1' />");
        Effects("5", "<Pipework rel='Pipe' point1='16,4,0' point2='16,10,0' point3='4,10,0' />");
        BuildSite();

        // numbered markers over the pipe chain Tank A -> Pump P-1 -> Tank B, the first then every other one
        TextMesh[] numbers = Object.FindObjectsOfType<TextMesh>().Where(t => t.transform.parent.name == "AssetPointer(Clone)").ToArray();
        // Ordering by the last character sorts the "1" marker before the "2", so the check does
        // not depend on the order FindObjectsOfType returns.
        Assert.Equal(new[] { "Tank A:1", "Pump P-1:2" }, numbers.Select(t => t.transform.parent.parent.name + ":" + t.text).OrderBy(n => n.Substring(n.Length - 1)));
        // a pipe through the three site points, placed as the builder places assets
        Assert.Equal(new[] { new Vector3(16, 0, -4), new Vector3(16, 0, -10), new Vector3(4, 0, -10) },
            Object.FindObjectsOfType<PipeSystem.PipeSystem_SuperpipeElement>().Select(p => p.transform.position).OrderByDescending(p => p.x).ThenByDescending(p => p.z));
    }

    [Fact]
    public void ModeFamiliesDrawInTheirModes()
    {
        Effects("2", "<Gradient Axis='0,1,0' Properties='Temperature,Level' /><ShowProperty asset='5' property='4' />");
        Effects("5", "<TranslucentInVisionMode mode='Temperature' colour='0,1,0,0.5' />");
        BuildSite();
        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        GameObject tankA = Asset("Tank A"), tankB = Asset("Tank B");

        // Gradient: vertex colours along y, the lower half by Temperature 42.5 (the lowest: black), the upper by Level 65 (white)
        Mesh mesh = tankA.GetComponent<MeshFilter>().mesh;
        // Every vertex below the mesh origin must have red 0 and every one at or above it red 1.
        for (int v = 0; v < mesh.vertexCount; v++)
            Assert.Equal(mesh.vertices[v].y < 0 ? 0f : 1f, mesh.colors[v].r);
        ShowPropertyInMode sp = tankA.GetComponent<ShowPropertyInMode>();
        // ShowProperty asset='5' property='4' must resolve to Tank B's object and its Level
        // property.
        Assert.Equal(tankB, sp.Obj);
        Assert.Equal("Level", sp.Property.Name);

        // TranslucentInVisionMode: Tank B (no temperature) is drawn in its own translucent colour in the Temperature mode
        DisplayMode dm = tankB.GetComponent<DisplayMode>();
        Renderer r = tankB.GetComponent<Renderer>();
        // Running a vision-mode script switches to the Temperature mode, in which Tank B takes its
        // DisplayMode material with the green, half-transparent paint.
        ScriptSystem2.Run(null, "<script><visionmode name=\"Temperature\"/></script>");
        RunUntil(() => false, 0.2);
        Assert.Same(dm.Mat, r.sharedMaterial);
        Assert.Equal(new Color(0, 1, 0, 0.5f), r.sharedMaterial.GetColor("_Paint"));
        DMB.ModeName = "None";
        // No wait follows setting ModeName, so the material must be swapped back during the
        // assignment itself.
        Assert.NotSame(dm.Mat, r.sharedMaterial);
    }

    [Fact]
    public void IndicatorFamiliesShowTheirValues()
    {
        XmlElement running = server.Site.PropType("2");
        // Icon addresses for both states of property type 2 are set before the build, so the icon
        // table can hold an entry for 0 and one for 1.
        running.SetAttribute("iconzero", "/tools/digitaltexture/gettexture?property=2&value=0");
        running.SetAttribute("iconone", "/tools/digitaltexture/gettexture?property=2&value=1");
        Effects("3", "<Icon property='[Running]' offset='0,2,0' />");
        Effects("5", "<FlatIndicator Text='[Mode]' Colour='1,0,0' /><IconTexture property='[Mode]' />");
        // the other styles' prefabs
        Effects("2", "<FlatIndicator Text='HERE' Style='smalltop' />");   // a plain text, shown as it is
        Effects("3", "<FlatIndicator Text='[Speed]' Style='Small Mid 2D' />");
        Effects("4", "<FlatIndicator Text='[Temperature]' Style='speechmid' />");
        BuildSite();
        // Each style name must produce its own prefab: smalltop the SmallIndicatorTop, "Small Mid
        // 2D" the SmallIndicatorMid and speechmid the BubbleIndicatorBottom, each with a non-empty
        // Label.
        foreach (var (asset, prefab) in new[] { ("Tank A", "SmallIndicatorTop"), ("Pump P-1", "SmallIndicatorMid"), ("Pump P-1/Motor M-1", "BubbleIndicatorBottom") })
            Assert.NotEmpty(Asset(asset).transform.Find(prefab + "(Clone)/Label").GetComponent<Text>().text);
        GameObject tankB = Asset("Tank B");
        var icon = GameObject.Find("Pump P-1 Property Icon").GetComponent<FaderBillboardImage>();
        Text text = tankB.GetComponentInChildren<Text>();
        Material tex = tankB.GetComponent<MeshRenderer>().material;
        // The icon offset 0,2,0 puts the billboard 2 above the pump's position.
        Assert.Equal(Asset("Pump P-1").transform.position + new Vector3(0, 2, 0), icon.transform.position);   // billboard over the pump
        Assert.Equal("Auto", text.text);                                                                     // 2D indicator: the text of Mode
        // Colour '1,0,0' on the flat indicator paints its Foreground image pure red.
        Assert.Equal(Color.red, tankB.GetComponentsInChildren<Image>().First(i => i.name == "Foreground").color);

        Set("3:2:state", "0");
        Set("5:3:text", "/tools/digitaltexture/gettexture?property=2&value=1");   // IconTexture: Mode names a texture
        // Waits until the icon shows a texture and Tank B's texture has loaded at width 16 from
        // the address now held in Mode.
        Assert.True(RunUntil(() => icon.Img.material.GetTexture("_MainTex") != null && tex.GetTexture("_MainTex").width == 16, 10), "values not applied");
        Assert.Same(icon.Tbl.GetTexture(0), icon.Img.material.GetTexture("_MainTex"));                     // the Running mode's icon for 0
        Assert.Equal("/tools/digitaltexture/gettexture?property=2&value=1", text.text);
    }

    [Fact]
    public void PlacementFamiliesMoveAndGroupAssets()
    {
        Effects("3", "<Measure name='Gap' pointb='Tank B' units='m' /><FollowARelationship StartingAsset='2' Relationship='Pipe' BasedOnProperty='[Speed]' />");
        // A link from asset 5 to asset 2 with rel 1 is added, so Tank B feeds Tank A and the Pipe
        // chain loops back to its start.
        XmlElement loop = (XmlElement)server.Site.One("relationships").AppendChild(server.Site.Doc.CreateElement("link"));
        loop.SetAttribute("from", "5"); loop.SetAttribute("to", "2"); loop.SetAttribute("rel", "1");   // Tank B feeds Tank A: the chain loops back
        Effects("5", "<CrawlWithProperty PropertyName='Level' Multiplier='1' Inverted='0' /><AddToLevel LevelName='Upper' />");
        Effects("2", "<LightingFollow Offset='0,0,5' Colour='1,0,0,1' Range='7' /><Level LevelName='Upper' />");
        BuildSite();
        GameObject tankA = Asset("Tank A"), pump = Asset("Pump P-1"), tankB = Asset("Tank B");
        SharedVariable gap = pump.GetComponents<SharedVariable>().First(v => v.Name == "Gap");
        Light light = GameObject.Find("Point light").GetComponent<Light>();
        LevelUI levels = Object.FindObjectOfType<LevelUI>();

        Assert.Equal(Vector3.Distance(pump.transform.position, tankB.transform.position), gap.AsFloat, 3); // Measure: pump to Tank B
        // The followed path must list the chain once, from the starting Tank A through the pump to
        // Tank B, even with the added link looping back.
        Assert.Equal(new[] { "Tank A", "Pump P-1", "Tank B" }, pump.GetComponent<DynamicPath>().Points.Select(p => p.RelativeTo.name));
        Assert.Equal(tankA.transform, light.transform.parent);                                           // LightingFollow
        // Offset '0,0,5' is expected at local (0,5,0), so the offset's third component becomes the
        // light's height above Tank A.
        Assert.Equal(new Vector3(0, 5, 0), light.transform.localPosition);
        Assert.Equal(7f, light.range);
        // Tank A (Level) and Tank B (AddToLevel) must both be listed in the Upper level, in that
        // order.
        Assert.Equal(new[] { tankA, tankB }, levels.LevelDict.First(l => l.Name == "Upper").Objects.Select(o => o.Obj));
        Vector3 b = tankB.transform.position;

        Set("5:4:measurement", "10");      // crawls forward by the fall of 20 in Level
        Set("3:5:measurement", "3000");    // at full Speed the pump reaches the end of the pipe chain
        // Level going from 30 to 10 is a fall of 20, times Multiplier 1, so Tank B moves 20 along
        // z; the pump at the chain's end sits on Tank B, so the measured Gap drops to about 0.
        Assert.True(RunUntil(() => Vector3.Distance(tankB.transform.position, b + new Vector3(0, 0, 20)) < 0.01f
            && Vector3.Distance(pump.transform.position, tankB.transform.position) < 0.01f && gap.AsFloat < 0.01f, 10),
            "values not applied: " + tankB.transform.position + " " + pump.transform.position + " " + gap.Value);

        levels.RefreshList();   // the level panel opens: a solo and a mute button per level
        LevelUIButton mute = levels.LevelDict.First(l => l.Name == "Upper").MuteButton.GetComponent<LevelUIButton>();
        // MuteLevel toggles: the first call fades the level's assets out, the second brings them
        // back.
        mute.MuteLevel();
        Assert.True(RunUntil(() => tankB.GetComponent<MeshRenderer>().material.color.a < 0.01f, 5), "level not faded");
        mute.MuteLevel();
        Assert.True(RunUntil(() => tankB.GetComponent<MeshRenderer>().material.color.a > 0.99f, 5), "level not restored");
    }

    /// <summary>
    /// The mesh's z extent times the world z scale: the asset's length along its own z axis.
    /// </summary>
    static float Length(GameObject g) { return g.GetComponent<MeshFilter>().sharedMesh.bounds.size.z * g.transform.lossyScale.z; }

    [Fact]
    public void LoopFollowStretchAndFitFamilies()
    {
        Effects("6", "<FollowAsset Asset='5' Offset='0,2,0' />");
        Effects("2", "<StretchBetween target='Pump P-1' />");
        Effects("3", "<FitAsset OriginOffset='4,4,0' BackOffset='4,6,0' RightAsset='Tank B' Height='3' />");
        BuildSite();
        GameObject tankA = Asset("Tank A"), pump = Asset("Pump P-1"), motor = Asset("Pump P-1/Motor M-1"), tankB = Asset("Tank B");
        GameObject sensor = Object.FindObjectOfType<FollowPosition>().gameObject;
        float z = motor.transform.localPosition.z;
        var anim = new Lamination.LanimBuilder();   // a model animation: translation over z by 10
        Lamination.ChannelBuilder ch = anim.AddChannel("Translate:Z");
        ch.Keyframes.Add(0, z);
        ch.Keyframes.Add(1, z + 10);
        motor.AddComponent<Laminator>().anim = anim.Create();
        new DynamicAnimateLoop { gameObject = motor, speed = "[Temperature]", maxspeed = "1" }.Apply();

        // AnimateLoop: Temperature 55 runs the model animation at 55% of maxspeed, round and round
        Assert.True(RunUntil(() => motor.GetComponent<Laminator>().Speed == 0.55f, 5), "speed " + motor.GetComponent<Laminator>().Speed);
        // Steps 90 frames of 1/30 second, 3 seconds in all, reading z after each; at 0.55 that
        // covers 1.65 passes of the one-second clip, so at least one wrap must appear.
        float[] zs = Enumerable.Range(0, 90).Select(f => { EngineHost.Step(1f / 30f); return motor.transform.localPosition.z; }).ToArray();
        // A drop of more than 5 between consecutive samples can only be a jump from near the end
        // of the 10-unit travel back to its start.
        Assert.True(zs.Zip(zs.Skip(1), (p, q) => q < p - 5).Any(), "never wrapped round");
        Assert.All(zs, v => Assert.InRange(v, z - 0.01f, z + 10.01f));
        // FollowAsset: the sensor sits 2 over Tank B
        Assert.True(Vector3.Distance(tankB.transform.position + new Vector3(0, 2, 0), sensor.transform.position) < 0.01f);
        // StretchBetween: Tank A points at the pump, its length the distance there
        Assert.True(Vector3.Angle(tankA.transform.forward, pump.transform.position - tankA.transform.position) < 0.1f);
        Assert.Equal(Vector3.Distance(tankA.transform.position, pump.transform.position), Length(tankA), 1);
        // FitAsset: the pump fills the plane from (4,4) right to Tank B (12 away) and back to (4,6), 3 high
        Bounds fit = pump.GetComponent<MeshRenderer>().bounds;
        // Width 12 runs from the origin at x 4 to Tank B, height 3 comes from Height, and depth 2
        // is the gap between the origin offset's 4 and the back offset's 6.
        Assert.True(Vector3.Distance(new Vector3(12, 3, 2), fit.size) < 0.01f, "fitted " + fit.size);

        // Moving Tank B 6 along x widens the fit to 12 + 6 = 18, and Temperature 20 sets the loop
        // speed to 0.2.
        tankB.transform.position += new Vector3(6, 0, 0);
        Set("4:1:measurement", "20");
        Assert.True(RunUntil(() => motor.GetComponent<Laminator>().Speed == 0.2f, 10), "loop speed not following");
        RunUntil(() => false, 0.2);
        Assert.True(Vector3.Distance(tankB.transform.position + new Vector3(0, 2, 0), sensor.transform.position) < 0.01f);  // followed
        Assert.Equal(18f, pump.GetComponent<MeshRenderer>().bounds.size.x, 2);                            // refitted to Tank B
    }

    [Fact]
    public void SelectionAndDefaultFamilies()
    {
        Effects("2", "<PreventAnimation property='Level' /><Highlight relationship='Pipe' amount='1' />");
        Effects("5", "<Occluded relationships='Pipe' /><OnlyInVisionModes />");
        // Two defaults, ambient light and the fade alpha, plus a Measurement named Depth from the
        // motor to Tank B.
        Effects("4", "<SetDefault name='ambient' value='1,0,0,1' /><SetDefault name='fade' value='0.5' /><Measurement name='Depth' pointb='Tank B' />");
        BuildSite();
        GameObject tankA = Asset("Tank A"), pump = Asset("Pump P-1"), motor = Asset("Pump P-1/Motor M-1"), tankB = Asset("Tank B");
        RunUntil(StartScriptFramed, 10);
        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

        // '1,0,0,1' is opaque red.
        Assert.Equal(Color.red, RenderSettings.ambientLight);                                             // SetDefault
        Assert.Equal(0.5f, DMB.DefaultOtherAlpha);
        Assert.Contains(DMB.DisplayModes, m => m.Name == "Depth");                                        // Measurement: a mode and its property
        Assert.Contains(motor.GetComponents<SharedVariable>(), v => v.Name == "Depth");
        Assert.False(tankA.GetComponents<SharedProperty>().First(p => p.Name == "Level").Animatable);     // PreventAnimation
        Assert.False(tankB.GetComponent<Renderer>().enabled);                                             // OnlyInVisionModes: hidden normally
        DMB.ModeName = "Thermal";                                                                         // its DisplayMode's own (default) mode
        Assert.True(RunUntil(() => tankB.GetComponent<Renderer>().enabled, 5), "not shown in the vision mode");
        DMB.ModeName = "None";
        Assert.True(RunUntil(() => !tankB.GetComponent<Renderer>().enabled, 5), "not hidden again");

        // Occluded: selecting Tank B fades what feeds it
        foreach (SelectedBehaviour s in tankB.GetComponents<SelectedBehaviour>()) s.AssetSelected();
        // Selection is driven by calling AssetSelected on each SelectedBehaviour of Tank B; the
        // pump, which feeds it, must fade below alpha 0.3 and come back after AssetUnselected.
        Assert.True(RunUntil(() => pump.GetComponent<Renderer>().material.color.a < 0.3f, 5), "feeder not faded");
        foreach (SelectedBehaviour s in tankB.GetComponents<SelectedBehaviour>()) s.AssetUnselected();
        Assert.True(RunUntil(() => pump.GetComponent<Renderer>().material.color.a > 0.99f, 5), "feeder not restored");

        // Highlight: "Show Nearby" keeps Tank A and its pipe neighbour, the rest fade out
        HighlightNeighbours hn = tankA.GetComponent<HighlightNeighbours>();
        Assert.Equal("Show Nearby", hn.Name);
        hn.Interact(null);
        Renderer floor = GameObject.Find("Ground Floor").GetComponent<Renderer>();
        Assert.True(RunUntil(() => !floor.enabled, 5), "others not faded out");
        Assert.True(tankA.GetComponent<Renderer>().enabled && pump.GetComponent<Renderer>().enabled);
    }

    [Theory]
    [InlineData("OptimisedEnvBuild")]
    [InlineData("TrainingEnvBuild")]
    public void UnselectableStaysUnselectableOnceLoaded(string builder)
    {
        Effects("4", "<Unselectable />");
        // The builder is switched for this case and set back to OptimisedEnvBuild in finally, so
        // later tests build with the default even when an assert fails.
        StartScene.Builder = builder;
        try
        {
            GameObject motor = Asset(Built(), "Motor M-1");
            // after the builder's last step (StartFade's base colliders) a click on it still passes it by
            Ray click = Camera.main.ScreenPointToRay(Camera.main.WorldToScreenPoint(motor.transform.position));
            // Fails only when the ray's first hit is the motor's own collider; a miss or a hit on
            // something else passes.
            Assert.False(Physics.Raycast(click, out RaycastHit hit) && hit.collider.gameObject == motor, "a click on it hits it");
        }
        finally { StartScene.Builder = "OptimisedEnvBuild"; }
    }

    [Fact]
    public void GridAndImobileFamilies()
    {
        // The grid axes run from (4,4) to (16,4), 12 long, and from (4,4) to (4,10), 6 long.
        Effects("2", "<ShowGrid cx='4' cy='4' xax='16' xay='4' yax='4' yay='10' lineevery='2' units='m' />");
        Effects("5", "<Imobile />");
        BuildSite();
        GameObject tankB = Asset("Tank B");

        // ShowGrid: the camera rig's grid over the site, a line every 2 across the 12 by 6 of its axes
        GridCreator grid = Camera.main.transform.parent.parent.Find("Grid").GetComponent<GridCreator>();
        Assert.True(grid.gameObject.activeSelf);
        RunUntil(() => false, 0.2);
        Mesh lines = grid.transform.Find("Grid Lines").GetComponent<MeshFilter>().mesh;
        // A line every 2 over 12 gives 7 lines (0, 2, ..., 12) and over 6 gives 4, two vertices
        // each: 2 * (4 + 7) = 22.
        Assert.Equal(2 * (4 + 7), lines.vertexCount);
        VProp[] at = DataCore.GetCore().GetComponent<GridLocation>().GetVProperty(tankB, 5);
        // The first property gives x measured from the y axis at x 4, to one decimal with the
        // units "m".
        Assert.Equal("Grid X = 12.0m", at[0].Name + " = " + at[0].Value);   // Tank B 12 from the y axis (x = 4)
        // Imobile: no rigid bodies left on the asset
        Assert.NotNull(tankB.GetComponent<Imobile>());
        Assert.Empty(tankB.GetComponentsInChildren<Rigidbody>());
    }

    [Fact]
    public void VideoPanelShowsTheCameraFeed()
    {
        Effects("5", "<VideoPanel feedname='Gate' offset='0,3,0' size='2,1' />");
        BuildSite();
        Transform panel = Asset("Tank B").transform.Find("Tank B Video Panel");
        Assert.Equal(new Vector3(0, 3, 0), panel.localPosition);
        // Size '2,1' scales x and y; z keeps 1.
        Assert.Equal(new Vector3(2, 1, 1), panel.localScale);
        // the local feed (site folder "feed", 2 frames a second) plays its frames into the panel's texture: 2x2, then 16x16
        MeshRenderer value = panel.Find("Value").GetComponent<MeshRenderer>();
        RunUntil(StartScriptFramed, 10);
        Transform cam = Camera.main.transform;
        Vector3 sweet = panel.TransformPoint(panel.forward * 2);
        // The lambda re-aims the camera at every poll and returns false, so the || always goes on
        // to the real condition.
        System.Func<bool> view = () => { cam.position = sweet - panel.forward * 3; cam.rotation = panel.rotation; return false; };   // 3 before it, facing it
        Assert.True(RunUntil(() => view() || value.GetComponent<CameraSystemTexture>() != null && value.GetComponent<CameraSystemTexture>().Playing, 10), "no feed");
        Assert.True(value.enabled);
        System.Collections.Generic.HashSet<int> widths = new System.Collections.Generic.HashSet<int>();
        // HashSet.Add is true only for a width not seen before, so the wait ends once a second
        // distinct width has appeared.
        RunUntil(() => view() || widths.Add(value.material.GetTexture("_MainTex").width) && widths.Count == 2, 5);
        Assert.Equal(new[] { 2, 16 }, widths.OrderBy(w => w));
    }

    [Fact]
    public void LongwallPushAdvancesTheSupportChain()
    {
        // A Level value (property 4, value 0) is appended to the pump so it too has an extension
        // the chain can read.
        XmlElement level = server.Site.Asset("3").OwnerDocument.CreateElement("value");   // the pump too has an extension
        level.SetAttribute("property", "4"); level.SetAttribute("live", "measurement"); level.SetAttribute("value", "0");
        server.Site.Asset("3").AppendChild(level);
        Child("7", "Relay Bar", "6"); Child("8", "Support", "5");   // the relay bar under Tank A's sensor; Tank B's first child
        Effects("2", "<LongwallPush Relationship='Pipe' ExtensionPath='Level' Multiplier='0.1' Inverted='0' BasePath='Level Sensor LT-1/Relay Bar' />");
        BuildSite();
        GameObject tankA = Asset("Tank A");
        LongWallBehaviour3 lw = tankA.GetComponent<LongWallBehaviour3>();
        Assert.Equal(new[] { "Tank A", "Pump P-1", "Tank B" }, lw.Components.Select(c => c.T.name));   // the chain along the relationship
        Transform bar = lw.Components[0].Body.transform;
        Vector3 a = tankA.transform.position, fwd = tankA.transform.forward;

        Set("2:4:measurement", "85");   // extension 65 -> 85: the support steps forward by 20 x 0.1, its relay bar out by 8.5
        Assert.True(RunUntil(() => Vector3.Distance(a + fwd * 2, tankA.transform.position) < 0.01f, 10), "not advanced: " + tankA.transform.position);
        // BasePosition is in the bar's parent space; TransformPoint puts it in world space, and
        // the bar must sit 8.5 = 85 x 0.1 from it against Tank A's forward.
        Assert.True(Vector3.Distance(bar.parent.TransformPoint(lw.Components[0].BasePosition) - fwd * 8.5f, bar.position) < 0.01f);
        Set("2:4:measurement", "40");   // retracting pulls the bar back in; the support stays where it is
        // Level 40 gives 40 x 0.1 = 4 for the bar, while Tank A keeps the 2 it advanced.
        Assert.True(RunUntil(() => Vector3.Distance(bar.parent.TransformPoint(lw.Components[0].BasePosition) - fwd * 4f, bar.position) < 0.01f, 10), "bar not pulled");
        Assert.True(Vector3.Distance(a + fwd * 2, tankA.transform.position) < 0.01f);
    }

    [Fact]
    public void RepeatChildrenFillsTheAssetWithItsChild()
    {
        Child("7", "Rung", "5");
        Effects("5", "<RepeatChildren />");
        BuildSite();
        Transform tankB = Asset("Tank B").transform;
        Transform[] copies = tankB.Cast<Transform>().Where(t => t.name.EndsWith("(Clone)")).ToArray();
        // its first child (0.4 long) repeated along its longest side (z) from its begin to its end marker (the asset's
        // extent, re-laid as the builder sizes it): as many copies side by side as fit, the child itself taken out
        float span = Vector3.Distance(tankB.Find("Begin Marker").position, tankB.Find("End Marker").position);
        // Copies are 0.4 apart starting at the begin marker; a span of 2.1 gives ceil(5.25 - 1) =
        // 5 copies, a span of 2.0 gives 4.
        Assert.Equal((int)Mathf.Ceil(span / 0.4f - 1), copies.Length);
        Assert.Equal(tankB.Find("Begin Marker").position, copies[0].position);
        Assert.All(copies, c => Assert.True(c.gameObject.activeSelf));
        // Zipping the list with itself shifted by one gives each step between neighbouring copies,
        // and every step must be 0.4 along z.
        Assert.All(copies.Skip(1).Zip(copies, (c, p) => c.position - p.position), d => Assert.True(Vector3.Distance(new Vector3(0, 0, 0.4f), d) < 0.01f, d.ToString()));
        Assert.DoesNotContain(tankB.Cast<Transform>(), t => t.name == "Rung");
    }

    // an effect's "appliesto" path reaches the child it names past a same-named sibling without the rest of the path
    [Fact]
    public void AppliesToPathReachesPastASameNamedSibling()
    {
        // Two Gauge children sit under Tank A and only the one with id 8 holds a Needle, so the
        // path must not stop at the wrong Gauge.
        Child("8", "Gauge", "2"); Child("9", "Gauge", "2"); Child("10", "Needle", "8");
        // The Spin element is added straight into asset 2's effects, and the site is saved before
        // the build.
        XmlElement spin = (XmlElement)server.Site.Asset("2")["effects"].AppendChild(server.Site.Doc.CreateElement("Spin"));
        spin.SetAttribute("speed", "5"); spin.SetAttribute("axis", "0,1,0"); spin.SetAttribute("appliesto", "Gauge/Needle");
        server.Site.Save();
        BuildSite();
        // Passes if a spin ended up on an object named Needle.
        Assert.Contains(Object.FindObjectsOfType<scriptedspin>(), s => s.name == "Needle");
    }
}
