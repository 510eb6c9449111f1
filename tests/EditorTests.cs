// The in-app editors (issue 15): EditorTwo places an unplaced asset and saves it to the server, a pipe built from
// a point string (EditorMode.GeneratePipeFromString, as DynamicPipework calls it).
// No refusal test: nothing in src reads ARDIServer.IsEditor, EditorTwo posts no credentials (no refusal path).
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

public class EditorTests : SiteTest
{
    GameObject Built(string name, double seconds = 20)
    {
        GameObject Base = null;
        Assert.True(RunUntil(() => (Base = GameObject.Find("Dynamic Object Base")) != null
            && Base.GetComponentsInChildren<Identity>().Length >= 5 && Base.transform.GetChild(0).gameObject.activeSelf, seconds),
            "site not built");
        RunUntil(() => false, 1);
        return Base.GetComponentsInChildren<Identity>().First(i => i.Name == name).gameObject;
    }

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
        ed.PlacementHitMask = 1 << 8;
        return ed;
    }

    [Fact]
    public void UnplacedAssetPlacedAndSavedSurvivesARebuild()
    {
        // an asset of the sample plant with no position yet: getunplaceditems lists it
        XmlElement valve = (XmlElement)server.Site.Asset("3").CloneNode(false);
        valve.SetAttribute("id", "7"); valve.SetAttribute("name", "Valve V-1"); valve.RemoveAttribute("position");
        server.Site.One("assets").AppendChild(valve);
        server.Site.Save();
        StartClient("ardi-admin");
        Built("Tank A");
        // getunplaceditems asks for ARDIServer.EnvironmentAsset: OptimisedEnvBuild.Start set it to the picked environment
        Assert.Equal(1, DataCore.GetCore().GetComponent<ARDIServer>().EnvironmentAsset);
        AddEditor();
        Assert.True(RunUntil(() => InputHost.LastFrameGUI.Any(g => g.text == "Valve V-1"), 5), "unplaced list not shown: " + string.Join(" / ", log.Where(l => l.Contains("Unplaced") || l.Contains("Exception")).Take(6)));
        // the button instantiates the asset (OptimisedEnvBuild.Instantiate) and starts placing it under the mouse
        Assert.True(InputHost.ClickGUI("Valve V-1"));
        RunUntil(() => false, 0.2);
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
        StartClient("ardi-admin");
        GameObject rebuilt = Built("Valve V-1");
        Assert.True((rebuilt.transform.position - ground).magnitude < 0.5f, "saved " + saved + ", rebuilt at " + rebuilt.transform.position);
        Assert.True(Quaternion.Angle(turned, rebuilt.transform.rotation) < 1, "rotation " + server.Site.Asset("7").GetAttribute("rotation"));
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
        Assert.Empty(em.GeneratePipeFromString("nothing here"));
    }
}
