// A click on a built asset opens IndustrialUI's popup (name, live properties, interactions);
// a menu button runs its interaction, a double-click runs the first one, Escape closes the menu.
using System.Linq;
using UnityEngine;
using Xunit;

public class SelectionTests : SiteTest
{
    /// <summary>
    /// Each frame advances engine time by a fixed 1/30 s, so n frames is n/30 s; 20 frames is about
    /// 0.67 s.
    /// </summary>
    static void Frames(int n) { for (int i = 0; i < n; i++) EngineHost.Step(1f / 30f); }

    // The pointer goes to the point a frame before the press (as the player's click command does).
    static void Click(Vector2 p) { InputHost.SetMouseGUIPosition(p.x, p.y); Frames(1); InputHost.ClickGUI(p.x, p.y); Frames(2); }

    /// <summary>
    /// Only the most recent frame's GUI is read, so call this after at least one frame has been
    /// drawn.
    /// </summary>
    static string[] Drawn() => InputHost.LastFrameGUI.Select(r => r.text).ToArray();

    Vector2 ReadySite(out GameObject tank)
    {
        StartClient("ardi-admin");
        GameObject t = null;
        // Waits for the START framing as well as the tank, so the screen point is taken after the
        // camera has stopped moving.
        Assert.True(RunUntil(() => (t = GameObject.Find("Dynamic Object Base/Tank A")) != null
            && StartScriptFramed(), 30), "site not built and framed");
        tank = t;
        // Screen points have their origin at the bottom left and GUI points at the top left, so y
        // is flipped. On a 600-high screen, s.y 100 becomes GUI y 500.
        Vector3 s = Camera.main.WorldToScreenPoint(t.transform.position);
        return new Vector2(s.x, Screen.height - s.y);
    }

    [Fact]
    public void ClickShowsThePopupAndAMenuButtonRunsItsInteraction()
    {
        Vector2 at = ReadySite(out _);
        Click(at);
        Frames(1);
        string[] drawn = Drawn();
        Assert.Contains("Tank A", drawn);
        Assert.Contains("Temperature = 42.5C", drawn);
        Assert.Contains("Level = 65%", drawn);
        Assert.Equal(new[] { "Focus", "Show Dashboard", "Cancel / Close" },
            drawn.SkipWhile(d => d != "Focus").Take(3).ToArray());

        Click(InputHost.LastFrameGUI.First(g => g.text == "Show Dashboard").rect.center);
        Assert.Contains(log, l => l.StartsWith("OpenURL: ") && l.EndsWith("/dashboard/2"));
        Assert.DoesNotContain("Show Dashboard", Drawn());   // the menu closed after running it
    }

    // an asset's property interaction: a property, then Show Chart: the recorder samples it and the chart is labelled
    [Fact]
    public void ShowChartLabelsTheChartOfThePickedProperty()
    {
        Vector2 at = ReadySite(out GameObject tank);
        tank.AddComponent<PropertyInteraction>().Name = "Chart";
        Click(at);
        foreach (string item in new[] { "Chart", "Temperature", "Show Chart" })
            Click(InputHost.LastFrameGUI.Last(g => g.text == item).rect.center);
        Frames(1);
        Assert.Contains("Tank A Temperature (0.0C - 120.0C)", Drawn());
    }

    [Fact]
    public void AClickAlsoSelectsTheAssetForTheShortcutKeys()
    {
        Vector2 at = ReadySite(out GameObject tank);
        Click(at);   // VEMouseUI picks the asset on its layer as IndustrialUI opens its menu
        Assert.Same(tank, Camera.main.GetComponent<VEMouseUI>().GetSelection());
        InputHost.TapKey("F6"); Frames(2);
        Assert.Contains("No stretch model on Tank A", log);
        InputHost.TapKey("F8"); Frames(2);
        Assert.True(Program.Resolve("Shortcuts/BindingUI").activeSelf);
    }

    [Fact]
    public void AnUnhighlightedAssetIsBackOnTheBuildersLayer()
    {
        Vector2 at = ReadySite(out GameObject tank);
        Assert.Equal(DataCore.GetCore().GetComponent<OptimisedEnvBuild>().LayerNumber, tank.layer);
        ScriptSystem2.Run(null, "<script><highlight target=\"Tank A\"/></script>");
        Frames(3);
        Assert.Equal(LayerMask.NameToLayer("Unfaded"), tank.layer);
        ScriptSystem2.Run(null, "<script><unhighlight target=\"Tank A\"/></script>");
        Frames(3);
        Assert.Equal(DataCore.GetCore().GetComponent<OptimisedEnvBuild>().LayerNumber, tank.layer);   // "Interactive"
        Click(at);   // still picked by the mouse
        Assert.Same(tank, Camera.main.GetComponent<VEMouseUI>().GetSelection());
    }

    [Fact]
    public void EscapeClosesTheMenuAndADoubleClickRunsTheFirstInteraction()
    {
        Vector2 at = ReadySite(out GameObject tank);
        Click(at);
        Frames(1);
        Assert.Contains("Focus", Drawn());
        InputHost.TapKey("Escape");
        Frames(20);   // past the double-click time
        Assert.DoesNotContain("Focus", Drawn());

        Vector3 before = Camera.main.transform.position;
        Click(at);
        // Each Click takes three frames (0.1 s), so the two clicks land within the double-click
        // time.
        Click(at);
        // Wait for the move to begin, then give the transition two seconds (60 frames) to finish
        // before checking the direction.
        Assert.True(RunUntil(() => Vector3.Distance(Camera.main.transform.position, before) > 1f, 10), "FocusOn did not move the camera");
        Frames(60);
        Vector3 look = Camera.main.transform.forward, to = (tank.transform.position - Camera.main.transform.position).normalized;
        // A dot product above 0.9 means the view is within about 26 degrees of the tank.
        Assert.True(Vector3.Dot(look, to) > 0.9f, "camera not looking at the tank");
    }
}
