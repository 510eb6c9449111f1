using System;
using System.IO;
using System.Text;
using UnityEngine;
using PipeSystem;
using Xunit;

// Geometry and importers: OBJ, PLY, FBX, SVG files to meshes; AdvancedLOD level switch and hide rules; pipe tube over control points.
public class GeometryTests
{
    // The small input files kept in tests/data.
    internal static string Data(string name)
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "data", name)))
            dir = dir.Parent;
        return Path.Combine(dir.FullName, "data", name);
    }

    static Mesh MeshOf(GameObject g) { return g.GetComponent<MeshFilter>().sharedMesh; }
    static int Tris(Mesh m) { return m.triangles.Length / 3; }

    [Fact]
    public void ObjTextBuildsOneMeshPerGroupWithUVsAndNormals()
    {
        EngineHost.Reset();
        GameObject top = OBJCreator.CreateFromText(File.ReadAllText(Data("two_parts.obj")), "plant");

        Assert.Equal("Top", top.name);
        Assert.Equal(4, MeshOf(top).vertexCount);
        Assert.Equal(2, Tris(MeshOf(top)));
        // The second group hangs under the first; its relative index (-1) is its own last vertex.
        Transform side = top.transform.Find("Side");
        Assert.Equal(4, MeshOf(side.gameObject).vertexCount);
        Assert.Equal(2, Tris(MeshOf(side.gameObject)));
        // OBJ z-up becomes y-up; UVs and normals come from the vt/vn lines.
        Mesh m = MeshOf(top);
        Assert.Equal(new Vector3(1, 0, 1), m.vertices[m.triangles[1]]);
        Assert.Equal(new Vector2(1, 1), m.uv[m.triangles[1]]);
        Assert.Equal(Vector3.up, m.normals[0]);
    }

    [Fact]
    public void PlyFileBuildsMeshAndVertexMap()
    {
        EngineHost.Reset();
        GameObject g = PLYImport.ImportPLYFile(File.ReadAllText(Data("square.ply")));

        Mesh m = MeshOf(g);
        Assert.Equal(4, m.vertexCount);
        Assert.Equal(2, Tris(m));
        Assert.Equal(Vector3.up, m.normals[0]);   // y and z swap as the positions do
        // Each file vertex maps to its place in the built mesh, for the display-mode vertex maps.
        var maps = g.GetComponent<DisplayModeVertexMaps>();
        Assert.Single(maps.VertexMaps);
        Assert.Equal(new[] { 0, 1, 2, 3 }, maps.VertexMaps[0].Mapping);
    }

    [Fact]
    public void MalformedPlyTakesTheErrorPath()
    {
        EngineHost.Reset();
        // Header counts larger than the body.
        Assert.Null(PLYImport.ImportPLYFile(File.ReadAllText(Data("short.ply"))));
        // Not a PLY file at all; binary PLY.
        Assert.Null(PLYImport.ImportPLYFile("solid cube\nfacet normal 0 0 1\n"));
        Assert.Null(PLYImport.ImportPLYFile("ply\nformat binary_little_endian 1.0\nend_header\n"));
        // A quad face: only triangles are read.
        string quad = File.ReadAllText(Data("square.ply")).Replace("element face 2", "element face 1")
            .Replace("3 0 1 2\n3 0 2 3", "4 0 1 2 3");
        Assert.Null(PLYImport.ImportPLYFile(quad));
        // A face pointing past the vertex list.
        string bad = File.ReadAllText(Data("square.ply")).Replace("3 0 2 3", "3 0 2 9");
        Assert.Null(PLYImport.ImportPLYFile(bad));
    }

    [Fact]
    public void OlderPlyLoaderReadsTheSameFile()
    {
        EngineHost.Reset();
        var host = new GameObject("PLY");
        host.AddComponent<importPLY>();
        EngineHost.Step(1 / 30f);

        GameObject g = importPLY.GetMesh(File.ReadAllBytes(Data("square.ply")));
        MeshFilter mf = g.GetComponentInChildren<MeshFilter>();
        Assert.Equal(6, mf.sharedMesh.vertexCount);  // this loader gives each triangle corner its own vertex
        Assert.Equal(2, Tris(mf.sharedMesh));
    }

    [Fact]
    public void AsciiFbxBuildsNodesAndMeshes()
    {
        EngineHost.Reset();
        GameObject plate = FBXCreator.CreateFromText(File.ReadAllText(Data("box.fbx")));

        Assert.Equal("Plate", plate.name);
        Assert.Equal(4, MeshOf(plate).vertexCount);
        Assert.Equal(2, Tris(MeshOf(plate)));  // two triangles sharing an edge
        Transform fin = plate.transform.Find("Fin");
        Assert.NotNull(fin);
        Assert.Equal(3, MeshOf(fin.gameObject).vertexCount);
        Assert.Equal(1, Tris(MeshOf(fin.gameObject)));
        Assert.Equal(new Vector3(0, 2, 0), fin.localPosition);  // FBX z-up translation
    }

    [Fact]
    public void BinaryFbx74And75BuildTheSameNodesAndMeshes()
    {
        EngineHost.Reset();
        // FBX 7.4 binary (32-bit record offsets): Geometry/Model objects joined by C connections,
        // Plate's vertices zlib-compressed, Fin's raw. plate_bin75.fbx is the same file as 7.5 (64-bit offsets).
        foreach (string file in new[] { "plate_bin.fbx", "plate_bin75.fbx" })
        {
            GameObject plate = FBXCreator.CreateFromBinaryFile(Data(file));
            Assert.Equal("Plate", plate.name);
            Assert.Equal(4, MeshOf(plate).vertexCount);
            Assert.Equal(2, Tris(MeshOf(plate)));
            Transform fin = plate.transform.Find("Fin");
            Assert.Equal(3, MeshOf(fin.gameObject).vertexCount);
            Assert.Equal(1, Tris(MeshOf(fin.gameObject)));
            Assert.Equal(new Vector3(0, 2, 0), fin.localPosition);
        }
        // An ASCII file is not taken as binary.
        Assert.Null(FBXCreator.CreateFromBinaryFile(Data("box.fbx")));
    }

    [Fact]
    public void SvgFileBuildsFlatMeshAndTextLabels()
    {
        EngineHost.Reset();
        var g = new GameObject("Plan");
        g.AddComponent<SVGToMesh>().FileName = Data("plan.svg");
        EngineHost.Step(1 / 30f);

        Mesh m = MeshOf(g);
        Assert.Equal(8, m.vertexCount);        // line strip 4 + filled path 4
        Assert.Equal(4, Tris(m));
        foreach (Vector3 v in m.vertices) Assert.Equal(0, v.y);
        TextMesh label = g.transform.Find("SVG Text").GetComponent<TextMesh>();
        Assert.Equal("Tank A", label.text);

        // fill/stroke in a style attribute, a trailing space in points and a one-angle rotate, as exported files have them
        var g2 = new GameObject("Plan2");
        new SVGMesh().FromText(g2, "<svg><polyline points=\"0,0 10,0 \" style=\"stroke: rgba(255,0,0,1)\"/>"
            + "<ellipse cx=\"0\" cy=\"0\" rx=\"2\" ry=\"1\" transform=\"rotate(30)\" stroke=\"rgba(0,0,255,1)\"/></svg>");
        Assert.Equal(new Color(1, 0, 0, 1), MeshOf(g2).colors[0]);
    }

    // a fresh scene with the main camera and the LOD system
    static GameObject CameraWithLod()
    {
        EngineHost.Reset();
        var cam = new GameObject("Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        new GameObject("LOD").AddComponent<AdvancedLOD>();
        return cam;
    }

    [Fact]
    public void CameraMoveSwitchesAdvancedLodLevel()
    {
        var cam = CameraWithLod();
        EngineHost.Step(1 / 30f);

        var pump = GameObject.CreatePrimitive(PrimitiveType.Cube);
        pump.name = "Pump";
        Mesh detailed = MeshOf(pump);
        var low = GameObject.CreatePrimitive(PrimitiveType.Quad);
        low.name = "LOD_1";
        low.transform.parent = pump.transform;
        Mesh coarse = MeshOf(low);
        pump.AddComponent<LODTree>();
        cam.transform.position = new Vector3(0, 0, -2);
        EngineHost.Step(1 / 30f);
        EngineHost.Step(1 / 30f);
        Assert.Same(detailed, MeshOf(pump));

        cam.transform.position = new Vector3(0, 0, -100);
        EngineHost.Step(1 / 30f);
        Assert.Same(coarse, MeshOf(pump));

        cam.transform.position = new Vector3(0, 0, -2);
        EngineHost.Step(1 / 30f);
        Assert.Same(detailed, MeshOf(pump));
    }

    [Fact]
    public void LodHideSpecifiedPlacedByTheInspectorRegistersItsObjects()
    {
        // placed and given its list with the player's add/set; ObjectsToExcept left empty, as the inspector leaves it
        var cam = CameraWithLod();
        var tank = GameObject.CreatePrimitive(PrimitiveType.Cube);
        tank.name = "Tank";
        foreach (string n in new[] { "Gauge", "Valve" }) GameObject.CreatePrimitive(PrimitiveType.Cube).name = n;
        Program.Run("add Tank LODHideSpecified");
        Program.Run("set Tank LODHideSpecified.ObjectsToHide Gauge,Valve");
        EngineHost.Step(1 / 30f);
        Assert.Null(tank.GetComponent<LODHideSpecified>());   // done: it removes itself
        foreach (string n in new[] { "Gauge", "Valve" })
            Assert.Contains("Hide ( hidecontents )", UnityEngine.Object.FindObjectOfType<AdvancedLOD>().GetSummary(GameObject.Find(n)));
    }

    [Fact]
    public void PipeTubeFollowsItsControlPoints()
    {
        EngineHost.Reset();
        var pipeGo = new GameObject("Pipe");
        pipeGo.AddComponent<MeshFilter>();
        pipeGo.AddComponent<MeshRenderer>();
        var pipe = pipeGo.AddComponent<PipeSystem_Superpipe>();
        var a = new GameObject("A").AddComponent<PipeSystem_SuperpipeElement>();
        var b = new GameObject("B").AddComponent<PipeSystem_SuperpipeElement>();
        b.transform.position = new Vector3(0, 0, 10);
        a.Pipe = pipe; b.Pipe = pipe;
        a.Children = new System.Collections.Generic.List<GameObject> { b.gameObject };
        pipe.SuperBaseElement = a;
        EngineHost.Step(1 / 30f);

        Bounds before = MeshOf(pipeGo).bounds;
        Assert.Equal(10, before.max.z, 2);
        Assert.Equal(6 * pipe.Faces, Tris(MeshOf(pipeGo)));   // two rings of the tube, a cap at each end

        b.transform.position = new Vector3(0, 5, 20);
        EngineHost.Step(1 / 30f);
        EngineHost.Step(1 / 30f);
        Bounds after = MeshOf(pipeGo).bounds;
        Assert.InRange(after.max.z, 19.5f, 20.5f);
        Assert.True(after.max.y > 4.5f);
        Assert.Equal(Math.Sqrt(425), pipe.Lengths[0].ToDistance, 2);
    }
}
