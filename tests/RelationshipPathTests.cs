// Relationship chains from the server (RelationshipPathCollection, RelationshipPathUser,
// ShowLinkageSmooth pipe, walker links along the path), isolation points (IsolationStatus in the popup),
// RelationshipInfo (key U) and ShowTagged fading two tagged assets.
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds the sample site through SiteTest, drives frames and input, and checks
/// relationship paths, isolation status, tag fading, the connection editor's buttons, the dynamic
/// layout and the search index.
/// </summary>
public class RelationshipPathTests : SiteTest
{
    /// <summary>
    /// Advances the engine n frames of 1/30 s each, so 30 frames is one second of play.
    /// </summary>
    static void Frames(int n) { for (int i = 0; i < n; i++) EngineHost.Step(1f / 30f); }
    /// <summary>
    /// Parses the text as a fragment of the same XML document and appends it, so the server's site
    /// description can be changed before the site is built.
    /// </summary>
    void AddXml(XmlElement to, string xml) { XmlDocumentFragment f = to.OwnerDocument.CreateDocumentFragment(); f.InnerXml = xml; to.AppendChild(f); }

    [Fact]
    public void ServerChainMakesAPipePathOneWayAndIsolationPointDrivesTheStatusLine()
    {
        // the pump → Tank B link runs up over (13,8,0); the pump isolates relationship 1 ("Pipe")
        XmlElement link = (XmlElement)server.Site.Asset("3").OwnerDocument.SelectSingleNode("//relationships/link[@from='3']");
        // Three chain nodes: the ends anchored to assets 3 and 5, the middle a free waypoint at
        // (13,8,0); the pipe option sits on the first node.
        AddXml(link, "<chain><n id=\"101\" anchor=\"A:3\" pos=\"0,0,0\" options=\"pipe:dia=0.2\"/><n id=\"102\" anchor=\"\" pos=\"13,8,0\"/><n id=\"103\" anchor=\"A:5\" pos=\"0,0,0\"/></chain>");
        // The isolation point names relationship number 1, which the pump's IsolationPoint reports
        // below as "Pipe".
        AddXml(server.Site.Asset("3"), "<isolationpoint><n>1</n></isolationpoint>");
        // Built only after both XML edits, so the build reads the chain and the isolation point.
        GameObject Base = Built();
        GameObject pump = Asset(Base, "Pump P-1"), tankB = Asset(Base, "Tank B");

        RelationshipPathCollection rpc = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
        // (the anchored ends are taken before CorrectPlacement moves the assets: z comes out mirrored, see the note)
        Vector3[] path = rpc.GetPath(pump, tankB, 1);
        // One point per chain node, and the free waypoint's position is kept unchanged.
        Assert.Equal(3, path.Length);
        Assert.Equal(new Vector3(13, 8, 0), path[1]);
        // Asked from Tank B to the pump, the chain is not used and only the two end points come
        // back.
        Assert.Equal(2, rpc.GetPath(tankB, pump, 1).Length);           // against the flow: straight line
        // The pipe object is found by its name exactly as it stands, leading space included.
        ShowLinkageSmooth pipe = GameObject.FindObjectsOfType<ShowLinkageSmooth>().Single(s => s.name == " Link");
        Assert.True(pipe.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0, "solidified pipe has no mesh");

        // the popup of Tank A carries its isolation status (the related pump's isolation point)
        IsolationPoint ip = pump.GetComponent<IsolationPoint>();
        Assert.Equal("Pipe", ip.Relationship);
        // IsolationStatus is added to Tank A only now, so the popup below carries its status line.
        GameObject tankA = Asset(Base, "Tank A"); tankA.AddComponent<IsolationStatus>();
        Vector3 s = Camera.main.WorldToScreenPoint(tankA.transform.position);
        // GUI coordinates count y from the top, hence Screen.height − s.y; hovering one frame
        // before the click, then three frames, lets the popup open.
        InputHost.SetMouseGUIPosition(s.x, Screen.height - s.y); Frames(1); InputHost.ClickGUI(s.x, Screen.height - s.y); Frames(3);
        // Reads the first status text from the GUI drawn in the last frame.
        string Status() => InputHost.LastFrameGUI.Select(g => g.text).FirstOrDefault(t => t != null && t.StartsWith("Isolation Status"));
        Assert.Equal("Isolation Status: Unknown", Status());
        // Two frames let the popup redraw: Unknown shows "Unknown", Isolated "Isolated", Active
        // "Not Isolated".
        ip.Status = IsolationPoint.IsoStatus.Isolated; Frames(2);
        Assert.Equal("Isolation Status: Isolated", Status());
        ip.Status = IsolationPoint.IsoStatus.Active; Frames(2);
        Assert.Equal("Isolation Status: Not Isolated", Status());
        // Escape closes the popup before the walker is run.
        InputHost.TapKey("Escape"); Frames(3);

        // the walker's conduit to Tank B follows the chain
        RelationshipDetails details = DataCore.GetCore().GetComponent<RelationshipDetails>();
        details.Target = pump; details.LoadDetail();
        RunUntil(() => false, 0.3);
        GameObject toB = DataCore.GetCore().GetComponent<RelationshipVis>().Links.Single(l => l.transform.parent.gameObject == tankB);
        // The pipe's path rises to y = 8 at the waypoint, so a top above 7.5 shows the conduit
        // follows the chain rather than a straight line between the tanks.
        Assert.True(toB.GetComponent<Renderer>().bounds.max.y > 7.5f, "conduit not along the chain: " + toB.GetComponent<Renderer>().bounds);
    }

    [Fact]
    public void FadingATagOnTwoAssetsFadesBothAndRestoresTheMaterials()
    {
        GameObject Base = Built();
        Renderer a = Asset(Base, "Tank A").GetComponent<Renderer>(), b = Asset(Base, "Tank B").GetComponent<Renderer>();
        ShowTagged st = DataCore.GetCore().GetComponent<ShowTagged>();
        // Kept to check that removing the tag leaves both materials as they were.
        Material highlight = st.HighlightMaterial, fade = st.OtherObjectMaterial;
        // Compared by prefix below, so a renamed copy of the same material still counts as
        // restored.
        string ownB = b.sharedMaterial.name;
        // After the script Tank B carries Critical too; the assertion expects both tanks to take
        // the fade material in fade mode.
        ScriptSystem2.Run(DataCore.GetCore(), "<script><tagobject target=\"Dynamic Object Base/Tank B\" add=\"Critical\"/><tag tag=\"Critical\" mode=\"fade\"/></script>");
        Assert.True(RunUntil(() => a.sharedMaterial == fade && b.sharedMaterial == fade, 3), "not both faded: " + a.sharedMaterial + " / " + b.sharedMaterial);
        st.Remove("Critical");
        Assert.True(RunUntil(() => b.sharedMaterial != null && b.sharedMaterial.name.StartsWith(ownB), 3), "Tank B not restored");
        Assert.Same(highlight, st.HighlightMaterial);
        Assert.Same(fade, st.OtherObjectMaterial);

        // key U speaks the described object's name and its described tags
        RelationshipInfo info = DataCore.GetCore().AddComponent<RelationshipInfo>();
        info.AudioPath = "Audio"; info.ObjectToDescribe = a.gameObject;
        info.TagDescriptions = new[] { new TagDescription { Name = "Criticality", Tags = new[] { "Critical" } } };
        // Two frames after U; the clips expected are the object's name followed by each of its
        // tags named in TagDescriptions.
        InputHost.TapKey("U"); Frames(2);
        Assert.Equal(new[] { "Tank A", "Critical" }, Camera.main.GetComponent<AudioSequencePlayer>().Clips.Select(c => c.name).ToArray());
    }

    [Fact]
    public void RelationshipButtonsHoverDescribeAndPickTheRelationshipToConnect()
    {
        GameObject pump = Asset(Built(), "Pump P-1");
        ConnectionEditor ce = DataCore.GetCore().AddComponent<ConnectionEditor>();
        // Instructions, list and template are set before StartConnecting, which fills
        // RelationshipList with one button per relationship.
        ce.Instructions = new GameObject("Instructions").AddComponent<UnityEngine.UI.Text>();
        ce.RelationshipList = new GameObject("List").AddComponent<RectTransform>();
        ce.RelationshipTemplate = new GameObject("Template");
        ce.StartConnecting(pump);
        RelationshipButton pipe = ce.RelationshipList.GetComponentsInChildren<RelationshipButton>().Single(b => b.name == "Pipe");
        string choose = ce.Instructions.text;
        pipe.OnEnter();
        // Hover shows the relationship with its two direction descriptions; exit puts back the
        // prompt saved above.
        Assert.Equal("Pipe (Feeds / Fed From)", ce.Instructions.text);
        pipe.OnExit();
        Assert.Equal(choose, ce.Instructions.text);
        // Clicking picks the relationship and moves the editor to its source stage.
        pipe.OnClick();
        Assert.Equal("Pipe", ce.Relationship.Name);
        Assert.Equal(ConnectionEditor.Stage.source, ce.CurrentStage);
        // The buttons are gone only after a frame has passed.
        Frames(1);
        Assert.Empty(ce.RelationshipList.GetComponentsInChildren<RelationshipButton>(true));   // the list is cleared
    }

    [Fact]
    public void DynamicLayoutPutsTheFocusedAssetInTheMiddleAndItsRelatedAssetsRoundIt()
    {
        // The builder is switched before the client starts, and the finally block restores the
        // default so later tests build as usual.
        StartScene.Builder = "DynamicEnvBuild";   // the layout belongs to that builder's scene
        try
        {
            StartClient("ardi-admin");
            GameObject pump = null;
            // Waits until the pump exists and has its relationship components, not only until the
            // object appears.
            Assert.True(RunUntil(() => (pump = Object.FindObjectsOfType<Identity>().FirstOrDefault(i => i.Name == "Pump P-1")?.gameObject) != null
                && pump.GetComponent<RelatedTo>() != null, 20), "not built");
            RunUntil(() => false, 0.5);
            // Asset id 3 is the pump, as in the chain test above.
            DataCore.GetCore().GetComponent<DynamicLayoutManager>().FocusOn(3, "Pipe");   // as ChangeRelInteraction / FocusOnDynamic do
            // Sixty frames, two seconds at 1/30 s, for the layout to settle.
            Frames(60);
            Vector3 p = pump.transform.position;
            Assert.True((p - DataCore.GetCore().GetComponent<DynamicLayoutManager>().Centerpiece.transform.position).magnitude < 0.5f, "pump not in the middle: " + p);
            float[] d = pump.GetComponents<RelatedTo>().Select(r => (r.Target.transform.position - p).magnitude).ToArray();
            // The pump has two relationships, and each related asset must end between 1 and 20
            // units away.
            Assert.Equal(2, d.Length);
            Assert.All(d, x => Assert.InRange(x, 1f, 20f));
            Assert.Contains(InputHost.LastFrameGUI, g => g.text == "Pump P-1");
        }
        finally { StartScene.Builder = "OptimisedEnvBuild"; }
    }

    [Fact]
    public void SearchIndexFollowsARebuildAndFlowRunsFromTheFeedingSide()
    {
        GameObject Base = Built();
        GameObject tankA = Asset(Base, "Tank A"), pump = Asset(Base, "Pump P-1");
        // site link Tank A → Pump: the feeding side holds the forward half, each half knows the other
        RelatedTo aToPump = tankA.GetComponents<RelatedTo>().Single(r => r.Target == pump);
        // Tank A feeds the pump, so its half is the forward one and the pump's half is not.
        Assert.True(aToPump.Forwards);
        Assert.False(aToPump.OppositeSide.Forwards);
        Assert.Same(aToPump, aToPump.OppositeSide.OppositeSide);

        GameObject before = SearchIndex.Search("tank a").Single().GO;
        // The count is taken before the reload, so the wait below can detect one new "Ready for
        // display" line.
        int ready = log.Count(l => l.StartsWith("Ready for display"));
        DataCore.GetCore().GetComponent<OptimisedEnvBuild>().ReloadAround("1", "Sample Plant");   // a "modelchange", OpenChildren
        Assert.True(RunUntil(() => log.Count(l => l.StartsWith("Ready for display")) > ready, 20), "not rebuilt");
        Frames(3);
        GameObject after = SearchIndex.Search("tank a").Single().GO;
        // The lookup must now return the rebuilt, active object, not the one found before the
        // reload.
        Assert.True(after != null && after != before && after.activeInHierarchy, "index still holds the old build");
    }
}
