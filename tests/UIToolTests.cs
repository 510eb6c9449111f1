// UI framework: the F-key shortcuts and Tab in the startup scene, an alert section collapsing its
// cards and the debug panel measuring from its marker; without the server: Tab across fields, the accordion keeping one panel open, the timers menus ramp by.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class UIToolSiteTests : SiteTest
{
    [Fact]
    public void ShortcutKeysAndTabInTheStartupScene()
    {
        // Starts the program without a client session, and one 1/30 s step gives the startup scene
        // a frame so its input fields exist before anything is typed.
        Program.Start(null);
        EngineHost.Step(1f / 30f);
        Program.Resolve("ServerCreator/URL").GetComponent<InputField>().HostType("127.0.0.1", true);
        InputHost.TapKey(KeyCode.Tab); EngineHost.Step(1f / 30f);   // TabToNextField: the field below, with the caret
        Assert.True(Program.Resolve("ServerCreator/Username").GetComponent<InputField>().isFocused);
        // The script panel is found before F11, because GameObject.Find skips inactive objects and
        // would return null once the panel is hidden.
        GameObject scripts = GameObject.Find("ScriptUI");
        InputHost.TapKey(KeyCode.F11); EngineHost.Step(1f / 30f);   // nothing selected: the script panel toggles
        Assert.False(scripts.activeSelf);
        InputHost.TapKey(KeyCode.F1); EngineHost.Step(1f / 30f);
        // F1 is checked through the captured log line rather than through a browser.
        Assert.Contains("OpenURL: http://docs.vendor.example/docs", log);
    }

    [Fact]
    public void AlertSectionOfTheSelectionPanelCollapsesAndExpandsItsCards()
    {
        StartClient("ardi-admin");
        // Waits for the log line that ends the site's transition, giving up after 30.
        Assert.True(RunUntil(() => log.Any(l => l.StartsWith("Transition Finished")), 30), "site not built");
        Camera.main.GetComponent<VEMouseUI>().Select(GameObject.Find("Tank A"));   // Tank A has the site's alert
        GameObject section = null;
        Assert.True(RunUntil(() => (section = GameObject.Find("Alert Sep.")) != null, 5), "no alert section");
        // The card is the first sibling of the section whose name starts with "Alert", other than
        // the section itself; First throws if there is none.
        GameObject card = section.transform.parent.Cast<Transform>().First(c => c.name.StartsWith("Alert") && c != section.transform).gameObject;
        CollapsibleSet set = section.GetComponent<CollapsibleSet>();
        set.Toggle();   // it starts collapsed
        // eulerAngles.z reads a -90° turn as 270, so subtracting 360 and rounding gives -90.
        Assert.Equal((true, -90f), (card.activeSelf, Mathf.Round(set.ToggleIcon.eulerAngles.z - 360)));
        set.Toggle();
        Assert.Equal((false, 0f), (card.activeSelf, set.ToggleIcon.eulerAngles.z));

        // DebugDisplay on the selection: cameras / frame rate, the selected asset's offset from the marker placed at ARDI
        // (1, 2, 3), as Unity x, z, y (Tank A at ARDI (4, 4, 0): Unity z is minus ARDI y on this Z-up site)
        DebugDisplay d = new GameObject("Debug").AddComponent<DebugDisplay>();
        // Every text and field the display writes to is a fresh, unparented object, so its output
        // can be read back directly.
        d.Src = DataCore.GetCore().GetComponent<DynamicServerSource>(); d.Cams = new[] { Camera.main };
        Text T() => new GameObject("T").AddComponent<Text>();
        InputField F(string v) { InputField f = new GameObject("F").AddComponent<InputField>(); f.text = v; return f; }
        (d.FrameRate, d.DataUpdateRate, d.Txt, d.XPos, d.YPos, d.ZPos) = (T(), T(), T(), F("1"), F("2"), F("3"));
        (d.Marker, d.PointPanel, d.TextPanel, d.GridScale) = (new GameObject("M"), new GameObject("P"), new GameObject("X"), new GameObject("G"));
        // Selects both options the assertions below read; the step that follows lets the display
        // refresh.
        d.NewOptionSelected(1); d.NewOptionSelected(2);
        EngineHost.Step(1f / 30f);
        Assert.StartsWith("1 / ", d.FrameRate.text);
        // Tank A (4, 4, 0) minus the marker (1, 2, 3) is ARDI (3, 2, -3): Unity x 3, z -2 (minus
        // ARDI y), y -3, printed as x, z, y.
        Assert.Equal("3, -2, -3", d.Txt.text);
    }

    [Fact]
    public void ChangeMonitorPointsAtAChangedValueAndTheAlarmsOptionSetsTheOverlay()
    {
        StartClient("ardi-admin");
        // Waits for a known bound value, so the change made later differs from what the monitor
        // first sees.
        Assert.True(RunUntil(() => InteractionSystem.GetProp("Tank A.Temperature")?.Value == "42.5", 20), "values not bound");
        IconToolbar bar = Program.Resolve("DataCore/IconToolbar").GetComponent<IconToolbar>();
        PointerOverlayUI overlay = Camera.main.GetComponent<PointerOverlayUI>();
        bar.ChangeMonitor();   // the toolbar's change monitor (ChangeOverlay) on
        Assert.Equal(Color.green, bar.ToggleChanceNotice.color);
        // The condition is never true, so this is a plain 0.5 wait that lets the monitor take the
        // current values before the server changes one.
        RunUntil(() => false, 0.5);
        using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
            http.GetStringAsync("http://127.0.0.1:" + server.Port + "/test/set?code=2:1:measurement&value=77.25").Wait();
        Assert.True(RunUntil(() => overlay.Pointers.Any(p => p.Style == PointerOverlayUI.PointerDetail.PointerStyle.evt
            && p.Obj.name == "Tank A" && p.Value.StartsWith("77")), 10), "no change pointer");
        // the alarms vision option sets the same overlay's alarm mode (PropertyDisplay.Overlay)
        PropertyDisplay display = DataCore.GetCore().GetComponent<PropertyDisplay>();
        // Disabling first gives the toggle a known starting state, whatever an earlier test left
        // behind.
        display.DisableVisionOption(PropertyDisplay.VisionOption.alarms);
        Assert.Equal(2, display.ToggleVisionOption(PropertyDisplay.VisionOption.alarms));
        Assert.Equal(PointerOverlayUI.AlarmMode.normalonly, overlay.Alarms);
    }
}

/// <summary>
/// These tests build their objects directly and need no server, so each one resets the engine host
/// itself.
/// </summary>
public class UIToolTests
{
    static RectTransform Ui(string name, Vector2 at, Transform parent = null)
    {
        RectTransform r = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        // worldPositionStays false makes anchoredPosition relative to the parent; a null parent
        // puts the object at the scene root.
        r.SetParent(parent, false); r.anchoredPosition = at;
        return r;
    }

    [Fact]
    public void TabAcrossGoesToTheFieldOnTheRight()
    {
        EngineHost.Reset();
        // The selection that Tab moves lives on EventSystem.current, so one must exist.
        new GameObject("EventSystem", typeof(EventSystem));
        InputField left = Ui("Left", Vector2.zero).gameObject.AddComponent<InputField>(), right = Ui("Right", new Vector2(200, 0)).gameObject.AddComponent<InputField>();
        // Below is 50 away and Right is 200 away, so landing on Right shows that Tab chose the
        // direction and not the nearest field.
        Ui("Below", new Vector2(0, -50)).gameObject.AddComponent<InputField>();
        new GameObject("Tabs").AddComponent<TabAcross>();
        // One step lets TabAcross and the event system start before the selection is set.
        EngineHost.Step(1f / 30f);
        EventSystem.current.SetSelectedGameObject(left.gameObject);
        InputHost.TapKey(KeyCode.Tab); EngineHost.Step(1f / 30f);
        Assert.Same(right.gameObject, EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void ExpansionHostKeepsOneElementOpen()
    {
        EngineHost.Reset();
        ExpansionHost host = new GameObject("Host").AddComponent<ExpansionHost>();
        Expandable Make(string n)
        {
            Expandable e = Ui(n, Vector2.zero).gameObject.AddComponent<Expandable>();
            // The LayoutElement is added because the collapsed height is also checked through its
            // minHeight.
            e.gameObject.AddComponent<LayoutElement>(); e.Host = host;
            e.ExpandToFit = Ui("Body", Vector2.zero, e.transform); e.ExpandToFit.sizeDelta = new Vector2(100, 100);
            e.ToggleButton = Ui("Button", Vector2.zero, e.transform).gameObject; e.ToggleButton.AddComponent<Image>();
            return e;
        }
        Expandable a = Make("A"), b = Make("B");
        float H(Expandable e) => e.GetComponent<RectTransform>().sizeDelta.y;
        a.Toggle();
        // The asserted heights are 40 closed and 140 open, 100 more, which matches the body's
        // sizeDelta.
        Assert.Equal(140, H(a));
        b.Toggle();   // opening B closes A
        Assert.Equal((40f, false, 140f, true), (H(a), a.ExpandToFit.gameObject.activeSelf, H(b), b.ExpandToFit.gameObject.activeSelf));
        b.Toggle();   // B again: none open
        Assert.Equal((40f, 40f), (H(b), b.GetComponent<LayoutElement>().minHeight));
    }

    [Fact]
    public void LinearTimerRisesHoldsAndFalls()
    {
        EngineHost.Reset();
        TimerSet set = new TimerSet();
        Timer t = set.LinearTiming("menu", 0.5f);   // started on first use
        Assert.Same(t, set.LinearTiming("menu", 0.5f));
        // Twenty steps of 1/30 s take about 0.667 s, more than the 0.5 s ramp, so the timer has
        // reached high.
        for (int i = 0; i < 20; i++) { EngineHost.Step(1f / 30f); set.Update(); }
        Assert.Equal((Timer.TimerState.high, true), (t.State, t.HasFinished));
        t.Downwards();
        EngineHost.Step(1f / 30f); set.Update();
        Assert.Equal(Timer.TimerState.falling, t.State);
        // One 1/30 s step into a 0.5 s fall lowers it by about 6.7 %, leaving roughly 0.93.
        Assert.InRange(t.Percentage, 0.5f, 1f);
        // Another 0.667 s is more than the 0.5 s fall, so the timer ends low and no longer counts
        // as started.
        for (int i = 0; i < 20; i++) { EngineHost.Step(1f / 30f); t.Update(); }   // TimerSet stops updating it once low
        Assert.Equal((Timer.TimerState.low, false), (t.State, t.HasStarted));
    }
}
