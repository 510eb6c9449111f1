// 360 scenes from the server, the floor map with pins and levels, people markers from the people feed.
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using View360;
using Xunit;

public class MediaMapPeopleTests : SiteTest
{
    /// <summary>
    /// Polls until "Dynamic Object Base" exists, holds at least five Identity components and has
    /// its first child active, with 20 as RunUntil's limit; returns that base object.
    /// </summary>
    GameObject WaitForSite()
    {
        GameObject Base = null;
        Assert.True(RunUntil(() => (Base = GameObject.Find("Dynamic Object Base")) != null
            && Base.GetComponentsInChildren<Identity>().Length >= 5 && Base.transform.GetChild(0).gameObject.activeSelf, 20), "site not built");
        return Base;
    }

    [Fact]
    public void ThreeSixtySceneIsBuiltAtItsAssetAndOpens()
    {
        StartClient("ardi-admin");
        GameObject Base = WaitForSite();
        // /api/360/GetScenes: the site's <threesixty> at Tank B (id 5), its photo from /media/images/pano360.png
        Scene360 Sphere = null;
        // The scene is only accepted once its renderer's texture is 16 wide, so the photo has
        // arrived and not just the sphere.
        Assert.True(RunUntil(() => (Sphere = Object.FindObjectsOfType<Scene360>().FirstOrDefault(s => s.name == "360 Tank B Inside")) != null
            && Sphere.GetComponent<Renderer>().material.mainTexture?.width == 16, 10), "360 scene or its photo missing");
        Assert.Equal("Tank B", Sphere.transform.parent.name);
        Assert.Equal(5, Sphere.currentScene.ARDIID);
        Assert.Equal(Vector3.zero, Sphere.transform.localPosition);

        // SceneName is given without the "360 " prefix that the sphere's object name carries.
        Open360Scene Opener = DataCore.GetCore().AddComponent<Open360Scene>();
        Opener.SceneName = "Tank B Inside";
        Opener.OpenScene();
        // through a viewpoint (PointOfInterest): the orbital camera pivot is taken into the sphere
        Transform Pivot = Camera.main.transform.parent;
        Assert.True(RunUntil(() => Pivot.IsChildOf(Sphere.transform), 5), "camera not taken into the 360 scene");

        // a name no scene has: the code's own warning, the camera stays
        Opener.SceneName = "Nowhere";
        // The position is captured before the failed open to show that the camera is left where it
        // was.
        Vector3 Before = Camera.main.transform.position;
        Opener.OpenScene();
        Assert.Contains(log, l => l.Contains("No 360 scene to open: Nowhere"));
        Assert.Equal(Before, Camera.main.transform.position);
    }

    [Fact]
    public void MapLoadsPinsAndChangesLevel()
    {
        StartClient("ardi-admin");
        WaitForSite();
        // a second floor with its own map, Tank B on it
        XmlElement Env = (XmlElement)server.Site.Root.SelectSingleNode("assets/asset[@id='1']/environment");
        XmlElement Level = Env.OwnerDocument.CreateElement("level");
        Level.SetAttribute("id", "2");
        Level.SetAttribute("map", "images/pano360.png");
        Level.InnerText = "First Floor";
        Env.AppendChild(Level);
        ((XmlElement)server.Site.Root.SelectSingleNode("assets/asset[@id='5']")).SetAttribute("level", "2");

        MapLoader Map = GameObject.Find("MapLoader").GetComponent<MapLoader>();
        GameObject.Find("MapButton").GetComponent<MapSceneButton>().ShowMap();
        // The map counts as loaded only when a sprite is set and the label shows the first level.
        Assert.True(RunUntil(() => Map.MapPanel.sprite != null && Map.LevelName.text == "Ground Floor", 10), "first map not loaded");
        Assert.Equal(new[] { "Level Sensor LT-1", "Motor M-1", "Pump P-1", "Tank A", "Tank B" }, Map.Assets.Select(a => a.Name).OrderBy(n => n).ToArray());
        MapLoader.MapAsset TankB = Map.Assets.First(a => a.Name == "Tank B");
        Assert.Equal(2, TankB.OnLevel);
        Assert.Equal(new Vector2(16, 4), TankB.Position);
        // A pin counts as placed when its object shares a parent with the map's Pointer.
        Assert.True(TankB.Ob != null && TankB.Ob.transform.parent == Map.Pointer.transform.parent, "no pin for Tank B");
        // On the top level Up is disabled and Down is enabled; after MapDown the two swap.
        Assert.False(Map.UpButton.interactable);
        Assert.True(Map.DownButton.interactable);

        Map.MapDown();
        Assert.True(RunUntil(() => Map.LevelName.text == "First Floor", 5), "level not changed");
        Assert.Equal(16, Map.MapPanel.sprite.texture.width);   // the second floor's image
        Assert.True(Map.UpButton.interactable);
        Assert.False(Map.DownButton.interactable);
        Map.MapDown();   // already at the bottom: stays
        // A condition that never holds makes RunUntil run for its full 1.2 limit, so a late level
        // change would show before the label is checked.
        RunUntil(() => false, 1.2);
        Assert.Equal("First Floor", Map.LevelName.text);

        Map.MapUp();
        Assert.True(RunUntil(() => Map.LevelName.text == "Ground Floor", 5), "level not changed back");
    }

    [Fact]
    public void PersonMovedInThePeopleDataMovesItsMarker()
    {
        StartClient("ardi-admin");
        // A GUID in the name gives each run its own feed file; the finally block deletes it even
        // when an assert fails, and File.Delete does not throw if the file is already gone.
        string File1 = Path.Combine(Path.GetTempPath(), "people-" + System.Guid.NewGuid().ToString("N") + ".txt");
        try
        {
            // Alice's line carries a fifth colour field, checked as green below; Bob's line has
            // none.
            File.WriteAllText(File1, "# name,x,y,z\nAlice,4,1,-4,#00FF00\nBob,10,1,-4\n");
            WebProbePeopleUnifi Probe = DataCore.GetCore().GetComponent<WebProbePeopleUnifi>();
            Probe.DataFile = File1;
            // A short interval makes the probe reread the file often enough for the 5-limit waits
            // below.
            Probe.UpdateInterval = 0.1f;
            GameObject Alice = null;
            Assert.True(RunUntil(() => (Alice = GameObject.Find("Alice")) != null && GameObject.Find("Bob") != null, 10), "no people markers");
            Assert.Equal(new Vector3(4, 1, -4), Alice.transform.position);
            Assert.Equal(Color.green, Alice.GetComponent<TrackTarget>().Colour);

            // The rewritten file moves Alice and drops Bob, so one read must both move one marker
            // and remove another.
            File.WriteAllText(File1, "Alice,12,1,-8,#00FF00\n");
            Assert.True(RunUntil(() => Alice != null && Alice.transform.position == new Vector3(12, 1, -8), 5), "marker did not follow");
            Assert.True(RunUntil(() => GameObject.Find("Bob") == null, 5), "marker of someone gone stays");

            File.Delete(File1);   // feed lost: not connected, markers gone
            Assert.True(RunUntil(() => !Probe.Connected && GameObject.Find("Alice") == null, 5), "markers stay without the feed");
        }
        finally { File.Delete(File1); }
    }
}
