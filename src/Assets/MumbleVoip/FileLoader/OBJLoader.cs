/*
 * Builds a Unity GameObject hierarchy from Wavefront OBJ text. OBJFile reads the text line by line
 * into flat lists of vertices, UVs, normals, faces, objects and anchors; each object records where
 * its vertices and faces begin, and vertex, UV and normal indices stay 1-based until a mesh is
 * built. OBJCreator.CreateFromText then walks the objects, gives each its slice of faces, and has
 * PartialLoad turn that slice into one or more meshes, each cut off after just over 64000
 * vertices. TangentSolver adds tangents to each mesh once its normals exist. The first object
 * becomes the root, and later objects and the anchor markers are parented to it.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

public class OBJCreator
{
    /// <summary>
    /// Parses Txt, optionally mirrors it with InvertYAxis before any mesh is built, and makes one
    /// GameObject per parsed object. Returns the first object's GameObject as the root, or null
    /// when the text produced no object (no "o" line and no "v" line).
    /// </summary>
    public static GameObject CreateFromText(string Txt, string Name, bool InvertYAxis = false)
    {
        OBJFile F = new OBJFile();
        F.LoadFromText(Txt);
        if (InvertYAxis)
        {
            F.InvertYAxis();
        }
        GameObject BaseObj = null;
        //start loading
        GameObject ReturnThis = null;
        int CurObjee = -1;
        foreach (var _object in F.Objects)
        {
            CurObjee++;
            // An object's faces run from its StartingTri up to the next object's StartingTri, or
            // to the end of Faces for the last object. For example, objects starting at faces 0
            // and 40 in a 100-face file get counts 40 and 60. An object whose only face became an
            // anchor gets a count of 0 and stays an empty GameObject.
            int FCount = F.Faces.Count - _object.StartingTri;
            int VCount = F.Verticies.Count - _object.StartingVert;
            if (F.Objects.Count > (CurObjee + 1))
            {
                FCount = F.Objects[CurObjee + 1].StartingTri - _object.StartingTri;
            }
            GameObject NewBase = new GameObject();
            NewBase.name = _object.Name;
            NewBase.transform.position = new Vector3(0, 0, 0);
            NewBase.transform.localScale = new Vector3(1, 1, 1);
            if (FCount > 0)
            {
                int EndFace = _object.StartingTri + FCount;
                // PartialLoad returns the index of the first face it did not write. While that is
                // short of EndFace, the remaining faces go into child GameObjects with the same
                // name. For example, faces 100 to 300 that stop at 250 continue with
                // PartialLoad(..., 250, 50); FCount stays above 0 here, so the "0 means to the
                // end" case of PartialLoad is never triggered.
                int NextFace = PartialLoad(ref NewBase, ref F, _object.StartingTri, FCount);
                while (NextFace < EndFace)
                {
                    GameObject ExtraPart = new GameObject();
                    ExtraPart.name = _object.Name;
                    ExtraPart.transform.SetParent(NewBase.transform, false);
                    NextFace = PartialLoad(ref ExtraPart, ref F, NextFace, EndFace - NextFace);
                }
            }
            // The first object stays at the origin as the root. Every later one is parented to it
            // and then has its local position reset to zero.
            if (BaseObj == null)
            {
                BaseObj = NewBase;
            }
            else
            {
                NewBase.transform.SetParent(BaseObj.transform);
                NewBase.transform.localPosition = Vector3.zero;
            }
        }

        

        //create anchor junk
        foreach (var anchor in F.Anchors)
        {
            // Each anchor becomes an empty child of the root, placed at its triangle's centroid,
            // facing along its direction and scaled uniformly by its radius. ToVec3 swaps y and z
            // for both values. The rotation is set in world space, which equals local space
            // because the root's rotation is never changed from identity.
            GameObject Anchor_GO = new GameObject();
            Anchor_GO.transform.parent = BaseObj.transform;
            Anchor_GO.transform.localPosition = anchor.Position.ToVec3();
            Anchor_GO.name = anchor.Name;
            Anchor_GO.transform.rotation = Quaternion.LookRotation(anchor.Direction.ToVec3());
            Anchor_GO.transform.localScale = new Vector3(anchor.Radius, anchor.Radius, anchor.Radius);
        }
        if (BaseObj != null)
        {
            ReturnThis = BaseObj;
        }
        return ReturnThis;
    }













    /// <summary>
    /// Builds one mesh on GO from only the faces whose ObjectID equals ObjectNo, with no vertex
    /// cap. A smooth face reuses an earlier output vertex made from the same position index when
    /// its UV is equal. Normal and colour are not compared, so the reused vertex keeps the normal
    /// and colour of its first use. Tangents come from Unity's RecalculateTangents rather than
    /// TangentSolver.
    /// </summary>
    static void SimpleLoad(ref GameObject GO, ref OBJFile Fl, int ObjectNo = 0)
    {
        MeshFilter MF = GO.AddComponent<MeshFilter>();
        MeshRenderer MR = GO.AddComponent<MeshRenderer>();
        Mesh NewMesh = new Mesh();
        NewMesh.name = "Dynamically Created Mesh";

        List<Vector3> newVerts = new List<Vector3>();
        List<Vector2> newUVs = new List<Vector2>();
        List<Vector3> newNormals = new List<Vector3>();
        List<Color32> newColours = new List<Color32>();

        bool UseCustomNormals = false;
        bool LoadTextureUV = false;
        bool UsesColours = false;

        if (Fl.UsesColours == true)
        {
            UsesColours = true;
        }

        if (Fl.UVs.Count > 0)
        {
            LoadTextureUV = true;
        }
        if (Fl.Normals.Count > 0)
        {
            UseCustomNormals = true;
        }

        // Maps a 1-based position index to every output vertex index created from it; this is the
        // candidate list for sharing.
        Dictionary<int, List<int>> VertTable = new Dictionary<int, List<int>>();
        int maxindex = 0;
        List<int> newFaces = new List<int>();

        for (int i = 0; i < Fl.Faces.Count; i++)
        {
            //only if it matches...
            if (Fl.Faces[i].ObjectID != ObjectNo)
            {
                continue;
            }
            //A
            int VInd1 = Fl.Faces[i].a;
            int Foundit = -1;

            // File indices are 1-based, hence the -1. A UV index of 0 means the corner has none.
            // The colour is read once per face and applied to all three corners.
            Vector3 V3 = Fl.Verticies[Fl.Faces[i].a - 1].ToVec3();
            Vector2 VTT = Vector2.zero;
            if (LoadTextureUV)
            {
                if (Fl.Faces[i].auv != 0)
                {
                    VTT = Fl.UVs[Fl.Faces[i].auv - 1].ToVec2();
                }
            }
            Vector3 VTN = Vector3.zero;
            Color32 RGB = new Color32(255, 255, 255, 255);
            if (UseCustomNormals)
            {
                VTN = Fl.Normals[Fl.Faces[i].anm - 1].ToVec3();
            }
            if (UsesColours)
            {
                RGB = new Color32((byte)Fl.Faces[i].cr, (byte)Fl.Faces[i].cg, (byte)Fl.Faces[i].cb, 255);
            }

            Foundit = -1;
            if (Fl.Faces[i].Smooth)
            {
                if (VertTable.ContainsKey(VInd1))
                {
                    //Look for a matching vertex
                    if (VertTable[VInd1].Count > 0)
                    {
                        // The loop does not stop at a match, so the last match wins; every
                        // candidate has the same position index and UV.
                        for (int d = 0; d < VertTable[VInd1].Count; d++)
                        {
                            if (newUVs[VertTable[VInd1][d]] == VTT)
                            {
                                Foundit = VertTable[VInd1][d];
                            }
                        }
                    }
                }
            }

            if (Foundit == -1)
            {
                newVerts.Add(V3);
                newUVs.Add(VTT);
                if (UseCustomNormals)
                {
                    newNormals.Add(VTN);
                }
                if (UsesColours)
                {
                    newColours.Add(RGB);
                }
                Foundit = newVerts.Count - 1;
                if (!VertTable.ContainsKey(VInd1))
                {
                    VertTable.Add(VInd1, new List<int>());
                }
                VertTable[VInd1].Add(Foundit);
                
            }
            newFaces.Add(Foundit);

            Foundit = -1;

            //B
            VInd1 = Fl.Faces[i].c;

            V3 = Fl.Verticies[Fl.Faces[i].c - 1].ToVec3();
            if (LoadTextureUV)
            {
                if (Fl.Faces[i].cuv != 0)
                {
                    VTT = Fl.UVs[Fl.Faces[i].cuv - 1].ToVec2();
                }
            }
            if (UseCustomNormals)
            {
                VTN = Fl.Normals[Fl.Faces[i].cnm - 1].ToVec3();
            }
            Foundit = -1;
            if (Fl.Faces[i].Smooth)
            {
                if (VertTable.ContainsKey(VInd1))
                {
                    //Look for a matching vertex
                    if (VertTable[VInd1].Count > 0)
                    {
                        for (int d = 0; d < VertTable[VInd1].Count; d++)
                        {
                            if (newUVs[VertTable[VInd1][d]] == VTT)
                            {
                                Foundit = VertTable[VInd1][d];
                            }
                        }
                    }
                }
            }

            if (Foundit == -1)
            {
                newVerts.Add(V3);
                newUVs.Add(VTT);
                if (UseCustomNormals)
                {
                    newNormals.Add(VTN);
                }
                if (UsesColours)
                {
                    newColours.Add(RGB);
                }

                Foundit = newVerts.Count - 1;
                if (!VertTable.ContainsKey(VInd1))
                {
                    VertTable.Add(VInd1, new List<int>());
                }
                VertTable[VInd1].Add(Foundit);
            }
            newFaces.Add(Foundit);
            Foundit = -1;

            //C
            VInd1 = Fl.Faces[i].b;

            V3 = Fl.Verticies[Fl.Faces[i].b - 1].ToVec3();
            if (LoadTextureUV)
            {
                if (Fl.Faces[i].buv != 0)
                {
                    VTT = Fl.UVs[Fl.Faces[i].buv - 1].ToVec2();
                }
            }
            if (UseCustomNormals)
            {
                VTN = Fl.Normals[Fl.Faces[i].bnm - 1].ToVec3();
            }

            Foundit = -1;
            if (Fl.Faces[i].Smooth)
            {
                if (VertTable.ContainsKey(VInd1))
                {
                    //Look for a matching vertex
                    if (VertTable[VInd1].Count > 0)
                    {
                        for (int d = 0; d < VertTable[VInd1].Count; d++)
                        {
                            if (newUVs[VertTable[VInd1][d]] == VTT)
                            {
                                Foundit = VertTable[VInd1][d];
                            }
                        }
                    }
                }
            }

            if (Foundit == -1)
            {
                newVerts.Add(V3);
                newUVs.Add(VTT);
                if (UseCustomNormals)
                {
                    newNormals.Add(VTN);
                }
                if (UsesColours)
                {
                    newColours.Add(RGB);
                }

                Foundit = newVerts.Count - 1;
                if (!VertTable.ContainsKey(VInd1))
                {
                    VertTable.Add(VInd1, new List<int>());
                }
                VertTable[VInd1].Add(Foundit);
            }
            newFaces.Add(Foundit);
        }

        foreach(int j in newFaces)
        {
            if (j > maxindex)
            {
                maxindex = j;
            }
        }

        NewMesh.vertices = newVerts.ToArray();
        // newUVs gets one entry per output vertex (zero when the corner has no UV), so uv is set
        // whenever there are vertices.
        if (newUVs.Count > 0)
        {
            NewMesh.uv = newUVs.ToArray();
        }
        if (newNormals.Count > 0)
        {
            NewMesh.normals = newNormals.ToArray();
        }
        if (newColours.Count > 0)
        {
            NewMesh.colors32 = newColours.ToArray();
        }
        NewMesh.SetTriangles(newFaces.ToArray(), 0);
        NewMesh.RecalculateBounds();
        // Normals are recalculated only when the file supplied none, and only after SetTriangles,
        // because Unity derives them from the triangles.
        if (newNormals.Count == 0)
        {
            UnityEngine.Debug.Log("Recalculating Normals!");
            NewMesh.RecalculateNormals();
        }
        NewMesh.RecalculateTangents();
        MF.sharedMesh = NewMesh;
    }



    



    /// <summary>
    /// Builds one mesh on GO from consecutive faces starting at SFace, covering up to FCount faces
    /// (0 means through the last face), and returns the index of the first face not written. It
    /// ignores ObjectID and relies on the caller's face range. It stops early once the mesh passes
    /// 64000 vertices.
    /// </summary>
    static int PartialLoad(ref GameObject GO, ref OBJFile Fl, int SFace, int FCount = 0)
    {
        if (FCount == 0)
        {
            FCount = Fl.Faces.Count - SFace;
        }
        MeshFilter MF = GO.AddComponent<MeshFilter>();
        MeshRenderer MR = GO.AddComponent<MeshRenderer>();
        Mesh NewMesh = new Mesh();
        NewMesh.name = "Dynamically Created Mesh";

        List<Vector3> newVerts = new List<Vector3>();
        List<Vector2> newUVs = new List<Vector2>();
        List<Vector3> newNormals = new List<Vector3>();
        List<Color32> newColours = new List<Color32>();

        bool UseCustomNormals = false;
        bool LoadTextureUV = false;
        bool UsesColours = false;

        if (Fl.UVs.Count > 0)
        {
            LoadTextureUV = true;
        }
        if (Fl.Normals.Count > 0)
        {
            UseCustomNormals = true;
        }
        if (Fl.UsesColours == true)
        {
            UsesColours = true;
        }

        // Output vertices are shared only when the position index, UV index, normal index and face
        // colour all match. For example, corner 5/2/7 on a white face gives the key
        // 5/2/7/255/255/255, so every 5/2/7 corner on a white face reuses one vertex, while a
        // 5/3/7 corner gets a new one.
        Dictionary<string, int> VertTable = new Dictionary<string, int>();
        int maxindex = 0;
        List<int> newFaces = new List<int>();

        int CurFace = SFace;
        for (; CurFace < (SFace + FCount); CurFace++)
        {
       

                //A
                int VInd1 = Fl.Faces[CurFace].a;
                int Foundit = -1;

                Vector3 V3 = Fl.Verticies[Fl.Faces[CurFace].a - 1].ToVec3();
                Vector2 VTT = Vector2.zero;
                if (LoadTextureUV)
                {
                    if (Fl.Faces[CurFace].auv != 0)
                    {
                        VTT = Fl.UVs[Fl.Faces[CurFace].auv - 1].ToVec2();
                    }
                }
                Vector3 VTN = Vector3.zero;
            // The face colour is read once here and used in the keys and colours of all three
            // corners.
            Color32 RGB = new Color32(255, 255, 255, 255);
                if (UseCustomNormals)
                {
                    VTN = Fl.Normals[Fl.Faces[CurFace].anm - 1].ToVec3();
                }
            if (UsesColours)
            {
                RGB = new Color32((byte)Fl.Faces[CurFace].cr, (byte)Fl.Faces[CurFace].cg, (byte)Fl.Faces[CurFace].cb, 255);
            }

                Foundit = VInd1;
                string VKey = VInd1 + "/" + Fl.Faces[CurFace].auv + "/" + Fl.Faces[CurFace].anm + "/" + RGB.r + "/" + RGB.g + "/" + RGB.b;

                if (!VertTable.ContainsKey(VKey))
                {
                    newVerts.Add(V3);
                    newUVs.Add(VTT);
                    if (UseCustomNormals)
                    {
                        newNormals.Add(VTN);
                    }
                if (UsesColours)
                {
                    newColours.Add(RGB);
                }
                Foundit = newVerts.Count - 1;
                    VertTable.Add(VKey, Foundit);
                }
                else
                {
                    Foundit = VertTable[VKey];
                }
                newFaces.Add(Foundit);

                Foundit = -1;

                //B
                VInd1 = Fl.Faces[CurFace].c;

                V3 = Fl.Verticies[Fl.Faces[CurFace].c - 1].ToVec3();
                if (LoadTextureUV)
                {
                    if (Fl.Faces[CurFace].cuv != 0)
                    {
                        VTT = Fl.UVs[Fl.Faces[CurFace].cuv - 1].ToVec2();
                    }
                }
                if (UseCustomNormals)
                {
                    VTN = Fl.Normals[Fl.Faces[CurFace].cnm - 1].ToVec3();
                }

                Foundit = VInd1;
                VKey = VInd1 + "/" + Fl.Faces[CurFace].cuv + "/" + Fl.Faces[CurFace].cnm + "/" + RGB.r + "/" + RGB.g + "/" + RGB.b;

                if (!VertTable.ContainsKey(VKey))
                {
                    newVerts.Add(V3);
                    newUVs.Add(VTT);
                    if (UseCustomNormals)
                    {
                        newNormals.Add(VTN);
                    }
                if (UsesColours)
                {
                    newColours.Add(RGB);
                }
                Foundit = newVerts.Count - 1;
                    VertTable.Add(VKey, Foundit);
                }
                else
                {
                    Foundit = VertTable[VKey];
                }
                newFaces.Add(Foundit);
                Foundit = -1;

                //C
                VInd1 = Fl.Faces[CurFace].b;

                V3 = Fl.Verticies[Fl.Faces[CurFace].b - 1].ToVec3();
                if (LoadTextureUV)
                {
                    if (Fl.Faces[CurFace].buv != 0)
                    {
                        VTT = Fl.UVs[Fl.Faces[CurFace].buv - 1].ToVec2();
                    }
                }
                if (UseCustomNormals)
                {
                    VTN = Fl.Normals[Fl.Faces[CurFace].bnm - 1].ToVec3();
                }

                Foundit = VInd1;
                VKey = VInd1 + "/" + Fl.Faces[CurFace].buv + "/" + Fl.Faces[CurFace].bnm + "/" + RGB.r + "/" + RGB.g + "/" + RGB.b;

                if (!VertTable.ContainsKey(VKey))
                {
                    newVerts.Add(V3);
                    newUVs.Add(VTT);
                    if (UseCustomNormals)
                    {
                        newNormals.Add(VTN);
                    }
                if (UsesColours)
                {
                    newColours.Add(RGB);
                }
                Foundit = newVerts.Count - 1;
                    VertTable.Add(VKey, Foundit);
                }
                else
                {
                    Foundit = VertTable[VKey];
                }
                newFaces.Add(Foundit);


             // This check runs only after a whole triangle, so a mesh holds at most 64003
             // vertices, below the 65535 reach of 16-bit indices. The break skips the loop's own
             // increment, so CurFace is advanced by hand to point past the triangle just written.
             if (newVerts.Count > 64000)
                      {
                      CurFace++;
                      break;
                      }
        }

        foreach (int j in newFaces)
        {
            if (j > maxindex)
            {
                maxindex = j;
            }
        }

        NewMesh.vertices = newVerts.ToArray();
        if (newUVs.Count > 0)
        {
            NewMesh.uv = newUVs.ToArray();
        }
        if (newNormals.Count > 0)
        {
            NewMesh.normals = newNormals.ToArray();
        }
       if (newColours.Count > 0)
        {
            NewMesh.colors32 = newColours.ToArray();
        }
        NewMesh.SetTriangles(newFaces.ToArray(), 0);
        NewMesh.RecalculateBounds();
        if (newNormals.Count == 0)
        {
            UnityEngine.Debug.Log("Recalculating Normals!");
            NewMesh.RecalculateNormals();
        }

        // This must come after the normals step, because TangentSolver reads the mesh's normals
        // and UVs and needs one of each per vertex.
        TangentSolver(ref NewMesh);
        MF.sharedMesh = NewMesh;
        // When no split happens, this is SFace + FCount, which ends CreateFromText's while loop.
        return CurFace;
    }

    /// <summary>
    /// For each triangle, it solves the object-space directions in which u (sdir) and v (tdir)
    /// increase, and adds them to all three corners. For each vertex, it then makes the summed u
    /// direction perpendicular to the normal and sets w to the handedness sign. A vertex used by no
    /// triangle keeps a zero tangent sum.
    /// </summary>
    private static void TangentSolver(ref Mesh theMesh)
    {

        int vertexCount = theMesh.vertexCount;
        Vector3[] vertices = theMesh.vertices;
        Vector3[] normals = theMesh.normals;
        Vector2[] texcoords = theMesh.uv;
        int[] triangles = theMesh.triangles;
        int triangleCount = triangles.Length / 3;

        Vector4[] tangents = new Vector4[vertexCount];
        Vector3[] tan1 = new Vector3[vertexCount];
        Vector3[] tan2 = new Vector3[vertexCount];
        int tri = 0;

        for (int i = 0; i <= (triangleCount - 1); i++)
        {
            int i1 = triangles[tri];
            int i2 = triangles[tri + 1];
            int i3 = triangles[tri + 2];

            Vector3 v1 = vertices[i1];
            Vector3 v2 = vertices[i2];
            Vector3 v3 = vertices[i3];

            Vector2 w1 = texcoords[i1];
            Vector2 w2 = texcoords[i2];
            Vector2 w3 = texcoords[i3];

            float x1 = v2.x - v1.x;
            float x2 = v3.x - v1.x;
            float y1 = v2.y - v1.y;
            float y2 = v3.y - v1.y;
            float z1 = v2.z - v1.z;
            float z2 = v3.z - v1.z;

            float s1 = w2.x - w1.x;
            float s2 = w3.x - w1.x;
            float t1 = w2.y - w1.y;
            float t2 = w3.y - w1.y;

            // r is the inverse of the UV-space determinant. For example, positions (0,0,0),
            // (1,0,0), (0,1,0) with UVs (0,0), (1,0), (0,1) give r = 1, sdir = (1,0,0) and tdir =
            // (0,1,0). A UV triangle of zero area makes the determinant 0, and the float division
            // then gives an infinite r.
            float r = 1f / (s1 * t2 - s2 * t1);

            Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
            Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

            tan1[i1] += sdir;
            tan1[i2] += sdir;
            tan1[i3] += sdir;

            tan2[i1] += tdir;
            tan2[i2] += tdir;
            tan2[i3] += tdir;

            tri += 3;
        }

        for (int i = 0; i <= (vertexCount - 1); i++)
        {
            Vector3 n = normals[i];
            Vector3 t = tan1[i];

            // This normalises n, then makes t perpendicular to n and unit length; only t is
            // stored.
            Vector3.OrthoNormalize(ref n, ref t);
            tangents[i].x = t.x;
            tangents[i].y = t.y;
            tangents[i].z = t.z;

            // w is -1 when cross(n, t) points away from the summed v direction, as with mirrored
            // UVs, and 1 otherwise.
            int intdot = Vector3.Dot(Vector3.Cross(n, t), tan2[i]) < 0 ? -1 : 1;
            tangents[i].w = intdot;
        }

        theMesh.tangents = tangents;
    }
}












/// <summary>
/// Holds the parse results as lists in file order, which faces reference by 1-based index.
/// ObjectFaces and ObjectName carry state from one line to the next, so lines must be fed in file
/// order.
/// </summary>
public class OBJFile
{
    /// <summary>
    /// Counts "f" lines since the last "o". A value of 1 when the next "o" arrives turns that
    /// single face into an anchor.
    /// </summary>
    int ObjectFaces;
    /// <summary>
    /// Set by any "fc" line whose colour is not pure white; it makes the mesh builders write
    /// per-vertex colours.
    /// </summary>
    public bool UsesColours = false;

    public List<Anchor> Anchors = new List<Anchor>();
    /// <summary>
    /// A marker taken from an object made of one triangle. Position and Direction stay in file axes
    /// until ToVec3 swaps them.
    /// </summary>
    public class Anchor
    {
        public string Name;
        public Vertex Direction;
        public Vertex Position;
        public float Radius = 1;
    }
    string ObjectName = string.Empty;

    bool Smoothing = true;

    public List<Vertex> Verticies = new List<Vertex>();
    public class Vertex
    {
        public float x = 0;
        public float y = 0;
        public float z = 0;
        public Vector3 ToVec3()
        {
            // Swaps the file's y and z.
            return new Vector3(x, z, y);
        }
    }

    /// <summary>
    /// Normals are stored as Vertex, so they get the same y/z swap as positions.
    /// </summary>
    public List<Vertex> Normals = new List<Vertex>();

    public List<UV> UVs = new List<UV>();
    public class UV
    {
        public float u = 0;
        public float v = 0;
        public float w = 0;
        public Vector3 ToVec2()
        {
            // The declared Vector3 return type turns (u, v) into a vector with z = 0; callers that
            // assign the result to a Vector2 drop z again.
            return new Vector2(u, v);
        }
    }

    public List<Face> Faces = new List<Face>();
    /// <summary>
    /// A triangle from the first three corners of an "f" line. a, b and c are 1-based vertex
    /// indices; the uv and nm indices are 0 when absent. ObjectID is the index of the object
    /// current when the face was read, and the colour stays white unless an "fc" line changes it.
    /// </summary>
    public class Face
    {
        //A B C
        public int a;
        public int auv;
        public int anm;
        public int b;
        public int buv;
        public int bnm;
        public int c;
        public int cuv;
        public int cnm;


        public int ObjectID;
        public Vector3 FaceNormal;

        //Colours
        public int cr = 255;
        public int cg = 255;
        public int cb = 255;

        public bool Smooth = true;


        public void CalculateFaceNormal(OBJFile F)
        {
            // Stores the unnormalised cross product of edges A→B and A→C; its length is twice the
            // triangle's area.
            Vector3 A = F.Verticies[a].ToVec3();
            Vector3 B = F.Verticies[b].ToVec3();
            Vector3 C = F.Verticies[c].ToVec3();
            Vector3 BmA = B - A;
            Vector3 CmA = C - A;
            FaceNormal = Vector3.Cross(BmA, CmA);
        }
    }

    public List<ObjObj> Objects = new List<ObjObj>();
    /// <summary>
    /// StartingVert and StartingTri are the vertex and face counts at the moment the object began,
    /// which is the index of its first vertex and first face. The two-argument constructor leaves
    /// both at 0.
    /// </summary>
    public class ObjObj
    {
        public string Name;
        public int ID;
        public int StartingVert;
        public int StartingTri;

        public ObjObj(string N, int I)
        {
            Name = N;
            ID = I;
        }

        public ObjObj(string N, int I, int sv, int st)
        {
            Name = N;
            ID = I;
            StartingVert = sv;
            StartingTri = st;
        }
    }

    public OBJFile()
    {
    }

    public static OBJFile Load(string Filename)
    {
        OBJFile TempF = new OBJFile();
        TempF.LoadFile(Filename);
        return TempF;
    }

    /// <summary>
    /// Reads the whole file and parses it into this instance; the results are added to whatever the
    /// lists already hold.
    /// </summary>
    public void LoadFile(string F)
    {
        string everything = string.Empty;
        System.IO.TextReader readFile = System.IO.File.OpenText(F);
        everything = readFile.ReadToEnd();
        LoadFromText(everything);
    }

    public void LoadFromText(string Txt)
    {
        // Trim also strips the trailing '\r' from CRLF line endings before the keyword is
        // compared.
        string[] lines = Txt.Split('\n');
        foreach (string line in lines)
        {
            ProcessLine(line.Trim());
        }
    }

    /// <summary>
    /// Mirrors every stored y about the middle of its range. For example, with min 0 and max 10 the
    /// middle is 5, so y = 2 becomes 8. With no vertices, the loop changes nothing. Because ToVec3
    /// swaps axes, this is Unity's z axis.
    /// </summary>
    public void InvertYAxis()
    {
        float min = 99999;
        float max = -99999;

        foreach (Vertex v in Verticies)
        {
            if (v.y < min)
            {
                min = v.y;
            }
            if (v.y > max)
            {
                max = v.y;
            }
        }
        float Middle = ((max + min) / 2);
        for (int f = 0; f < Verticies.Count; f++)
        {
            Verticies[f].y = Middle - (Verticies[f].y - Middle);
        }
    }

    /// <summary>
    /// One corner of a face token; each index is 0 when absent or unparsable.
    /// </summary>
    class FaceBits
    {
        public int vindex = 0;
        public int uvindex = 0;
        public int nmindex = 0;
    }

    void ProcessLine(string S)
    {
        if (S.Length > 0)
        {
            if (S[0] == '#')
            {
                return;
            }
        }
        // Tokens are split on single spaces. An empty line gives one empty token, which matches no
        // keyword.
        string[] lineBits = S.Split(' ');
        if (lineBits[0] == "s")
        {
            if (lineBits[1] == "on")
            {
                Smoothing = true;
            }
            else
            {
                Smoothing = false;
            }
        }
        // An "o" line closes the previous object and starts a new one.
        if (lineBits[0] == "o")
        {
            //Create a visual anchor
            if (ObjectFaces == 1)
            {
                // The object's only face becomes an anchor and is removed from Faces. For example,
                // corners (0,0,0), (2,0,0), (2,3,0) give edge lengths 2 and 3, so the radius is 3;
                // the centroid is (4/3, 1, 0). The edge from c to a is not measured.
                Face F = Faces[Faces.Count - 1];
                float PPA;
                float PPB;
                PPA = (Verticies[F.a - 1].ToVec3() - Verticies[F.b - 1].ToVec3()).magnitude;
                PPB = (Verticies[F.b - 1].ToVec3() - Verticies[F.c - 1].ToVec3()).magnitude;
                float Larger = Mathf.Max(PPA, PPB);

                //to get position, average
                float CentreX = (Verticies[F.a - 1].x + Verticies[F.b - 1].x + Verticies[F.c - 1].x) / 3;
                float CentreY = (Verticies[F.a - 1].y + Verticies[F.b - 1].y + Verticies[F.c - 1].y) / 3;
                float CentreZ = (Verticies[F.a - 1].z + Verticies[F.b - 1].z + Verticies[F.c - 1].z) / 3;

                Anchor A = new Anchor();
                A.Name = ObjectName;
                A.Radius = Larger;
                // The direction is corner a's normal when it has one; otherwise it is the
                // unnormalised cross product (b−a)×(c−a) in file axes.
                if (F.anm > 0)
                {
                    A.Direction = Normals[F.anm - 1];
                }
                else
                {
                    Vertex VA = Verticies[F.a - 1];
                    Vertex VB = Verticies[F.b - 1];
                    Vertex VC = Verticies[F.c - 1];
                    Vector3 FN = Vector3.Cross(new Vector3(VB.x - VA.x, VB.y - VA.y, VB.z - VA.z), new Vector3(VC.x - VA.x, VC.y - VA.y, VC.z - VA.z));
                    A.Direction = new Vertex();
                    A.Direction.x = FN.x;
                    A.Direction.y = FN.y;
                    A.Direction.z = FN.z;
                }
                A.Position = new Vertex();
                A.Position.x = CentreX;
                A.Position.y = CentreY;
                A.Position.z = CentreZ;
                Anchors.Add(A);
                Faces.RemoveAt(Faces.Count - 1);
            }
            ObjectName = string.Empty;
            // The name is every remaining token joined with single spaces, so names may contain
            // spaces.
            for (int A = 1; A < lineBits.Length; A++)
            {
                if (A > 1)
                {
                    ObjectName += " ";
                }
                ObjectName += lineBits[A];
            }
            ObjectFaces = 0;
            // This is recorded after any anchor removal, so StartingTri already leaves out the
            // removed face.
            Objects.Add(new ObjObj(ObjectName, Objects.Count, Verticies.Count, Faces.Count));
        }
        if (lineBits[0] == "v")
        {
            // Vertices that come before any "o" line start an implicit object named "Base" whose
            // offsets are 0.
            if(Objects.Count == 0)
            {
                Objects.Add(new ObjObj("Base", 0));
            }
            Vertex V = new Vertex();
            // TryParse with the invariant culture reads '.' decimals in any locale. A token that
            // fails to parse leaves the coordinate at 0.
            float.TryParse(lineBits[1], NumberStyles.Float, CultureInfo.InvariantCulture, out V.x);
            float.TryParse(lineBits[2], NumberStyles.Float, CultureInfo.InvariantCulture, out V.y);
            float.TryParse(lineBits[3], NumberStyles.Float, CultureInfo.InvariantCulture, out V.z);
            Verticies.Add(V);
        }
        if (lineBits[0] == "vt")
        {
            UV U = new UV();
            float.TryParse(lineBits[1], NumberStyles.Float, CultureInfo.InvariantCulture, out U.u);
            float.TryParse(lineBits[2], NumberStyles.Float, CultureInfo.InvariantCulture, out U.v);
            // The third texture coordinate is optional and stays 0 when absent.
            if (lineBits.Length >= 4)
            {
                float.TryParse(lineBits[3], NumberStyles.Float, CultureInfo.InvariantCulture, out U.w);
            }
            UVs.Add(U);
        }
        if (lineBits[0] == "vn")
        {

            //Custom Normals

            Vertex VN = new Vertex();
            float.TryParse(lineBits[1], NumberStyles.Float, CultureInfo.InvariantCulture, out VN.x);
            float.TryParse(lineBits[2], NumberStyles.Float, CultureInfo.InvariantCulture, out VN.y);
            float.TryParse(lineBits[3], NumberStyles.Float, CultureInfo.InvariantCulture, out VN.z);
            Normals.Add(VN);
        }
        if (lineBits[0] == "f")
        {
            // Only the first three corner tokens are read; further corners on the line are not.
            Face F = new Face();
            ObjectFaces++;

            //Read 1

            FaceBits FI = ParseFB(lineBits[1]);
            F.a = FI.vindex;
            F.auv = FI.uvindex;
            F.anm = FI.nmindex;

            //Read 2
            FI = ParseFB(lineBits[2]);
            F.b = FI.vindex;
            F.buv = FI.uvindex;
            F.bnm = FI.nmindex;
            //Read 3
            FI = ParseFB(lineBits[3]);
            F.c = FI.vindex;
            F.cuv = FI.uvindex;
            F.cnm = FI.nmindex;

            F.Smooth = true;
            // The face belongs to the most recently added object, which is -1 when no object
            // exists yet.
            F.ObjectID = Objects.Count - 1;
            Faces.Add(F);
        }

        try
        {
            // "fc index r g b" recolours the face with that 1-based index in the whole Faces list.
            // Any parse failure or out-of-range index is caught and swallowed, leaving the face's
            // colour unchanged.
            if (lineBits[0] == "fc")
            {
               

                int FaceIndex = int.Parse(lineBits[1]);
                 int Red = int.Parse(lineBits[2]);
                 int Green = int.Parse(lineBits[3]);
                 int Blue = int.Parse(lineBits[4]);
                Faces[FaceIndex - 1].cr = Red;
                Faces[FaceIndex - 1].cg = Green;
                Faces[FaceIndex - 1].cb = Blue;

                

                

                // Only non-white colours switch colours on. For example, 255 255 0 sums to 510,
                // which is not 765.
                if ((Red + Green + Blue) != (255 * 3))
                {
                    UsesColours = true;
                }
            }
        }
        catch
        {
            
        }
    }

    /// <summary>
    /// Splits a corner such as "5/2/7" into 5, 2, 7. "5//7" gives 5, 0, 7, because the empty middle
    /// token fails to parse and stays 0.
    /// </summary>
    FaceBits ParseFB(string S)
    {
        FaceBits F = new FaceBits();
        string[] Bits = S.Split('/');
        int.TryParse(Bits[0], out F.vindex);
        if (Bits.Length > 1)
        {
            int.TryParse(Bits[1], out F.uvindex);
        }
        if (Bits.Length > 2)
        {
            int.TryParse(Bits[2], out F.nmindex);
        }
        // Negative indices count back from the entries read so far. For example, with 8 vertices,
        // -1 becomes 8, the most recently read vertex.
        if (F.vindex < 0)
        {
            F.vindex = Verticies.Count + F.vindex + 1;
        }
        if (F.uvindex < 0)
        {
            F.uvindex = UVs.Count + F.uvindex + 1;
        }
        if (F.nmindex < 0)
        {
            F.nmindex = Normals.Count + F.nmindex + 1;
        }
        return F;
    }
}
