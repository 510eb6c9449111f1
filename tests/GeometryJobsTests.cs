using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Slicing;
using Xunit;

// Geometry jobs beyond the loaders: FBX keyframes through Laminator, the voxel surface from a .3dd file,
// the plane cut of ModelSlice and StretchModel, and the links drawn between points.
public class GeometryJobsTests
{
    /// <summary>
    /// The sharedMesh of g's MeshFilter, which the component under test builds or replaces.
    /// </summary>
    static Mesh MeshOf(GameObject g) { return g.GetComponent<MeshFilter>().sharedMesh; }
    /// <summary>
    /// The triangles array holds three indices per triangle.
    /// </summary>
    static int Tris(Mesh m) { return m.triangles.Length / 3; }

    [Fact]
    public void FbxTakeKeyframesDriveTheChildThroughLaminator()
    {
        EngineHost.Reset();
        GameObject top = FBXCreator.CreateFromText(File.ReadAllText(GeometryTests.Data("swing.fbx")));
        Transform arm = top.transform.Find("Arm");
        Laminator lam = top.GetComponent<Laminator>();
        Assert.NotNull(lam);
        Assert.Equal(1f, lam.anim.TotalTime);
        // A one-key channel (T/Y) is skipped; T/X and S/Z (FBX z = y here) are kept.
        Assert.Equal(2, lam.anim.Channels.Length);

        // One frame before Speed is set: the arm is at the first key, x 0.
        EngineHost.Step(1 / 30f);
        Assert.Equal(0f, arm.localPosition.x, 3);
        lam.Speed = 1f;  // whole take in one second
        EngineHost.Step(0.25f);
        EngineHost.Step(0.25f);
        // Two quarter-second steps at Speed 1 over a 1 s take give about 0.5. The band allows for
        // frame timing.
        Assert.InRange(lam.Perc, 0.45f, 0.55f);
        // Translation runs from 0 to 4 over the take. At Perc 0.5, x is 2.
        Assert.Equal(lam.Perc * 4, arm.localPosition.x, 3);        // TranslationApplier
        // Scale runs from 1 to 3. At Perc 0.5, y is 1 + 0.5 × 2 = 2.
        Assert.Equal(1 + lam.Perc * 2, arm.localScale.y, 3);       // ScaleApplier
        // A further 1 s overruns the take by about half, to check the clamp at the end.
        for (int i = 0; i < 4; i++) EngineHost.Step(0.25f);
        // Not looping: stops on the last key.
        Assert.Equal(1f, lam.Perc);
        // Reaching the end without Loop also sets Speed to 0, not just Perc.
        Assert.Equal(0f, lam.Speed);
        Assert.Equal(4f, arm.localPosition.x, 3);
        Assert.Equal(3f, arm.localScale.y, 3);
    }

    [Fact]
    public void RotationKeysTurnTheTargetAndLoop()
    {
        EngineHost.Reset();
        var g = new GameObject("Valve");
        var b = new Lamination.LanimBuilder();
        Lamination.ChannelBuilder ch = b.AddChannel("Rotate:Y");
        ch.Keyframes.Add(0f, 0f);
        ch.Keyframes.Add(2f, 90f);
        Lamination anim = b.Create();
        var lam = g.AddComponent<Laminator>();
        lam.anim = anim;
        lam.Loop = true;
        // Start the component before Perc is set by hand.
        EngineHost.Step(1 / 30f);
        lam.Perc = 0.5f;
        EngineHost.Step(0.001f);
        // Perc 0.5 of the 0 to 90 key span gives 45°. The 0.001 s step only applies it.
        Assert.Equal(45f, g.transform.localEulerAngles.y, 1);     // RotationApplier
        lam.Speed = 2f;   // runs past the end and wraps to the start
        EngineHost.Step(0.6f);
        // Exactly 0, so the overshoot past the end is not carried into the next loop.
        Assert.Equal(0f, lam.Perc);
    }

    [Fact]
    public void VoxelFileBuildsSurfaceAndHidingAValueRedraws()
    {
        EngineHost.Reset();
        // .3dd: width, height, depth, then one value a line, x outermost, z innermost.
        string dir = Path.Combine(Application.dataPath, "data");
        Directory.CreateDirectory(dir);
        // Width 2, height 1, depth 1, then values 1 (Steel) and 2 (Slag) along x.
        File.WriteAllText(Path.Combine(dir, "output.3dd"), "2\n1\n1\n1\n2\n");
        var g = new GameObject("Voxels");
        VoxData data = g.AddComponent<VoxData>();
        VoxelDisplay disp = g.AddComponent<VoxelDisplay>();
        // Value 0 is hidden, so empty cells add no faces.
        disp.Settings = new[] {
            new VoxelDisplaySettings { Name = "Empty", Value = 0, Visible = false },
            new VoxelDisplaySettings { Name = "Steel", Value = 1, Visible = true, Colour = new Color32(200, 200, 200, 255) },
            new VoxelDisplaySettings { Name = "Slag", Value = 2, Visible = true, Colour = new Color32(90, 60, 30, 255) },
        };
        VoxRenderer vr = g.AddComponent<VoxRenderer>();
        vr.VoxelData = data;
        vr.Display = disp;
        EngineHost.Step(1 / 30f);

        Assert.Equal(2, data.Width);
        Mesh m = MeshOf(g.transform.Find("Voxel Mesh Segment #1").gameObject);
        // Two opaque cubes side by side: the shared face is not drawn, 10 faces.
        Assert.Equal(40, m.vertexCount);
        Assert.Equal(20, Tris(m));
        // A 2-wide grid scaled by 1/2 is 1 wide.
        Assert.Equal(1f, m.bounds.size.x, 3);   // scaled by 1 / largest side

        disp.Settings[2].Visible = false;
        // Editing Settings alone is not shown to redraw. ForceUpdate and a frame are both used.
        disp.ForceUpdate();
        EngineHost.Step(1 / 30f);
        // Only one segment object remains after the rebuild.
        Assert.Equal(1, g.transform.childCount);
        m = MeshOf(g.transform.GetChild(0).gameObject);
        // 6 × 4 = 24 vertices, 6 × 2 = 12 triangles.
        Assert.Equal(24, m.vertexCount);        // one cube left, all six faces
        Assert.Equal(12, Tris(m));
    }

    [Fact]
    public void ModelSliceCutsACubeAtThePlane()
    {
        EngineHost.Reset();
        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // The primitive cube spans -0.5 to 0.5. Percentage 0.5 along up puts the plane at y 0.
        var slice = new ModelSlice { mesh = MeshOf(cube), Percentage = 0.5f, Axis = Vector3.up };

        Mesh top = MeshOf(slice.GetPart(false));
        // Top face kept (2), each side face cut into 3 triangles, bottom dropped.
        Assert.Equal(14, Tris(top));
        Assert.Equal(28, top.vertexCount);
        Assert.Equal(0f, top.bounds.min.y, 3);
        Assert.Equal(0.5f, top.bounds.max.y, 3);
        Assert.Equal(1f, top.bounds.size.x, 3);

        Mesh bottom = MeshOf(slice.GetPart(true));
        // The cut is at mid-height, so the lower part mirrors the upper: 14 triangles.
        Assert.Equal(14, Tris(bottom));
        Assert.Equal(-0.5f, bottom.bounds.min.y, 3);
        Assert.Equal(0f, bottom.bounds.max.y, 3);

        Outline o = slice.GetOutline();
        Assert.NotEmpty(o.Vectors);
        // Every outline point lies in the cutting plane.
        foreach (Vector3 v in o.Vectors) Assert.Equal(0f, v.y, 3);

        // a sphere's equator lies on the default cut: each outline edge joins two outline points
        o = new ModelSlice { mesh = MeshOf(GameObject.CreatePrimitive(PrimitiveType.Sphere)), Percentage = 0.5f, Axis = Vector3.up }.GetOutline();
        // Edge ends are indices into Vectors. Here, ring vertices lie exactly on the plane instead
        // of on either side of it.
        Assert.All(o.Edges, e => Assert.True(e.x >= 0 && e.y >= 0, "edge " + e));
    }

    [Fact]
    public void StretchModelSplitsAndSpansItsPoints()
    {
        EngineHost.Reset();
        var g = GameObject.CreatePrimitive(PrimitiveType.Cube);
        g.name = "Duct";
        var sm = g.AddComponent<StretchModel>();
        sm.Axis = new Vector3(0, 0, 1);
        sm.StretchPoints = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(0, 0, 6) };
        EngineHost.Step(1 / 30f);

        Transform front = g.transform.Find("Front"), back = g.transform.Find("Back");
        // Front goes to the far point along Axis (z 6), Back to the near one (z 0).
        Assert.Equal(new Vector3(0, 0, 6), front.position);
        Assert.Equal(new Vector3(0, 0, 0), back.position);
        Bounds mid = MeshOf(g).bounds;
        // Points 6 apart along z give a middle section about 6 long.
        Assert.InRange(mid.size.z, 5.9f, 6.1f);   // the middle section fills the gap
        // The rebuilt mesh keeps one UV per vertex.
        Assert.Equal(MeshOf(g).vertexCount, MeshOf(g).uv.Length);
    }

    [Fact]
    public void LinksFollowTheirEnds()
    {
        EngineHost.Reset();
        var frame = new GameObject("Frame");
        var a = new GameObject("A"); a.transform.parent = frame.transform;
        var b = new GameObject("B"); b.transform.parent = frame.transform;
        b.transform.position = new Vector3(0, 0, 5);
        var rod = GameObject.CreatePrimitive(PrimitiveType.Cube);
        var lp = rod.AddComponent<LinkPoints>();
        lp.Origin = a; lp.Target = b;
        EngineHost.Step(1 / 30f);
        // Scale z equals the A to B distance, 5, and forward points from A to B.
        Assert.Equal(5f, rod.transform.localScale.z, 3);
        Assert.Equal(1f, rod.transform.forward.z, 3);

        b.transform.position = new Vector3(3, 0, 4);
        EngineHost.Step(1 / 30f);
        Assert.Equal(5f, rod.transform.localScale.z, 3);
        // (3, 0, 4) is also 5 away. Forward is (0.6, 0, 0.8).
        Assert.Equal(0.6f, rod.transform.forward.x, 3);

        var cable = new GameObject("Cable").AddComponent<CosmeticLinks>();
        cable.Points = new List<Vector3> { Vector3.zero, new Vector3(0, 0, 4), new Vector3(4, 0, 4) };
        EngineHost.Step(1 / 30f);
        Bounds cb = MeshOf(cable.gameObject).bounds;
        // The path's far corner is at z 4 and x 4. The bands leave room for the tube radius.
        Assert.InRange(cb.max.z, 3.9f, 4.6f);
        Assert.InRange(cb.max.x, 3.9f, 4.1f);
        Assert.InRange(cb.size.y, 0.8f, 1.1f);   // the 1 m diameter
    }
}
