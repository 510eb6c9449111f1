// The environment builders: the in-place move from the live service's "moved" message, a missing
// model file, and the other builders chosen at start.
using System.Linq;
using System.Net.Http;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Xunit;

public class BuilderTests : SiteTest
{
    GameObject Built(string name, int count = 5, double seconds = 20)
    {
        GameObject Base = null;
        Assert.True(RunUntil(() => (Base = GameObject.Find("Dynamic Object Base")) != null
            && Base.GetComponentsInChildren<Identity>().Length >= count && Base.transform.GetChild(0).gameObject.activeSelf, seconds),
            "site not built");
        return Base.GetComponentsInChildren<Identity>().First(i => i.Name == name).gameObject;
    }

    [Fact]
    public void SetLocationMovesTheBuiltAssetInPlace()
    {
        StartClient("ardi-admin");
        GameObject tank = Built("Tank A");
        RunUntil(StartScriptFramed, 10);   // subscribed to the live service by then
        Vector3 before = tank.transform.position;
        // as EditorTwo.SavePosition posts it: the Unity world position, rotation (quaternion) and lossyScale as ToString()
        // without brackets; Tank A (site 4,4,0, yaxis down) is at Unity (4, 0, -4): moved 3 along x, the server stores site 7,4,0
        var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "id", "2" }, { "position", "7.0, 0.0, -4.0" },
            { "rotation", "0.0, 0.0, 0.0, 1.0" }, { "scale", "2.0, 2.0, 3.0" } });
        string reply = new HttpClient().PostAsync("http://127.0.0.1:" + server.Port + "/api/setlocation.php", form).Result.Content.ReadAsStringAsync().Result;
        Assert.Equal("OK", reply);
        Assert.True(RunUntil(() => tank.transform.position != before, 5), "not moved: " + before);
        Assert.Equal(before + new Vector3(3, 0, 0), tank.transform.position);
        Assert.Equal("7,4,0", server.Site.Asset("2").GetAttribute("position"));
        Assert.Equal("0,0,0", server.Site.Asset("2").GetAttribute("rotation"));
        // an asset the client has not built (added on the server since) is built in place when it moves
        XmlElement tankC = (XmlElement)server.Site.Asset("5").CloneNode(true);
        tankC.SetAttribute("id", "7"); tankC.SetAttribute("name", "Tank C");
        server.Site.One("assets").AppendChild(tankC);
        server.Site.Save();
        form = new FormUrlEncodedContent(new Dictionary<string, string> { { "id", "7" }, { "position", "7.0, 0.0, -10.0" } });
        Assert.Equal("OK", new HttpClient().PostAsync("http://127.0.0.1:" + server.Port + "/api/setlocation.php", form).Result.Content.ReadAsStringAsync().Result);
        Assert.True(RunUntil(() => Object.FindObjectsOfType<Identity>().Any(i => i.Name == "Tank C"), 10), "the moved asset not built");
    }

    [Fact]
    public void MissingModelFileTakesTheErrorPath()
    {
        // a copy of the site where Tank B's model names a file that is not there: the server answers 404 "not found"
        XmlElement model = (XmlElement)server.Site.One("models/model").CloneNode(true);
        model.SetAttribute("id", "2"); model.SetAttribute("file", "models/missing.obj");
        server.Site.One("models").AppendChild(model);
        server.Site.Asset("5").SetAttribute("model", "2");
        server.Site.Save();
        StartClient("ardi-admin");
        // LoadObject gets no model (FBXCreator: null) and RequestObjectModel puts a plain cube in its place; the build goes on
        GameObject tankB = Built("Tank B");
        Assert.Equal("Cube", tankB.GetComponent<MeshFilter>().sharedMesh.name);
        Assert.True(RunUntil(() => log.Any(l => l.StartsWith("Ready for display")), 10));
    }

    // an asset placed without a rotation attribute is built unturned, and the build goes on
    [Fact]
    public void AssetWithoutRotationIsBuilt()
    {
        server.Site.Asset("5").RemoveAttribute("rotation");
        server.Site.Save();
        StartClient("ardi-admin");
        Assert.Equal(Quaternion.identity, Built("Tank B").transform.localRotation);
        Assert.True(RunUntil(() => log.Any(l => l.StartsWith("Ready for display")), 10));
    }

    // The AppearanceEditor's save makes the live service send "modelchange": the builder replaces the asset in place
    // (getvedetail of that asset) with its behaviours applied again.
    [Fact]
    public void ModelChangeReloadsTheAssetInPlace()
    {
        StartClient("ardi-admin");
        GameObject tank = Built("Tank A");
        Assert.True(RunUntil(StartScriptFramed, 10));   // subscribed to the live service by then
        Vector3 at = tank.transform.position;
        string reply = new HttpClient().GetStringAsync("http://127.0.0.1:" + server.Port + "/api/getmodels?asset=2&value=||%23FF0000").Result;
        Assert.Equal("OK", reply);
        Assert.True(RunUntil(() => log.Any(l => l == "Placement Complete"), 10), "not reloaded");
        Assert.True(tank == null);
        GameObject again = Object.FindObjectsOfType<Identity>().Single(i => i.Name == "Tank A").gameObject;
        Assert.Equal(at, again.transform.position);
        Assert.Single(again.GetComponents<VibrateResponse>());
        Assert.Single(again.GetComponents<TintResponse>());
        Assert.Null(GameObject.Find("Cube"));   // no stray primitive left by the update
    }

    // ReloadAround (a "modelchange" of the environment, a chosen asset) rebuilds the site again and again, also
    // right after "Ready for display" (a fade still waiting for live data); the behaviours and bindings of the
    // last build are not applied a second time.
    [Fact]
    public void ReloadAroundRebuildsWithoutRepeatingBehaviours()
    {
        StartClient("ardi-admin");
        Assert.True(RunUntil(() => log.Any(l => l.StartsWith("Ready for display")), 20));
        for (int i = 1; i <= 2; i++)
        {
            int ready = log.Count(l => l.StartsWith("Ready for display"));
            DataCore.GetCore().GetComponent<OptimisedEnvBuild>().ReloadAround("1", "Sample Plant");
            Assert.True(RunUntil(() => log.Count(l => l.StartsWith("Ready for display")) > ready, 20), "reload " + i + " not built");
        }
        GameObject tank = Built("Tank A");
        Assert.True(RunUntil(() => tank.GetComponent<VibrateResponse>() != null && tank.GetComponent<TintResponse>() != null, 10), "behaviours not applied");   // after "Ready for display" in a reload
        Assert.Single(tank.GetComponents<VibrateResponse>());
        Assert.Single(tank.GetComponents<TintResponse>());
    }

    // The site's occluder (Pump P-1) has "Look Inside": it reloads around the pump, built with its child asset only, in its place
    [Fact]
    public void LookInsideAnOccluderBuildsItAndItsChildAssets()
    {
        StartClient("ardi-admin");
        GameObject pump = Built("Pump P-1");
        System.Func<int> placed = () => log.Count(l => l.StartsWith("Rescaling Based On"));   // CorrectPlacement
        Assert.True(RunUntil(() => placed() > 0 && pump.GetComponent<OpenChildren>() != null, 20), "no Look Inside");
        Vector3 at = pump.transform.position;
        int before = placed();
        pump.GetComponent<OpenChildren>().Interact(null);
        Identity[] built = null;
        Assert.True(RunUntil(() => placed() > before && (built = GameObject.Find("Dynamic Object Base")?.GetComponentsInChildren<Identity>()) != null
            && built.Length == 2 && built[0].GetComponent<OpenChildren>() != null, 20), "not rebuilt around the pump");
        Assert.Equal(new[] { "Pump P-1", "Motor M-1" }, built.Select(i => i.Name).ToArray());
        Assert.Equal(at, built[0].transform.position);
        Assert.Single(built[0].GetComponents<OpenChildren>());
    }

    // EnvOnlyBuild hands its object to DynamicObjectPlacement: a click on the environment puts it there, the next click
    // sets its size on the adjustment plane, then it turns toward the pointer. (The third click's PlaceComplete reads an
    // Identity that EnvOnlyBuild never gives the object.)
    [Fact]
    public void EnvOnlyBuildPlacesItsObjectByClicks()
    {
        StartScene.Builder = "EnvOnlyBuild";
        try
        {
            StartClient("ardi-admin");
            DynamicObjectPlacement place = DataCore.GetCore().GetComponent<DynamicObjectPlacement>();
            Assert.True(RunUntil(() => place.ToPosition != null, 10), "nothing to place");
            GameObject obj = place.ToPosition, env = obj.transform.parent.gameObject;
            Vector3 at = Camera.main.WorldToScreenPoint(env.transform.position);
            System.Action<float, float> click = (x, y) => { InputHost.SetMousePosition(x, y); RunUntil(() => false, 0.1); InputHost.MouseDown(0); InputHost.MouseUp(0); RunUntil(() => false, 0.1); };
            click(at.x, at.y);
            RaycastHit h; bool hh = Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out h, 100, place.CollideWith);
            Assert.Equal(9.5f, obj.transform.position.z, 2);   // on the environment cube's face toward the camera (z 10 - 0.5)
            Assert.True(obj.GetComponent<Renderer>().enabled);
            click(at.x + 150, at.y);
            float size = obj.transform.localScale.x;
            Assert.True(size > 1, "scale " + size);
            Quaternion turned = obj.transform.rotation;
            InputHost.SetMousePosition(at.x, at.y + 150); RunUntil(() => false, 0.1);
            Assert.NotEqual(turned, obj.transform.rotation);
            Assert.Equal(size, obj.transform.localScale.x);
        }
        finally { StartScene.Builder = "OptimisedEnvBuild"; }
    }

    static string Value(string asset, string prop) => Object.FindObjectsOfType<Identity>().FirstOrDefault(i => i.Name == asset && !i.Secondary)
        ?.GetComponents<SharedVariable>().FirstOrDefault(v => v.Name == prop)?.Value;

    // TrainingEnvBuild: each asset gets its own values (the components of the model it copies are gone before they are set)
    [Fact]
    public void TrainingEnvBuildGivesEachAssetItsOwnValues()
    {
        StartScene.Builder = "TrainingEnvBuild";
        try
        {
            StartClient("ardi-admin");
            string[] values = null;
            RunUntil(() => !(values = new[] { Value("Motor M-1", "Temperature"), Value("Tank B", "Level"), Value("Level Sensor LT-1", "Level") }).Contains(null), 20);
            Assert.Equal(new[] { "55", "30", "65" }, values);
        }
        finally { StartScene.Builder = "OptimisedEnvBuild"; }
    }

    // TrainingEnvBuild: the live "moved" message of an asset not in play (no object) loads it in place
    [Fact]
    public void TrainingEnvBuildLoadsAMovedAssetNotInPlay()
    {
        StartScene.Builder = "TrainingEnvBuild";
        try
        {
            StartClient("ardi-admin");
            Assert.True(RunUntil(() => Object.FindObjectsOfType<Identity>().Length >= 5, 20), "not built");
            DataCore.GetCore().GetComponent<TrainingEnvBuild>().UpdateInPlace(null, 5);
            Assert.True(RunUntil(() => log.Contains("Placement Complete"), 10), "not loaded");
        }
        finally { StartScene.Builder = "OptimisedEnvBuild"; }
    }

    // TrainingEnvBuild: a photo level without z (optional, as for the other levels) comes first; the next level is still built
    [Fact]
    public void TrainingEnvBuildTakesAPhotoLevelWithoutZ()
    {
        XmlElement env = (XmlElement)server.Site.Asset("1").SelectSingleNode("environment");
        XmlElement photo = server.Site.Doc.CreateElement("level");
        photo.SetAttribute("id", "9"); photo.SetAttribute("options", "photo"); photo.InnerText = "Plan";
        env.PrependChild(photo);
        server.Site.Save();
        StartScene.Builder = "TrainingEnvBuild";
        try
        {
            StartClient("ardi-admin");
            Assert.True(RunUntil(() => GameObject.Find("Ground Floor") != null, 20), "Ground Floor not built");
        }
        finally { StartScene.Builder = "OptimisedEnvBuild"; }
    }

    // Tank A, Pump P-1, Motor M-1, Tank B and Level Sensor LT-1 (a child of Tank A) share model 1: each asset is a copy of
    // the bare model with its own parts only: no copy of LT-1 (moved under the first loaded model before it was copied),
    // no Identity or values of another asset (FullEnvBuild kept the built Tank A as the model).
    [Theory]
    [InlineData("OptimisedEnvBuild")]
    [InlineData("TrainingEnvBuild")]
    [InlineData("FullEnvBuild")]
    public void AssetsOfOneModelHaveOnlyTheirOwnParts(string builder)
    {
        StartScene.Builder = builder;
        try
        {
            StartClient("ardi-admin");
            Identity[] ids = null;
            Assert.True(RunUntil(() => (ids = Object.FindObjectsOfType<Identity>()).Length >= 5, 20), "not built");
            Assert.All(ids, i => Assert.Equal(new[] { i.Name }, i.GetComponents<Identity>().Select(o => o.Name)));
            Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "Level Sensor LT-1");
        }
        finally { StartScene.Builder = "OptimisedEnvBuild"; }
    }

    // FullEnvBuild: an asset without a model (Pump P-1) is not built; the assets after it still are
    [Fact]
    public void FullEnvBuildGoesOnPastAnAssetWithoutAModel()
    {
        server.Site.Asset("3").RemoveAttribute("model");
        server.Site.Save();
        StartScene.Builder = "FullEnvBuild";
        try
        {
            StartClient("ardi-admin");
            Assert.True(RunUntil(() => Object.FindObjectsOfType<Identity>().Any(i => i.Name == "Tank B"), 20), "Tank B not built");
        }
        finally { StartScene.Builder = "OptimisedEnvBuild"; }
    }

    // DynamicEnvBuild subscribes its measurements to "asset:property:measurement": a live change arrives
    [Fact]
    public void DynamicEnvBuildFollowsLiveMeasurements()
    {
        StartScene.Builder = "DynamicEnvBuild";
        try
        {
            StartClient("ardi-admin");
            Assert.True(RunUntil(() => Value("Tank A", "Temperature") == "42.5", 20), "not built");
            Assert.True(server.Site.SetLive("2:1:measurement", "63"));
            Assert.True(RunUntil(() => Value("Tank A", "Temperature") == "63", 5), "live value not received");
        }
        finally { StartScene.Builder = "OptimisedEnvBuild"; }
    }

    // A two-part live reference ("@measurement:42.5": the function and the value) links the asset's own property
    [Theory]
    [InlineData("OptimisedEnvBuild")]
    [InlineData("TrainingEnvBuild")]
    public void TwoPartLiveReferenceLinksTheAssetsProperty(string builder)
    {
        XmlElement temperature = (XmlElement)server.Site.Asset("2").SelectSingleNode("value[@property='1']");
        temperature.RemoveAttribute("live");
        temperature.SetAttribute("value", "@measurement:42.5");
        server.Site.Save();
        StartScene.Builder = builder;
        try
        {
            StartClient("ardi-admin");
            Assert.True(RunUntil(() => Value("Tank A", "Level") == "65", 20), "not built");
            Assert.Contains("2:1:measurement", DataCore.GetCore().GetComponent<DynamicServerSource>().GetSnapshot().Keys);
        }
        finally { StartScene.Builder = "OptimisedEnvBuild"; }
    }

    // A script's "#ID" path reaches the built asset: deactivate turns off Pump P-1 (id 3), not "Dynamic Object Base".
    [Fact]
    public void ScriptIdPathReachesTheBuiltAsset()
    {
        StartClient("ardi-admin");
        GameObject pump = Built("Pump P-1");
        RunUntil(StartScriptFramed, 10);
        ScriptSystem2.Run(null, "<script><deactivate Target=\"#3\"/></script>");
        Assert.True(RunUntil(() => !pump.activeSelf, 5), "Pump P-1 still active");
        Assert.True(pump.transform.parent.gameObject.activeSelf);
    }

    // The other builders, chosen at start (player --builder), build the sample site's assets with their Identity.
    [Theory]
    [InlineData("DynamicEnvBuild")]
    [InlineData("FullEnvBuild")]
    [InlineData("TrainingEnvBuild")]   // its asset chosen by the AssetBrowser after the first connection's reload
    public void OtherBuilderBuildsTheSampleSite(string builder)
    {
        StartScene.Builder = builder;
        try
        {
            StartClient("ardi-admin");
            Assert.NotNull(DataCore.GetCore().GetComponent(StartScene.Find(builder)));
            string[] names = null;
            Assert.True(RunUntil(() => (names = Object.FindObjectsOfType<Identity>().Select(i => i.Name).Distinct().OrderBy(n => n).ToArray()).Length == 5, 20),
                "built: " + string.Join(", ", names));
            Assert.Equal(new[] { "Level Sensor LT-1", "Motor M-1", "Pump P-1", "Tank A", "Tank B" }, names);
            GameObject tank = Object.FindObjectsOfType<Identity>().First(i => i.Name == "Tank A").gameObject;
            Assert.NotNull(tank.GetComponent<MeshFilter>());
            Assert.True(RunUntil(() => tank.GetComponent<RelatedTo>() != null, 10), "no relationships");
        }
        finally { StartScene.Builder = "OptimisedEnvBuild"; }
    }
}
