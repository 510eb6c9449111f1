/*
 * Turns FBX data, binary or text, into a Unity GameObject hierarchy. FBXImporter parses the input
 * and FBXObject converts it into meshes and animations. Each mesh with at most 64000 vertices
 * becomes a GameObject whose Unity Mesh SimpleLoad builds from faces, vertices and UVs. Meshes are
 * then reparented to match the parent links in the FBX data. Each animation with a nonzero length
 * and at least one channel becomes a stopped, non-looping Laminator on the returned object.
 * TangentSolver computes per-vertex tangents for a mesh that already has normals and UVs.
 */
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;


/// <summary>
/// Creates a unity object from a FBX mesh file
/// </summary>
public class FBXCreator
{
    /// <summary>
    /// Create an object from a binary FBX file directly
    /// </summary>
    /// <param name="FilePath">File Location</param>
    /// <param name="InvertYAxis">Should it be reversed on the Y Axis?</param>
    /// <returns>The created object, or null if loading failed</returns>
    public static GameObject CreateFromBinaryFile(string FilePath, bool InvertYAxis = false)
    {
        // The stream is disposed when the using block ends, after the whole hierarchy has been
        // built from it.
        using (Stream S = File.Open(FilePath, FileMode.Open))
        {
            return CreateFromBinary(S, false);
        }
    }

    /// <summary>
    /// Create an object from a binary FBX stream
    /// </summary>
    /// <param name="S">Stream</param>
    /// <param name="InvertYAxis">Should it be reversed on the Y Axis?</param>
    /// <returns>The created object, or null if loading failed</returns>
    public static GameObject CreateFromBinary(Stream S, bool InvertYAxis = false)
    {
        FBXImporter FBX = new FBXImporter();

        if (!FBX.LoadFromBinaryStream(S))
        {
            return null;
        }

        FBXObject Obj = new FBXObject();

        Obj.CreateFromFBX(FBX);

        GameObject ReturnObject = null;

        Dictionary<string, GameObject> ObjectHandles = new Dictionary<string, GameObject> ();

        for (int i = 0; i < Obj.Meshes.Count; i++)
        {
            // An oversized mesh gets no GameObject and no ObjectHandles entry, so the reparenting
            // pass below skips it, and its children are treated as having no loaded parent. The
            // limit stays under the 65535 vertices that Unity's default 16-bit index format
            // allows.
            if (Obj.Meshes[i].Vertices.Count > 64000)
            {
                continue;
            }

            GameObject Go = new GameObject();
            Go.name = Obj.Meshes[i].Name;
            
            Go.transform.position = new Vector3(0, 0, 0);
            Go.transform.localScale = new Vector3(1, 1, 1);

            if (ReturnObject != null)
            {
                // The first created object is the provisional result; later ones hang under it
                // until the parent links are applied.
                Go.transform.SetParent(ReturnObject.transform);
            }
            else
            {
                ReturnObject = Go;
            }

            FBXMesh Frag = Obj.Meshes[i];

            SimpleLoad(ref Go, ref Frag, i);

            // Handles are keyed by mesh name, so two loaded meshes sharing a name make
            // Dictionary.Add throw.
            ObjectHandles.Add(Frag.Name, Go);
        }

        // This counts meshes without a parent, skipped ones included. More than one means the
        // pieces need a common synthetic root.
        int RootCount = 0;
        foreach (FBXMesh M in Obj.Meshes)
        {
            if (M.Parent == null)
            {
                RootCount++;
            }
        }

        GameObject Root = null;

        if (RootCount > 1)
        {
            Root = new GameObject();
            Root.transform.position = Vector3.zero;
            Root.transform.localScale = Vector3.one;
            Root.transform.localRotation = Quaternion.identity;
        }
        else
        {
            Root = null;
        }

        foreach (FBXMesh M in Obj.Meshes)
        {
            if (!ObjectHandles.ContainsKey(M.Name))
            {
                continue;
            }

            // Example: roots A and C, with B a child of A, give RootCount 2. A and C then move
            // under the new root and B under A, each taking its FBX translation and Euler rotation
            // as local values. With a single root, that root gets only its scale and keeps its
            // place.
            if (M.Parent != null && ObjectHandles.ContainsKey(M.Parent.Name))
            {
                ObjectHandles[M.Name].transform.SetParent(ObjectHandles[M.Parent.Name].transform);

                ObjectHandles[M.Name].transform.localPosition = M.Translation.ToVec3();
                ObjectHandles[M.Name].transform.localRotation = Quaternion.Euler(M.Rotation.ToVec3());
            }
            else if (Root != null)
            {
                ObjectHandles[M.Name].transform.SetParent(Root.transform);

                ObjectHandles[M.Name].transform.localPosition = M.Translation.ToVec3();
                ObjectHandles[M.Name].transform.localRotation = Quaternion.Euler(M.Rotation.ToVec3());
            }
            // Scale applies to every loaded mesh, whichever branch above ran.
            ObjectHandles[M.Name].transform.localScale = M.Scale.ToVec3();
        }

        if (Root != null)
        {
            ReturnObject = Root;
        }

        foreach (Lamination A in Obj.Animations)
        {
            // Animations with zero length or no channels get no component.
            if (A.TotalTime == 0)
            {
                continue;
            }

            if (A.Channels.Length == 0)
            {
                continue;
            }

            // Each remaining animation adds its own Laminator to the returned object, starting at
            // Perc 0 with Speed 0 and Loop off.
            Laminator L = ReturnObject.AddComponent<Laminator>();

            L.anim = A;
            L.Loop = false;
            L.Speed = 0;
            L.Perc = 0;

        }

        return ReturnObject;
    }

    /// <summary>
    /// Create an object from a FBX String
    /// </summary>
    /// <param name="Txt">FBX As String</param>
    /// <param name="InvertYAxis">Should the YAxis be reversed?</param>
    /// <returns>The created object, or null if loading failed</returns>
    public static GameObject CreateFromText(string Txt, bool InvertYAxis = false)
    {
        // This follows the same flow as CreateFromBinary, except that no synthetic root is made. A
        // mesh whose parent was not loaded keeps the placement it was given at creation, under the
        // first object or as it. Only meshes with a loaded parent receive their FBX translation,
        // rotation and scale.
        FBXImporter FBX = new FBXImporter();

        if (!FBX.LoadFBXFromString(Txt))
        {
            return null;
        }

        FBXObject Obj = new FBXObject();

        Obj.CreateFromFBX(FBX);

        GameObject ReturnObject = null;

        Dictionary<string, GameObject> ObjectHandles = new Dictionary<string, GameObject> ();

        for (int i = 0; i < Obj.Meshes.Count; i++)
        {
            if (Obj.Meshes[i].Vertices.Count > 64000)
            {
                continue;
            }

            GameObject Go = new GameObject();
            Go.name = Obj.Meshes[i].Name;
            
            Go.transform.position = new Vector3(0, 0, 0);
            Go.transform.localScale = new Vector3(1, 1, 1);

            if (ReturnObject != null)
            {
                Go.transform.SetParent(ReturnObject.transform);
            }
            else
            {
                ReturnObject = Go;
            }

            FBXMesh Frag = Obj.Meshes[i];

            SimpleLoad(ref Go, ref Frag, i);

            ObjectHandles.Add(Frag.Name, Go);
        }

        foreach (FBXMesh M in Obj.Meshes)
        {
            if (M.Parent != null && ObjectHandles.ContainsKey(M.Name) && ObjectHandles.ContainsKey(M.Parent.Name))
            {
                ObjectHandles[M.Name].transform.SetParent(ObjectHandles[M.Parent.Name].transform);

                ObjectHandles[M.Name].transform.localPosition = M.Translation.ToVec3();
                ObjectHandles[M.Name].transform.localRotation = Quaternion.Euler(M.Rotation.ToVec3());
                ObjectHandles[M.Name].transform.localScale = M.Scale.ToVec3();
            }
        }

        foreach (Lamination A in Obj.Animations)
        {
            if (A.TotalTime == 0)
            {
                continue;
            }

            if (A.Channels.Length == 0)
            {
                continue;
            }

            Laminator L = ReturnObject.AddComponent<Laminator>();

            L.anim = A;
            L.Loop = false;
            L.Speed = 0;
            L.Perc = 0;

        }

        return ReturnObject;
    }

    /// <summary>
    /// Builds the Unity Mesh for one FBX mesh and attaches it through a new MeshFilter and
    /// MeshRenderer. Each face is read as a triangle of three corners, with one UV and one
    /// secondary UV per corner taken in face order. UV entry FaceCounter+k therefore belongs to
    /// corner k of the current face.
    /// </summary>
    static void SimpleLoad(ref GameObject GO, ref FBXMesh Fl, int ObjectNo = 0)
    {
        MeshFilter MF = GO.AddComponent<MeshFilter>();
        MeshRenderer MR = GO.AddComponent<MeshRenderer>();

        Mesh NM = new Mesh();
        NM.name = Fl.Name;

        List<Vector3> Vec3s = new List<Vector3>();
        List<Vector2> UVs = new List<Vector2>();
        List<Vector2> SecondaryUVs = new List<Vector2>();
        List<Vector3> Normals = new List<Vector3>();
        List<Color32> VertexColors = new List<Color32>();

        bool NormalsExist = false;
        bool UVsExist = false;
        bool UseTexture = false;

        if (Fl.UVs.Count > 0)
        {
            UVsExist = true;
        }

        if (Fl.Normals.Count > 0)
        {
            NormalsExist = true;
        }

        Dictionary<int, List<int>> IDDictionary = new Dictionary<int, List<int>>();

        int Largest = 0;
        List<int> Ids = new List<int>();

        int FaceCounter = 0;

        

        if (Fl.UVs.Count == 0)
        {
            UVsExist = false;
        }
        else
        {
            UVsExist = true;
        }

        bool UseSecondaryUVs = false;

        if (Fl.SecondaryUVs.Count > 0)
        {
            UseSecondaryUVs = true;
        }

        // Corners are emitted in the order 0, 2, 1, which reverses each triangle's winding
        // relative to the FBX face.
        for (int J = 0; J < Fl.Faces.Count; J++)
        {
            int VertNo = Fl.Faces[J].Verticies[0];
            int VecIndex = -1;

            Vector3 Vec = Fl.Vertices[VertNo].ToVec3();
            Vector2 UV = Vector2.zero;
            Vector2 SUV = Vector2.zero;

            if (UVsExist)
            {
                UV = (Vector2)new Vector3(Fl.UVs[FaceCounter].u, Fl.UVs[FaceCounter].v);
            }

            if (UseSecondaryUVs)
            {
                SUV = (Vector2)new Vector3(Fl.SecondaryUVs[FaceCounter].u, Fl.SecondaryUVs[FaceCounter].v);
            }

            Vector3 Normal = Vector3.zero;
            Color32 Clr = new Color32(255, 255, 255, 255);

            VecIndex = -1;

            // Only smooth faces share vertices. A corner reuses an earlier output vertex made from
            // the same source vertex with an equal primary UV; Unity's == on Vector2 tolerates
            // tiny differences, and the last match wins. Flat faces always get fresh vertices, so
            // their recalculated normals stay per face.
            if (Fl.Faces[J].Smooth)
            {
                if ((IDDictionary.ContainsKey(VertNo))
                && (IDDictionary[VertNo].Count != 0))

                {
                    for (int I = 0; I < IDDictionary[VertNo].Count; I++)
                    {
                        if (UVs[IDDictionary[VertNo][I]] == UV)
                        {
                            VecIndex = IDDictionary[VertNo][I];
                        }
                    }
                }
            }

            // With no match, a new output vertex is appended and recorded under its source index
            // for later smooth corners. Example: smooth faces (5,6,7) then (5,8,6) with equal UVs
            // at 5 and 6 give Ids 0,1,2 for the first face and 0,2,3 for the second.
            if (VecIndex == -1)
            {
                Vec3s.Add(Vec);
                UVs.Add(UV);

                if (UseSecondaryUVs)
                {
                    SecondaryUVs.Add(SUV);
                }

                VecIndex = Vec3s.Count - 1;

                if (!IDDictionary.ContainsKey(VertNo))
                {
                    IDDictionary.Add(VertNo, new List<int>());
                }

                IDDictionary[VertNo].Add(VecIndex);
            }

            
            // Ids is the triangle index list, with three entries per face.
            Ids.Add(VecIndex);

            VecIndex = -1;

            VertNo = Fl.Faces[J].Verticies[2];
            Vec = Fl.Vertices[VertNo].ToVec3();

            if (UVsExist)
            {
                UV = (Vector2)new Vector3(Fl.UVs[FaceCounter + 2].u, Fl.UVs[FaceCounter + 2].v);
            }

            if (UseSecondaryUVs)
            {
                SUV = (Vector2)new Vector3(Fl.SecondaryUVs[FaceCounter + 2].u, Fl.SecondaryUVs[FaceCounter + 2].v);
            }

            VecIndex = -1;

            if (Fl.Faces[J].Smooth)
            {
                if ((IDDictionary.ContainsKey(VertNo))
                && (IDDictionary[VertNo].Count != 0))

                {
                    for (int I = 0; I < IDDictionary[VertNo].Count; I++)
                    {
                        if (UVs[IDDictionary[VertNo][I]] == UV)
                        {
                            VecIndex = IDDictionary[VertNo][I];
                        }
                    }
                }
            }

            if (VecIndex == -1)
            {
                Vec3s.Add(Vec);
                UVs.Add(UV);

                if (UseSecondaryUVs)
                {
                    SecondaryUVs.Add(SUV);
                }

                VecIndex = Vec3s.Count - 1;

                if (!IDDictionary.ContainsKey(VertNo))
                {
                    IDDictionary.Add(VertNo, new List<int>());
                }

                IDDictionary[VertNo].Add(VecIndex);
            }

            
            Ids.Add(VecIndex);

            VecIndex = -1;

            VertNo = Fl.Faces[J].Verticies[1];
            Vec = Fl.Vertices[VertNo].ToVec3();

            if (UVsExist)
            {
                UV = (Vector2)new Vector3(Fl.UVs[FaceCounter + 1].u, Fl.UVs[FaceCounter + 1].v);
            }

            if (UseSecondaryUVs)
            {
                SUV = (Vector2)new Vector3(Fl.SecondaryUVs[FaceCounter + 1].u, Fl.SecondaryUVs[FaceCounter + 1].v);
            }

            VecIndex = -1;

            if (Fl.Faces[J].Smooth)
            {
                if ((IDDictionary.ContainsKey(VertNo))
                && (IDDictionary[VertNo].Count != 0))

                {
                    for (int I = 0; I < IDDictionary[VertNo].Count; I++)
                    {
                        if (UVs[IDDictionary[VertNo][I]] == UV)
                        {
                            VecIndex = IDDictionary[VertNo][I];
                        }
                    }
                }
            }

            if (VecIndex == -1)
            {
                Vec3s.Add(Vec);
                UVs.Add(UV);

                if (UseSecondaryUVs)
                {
                    SecondaryUVs.Add(SUV);
                }

                VecIndex = Vec3s.Count - 1;

                if (!IDDictionary.ContainsKey(VertNo))
                {
                    IDDictionary.Add(VertNo, new List<int>());
                }

                IDDictionary[VertNo].Add(VecIndex);
            }

            
            Ids.Add(VecIndex);

            // Advances the per-corner UV index past this face's three corners.
            FaceCounter += 3;
        }

        foreach (int I in Ids)
        {
            if (I > Largest)
            {
                Largest = I;
            }
        }



        // UVs receives an entry for every output vertex, zero when the FBX mesh has none, so uv is
        // set whenever any face was read. uv2 is set only when secondary UVs exist.
        NM.vertices = Vec3s.ToArray();

        if (UVs.Count > 0)
        {
            NM.uv = UVs.ToArray();
        }

        if (SecondaryUVs.Count > 0)
        {
            NM.uv2 = SecondaryUVs.ToArray();
        }

        if (Normals.Count > 0)
        {
            NM.normals = Normals.ToArray();
        }

        if (VertexColors.Count > 0)
        {
            NM.colors32 = VertexColors.ToArray();
        }

        // Submesh 0 takes every triangle, so the whole mesh uses a single material slot.
        NM.SetTriangles(Ids.ToArray(), 0);

        

        NM.RecalculateBounds();

        // The Normals list is not filled in this method, so normals come from RecalculateNormals.
        // That call averages only across shared vertices and therefore smooths only smooth faces.
        if (Normals.Count == 0)
        {
            NM.RecalculateNormals();
        }
        // Any exception from tangent generation is swallowed, leaving the mesh without tangents.
        try
        {
            NM.RecalculateTangents();
        }
        catch
        {
        }

        MF.sharedMesh = NM;
    }

    /// <summary>
    /// Computes per-vertex tangents with handedness in w and writes them back to the given mesh. It
    /// needs normals, uv and triangles already set, with normals and uv as long as the vertex
    /// array.
    /// </summary>
    static void TangentSolver(ref Mesh theMesh)
    {
        int VertexCount = theMesh.vertexCount;
        Vector3[] Vertices = theMesh.vertices;
        Vector3[] Normals = theMesh.normals;
        Vector2[] texcoords = theMesh.uv;
        int[] Triangles = theMesh.triangles;
        int TriangleCount = Triangles.Length / 3;
        Vector4[] tangents = new Vector4[VertexCount];
        Vector3[] tan1 = new Vector3[VertexCount];
        Vector3[] tan2 = new Vector3[VertexCount];

        int tri = 0;
        for (int i = 0; i <= (TriangleCount - 1); i++)
        {
            int I1 = Triangles[tri];
            int I2 = Triangles[tri + 1];
            int I3 = Triangles[tri + 2];
            Vector3 V1 = Vertices[I1];
            Vector3 V2 = Vertices[I2];
            Vector3 V3 = Vertices[I3];
            Vector2 w1 = texcoords[I1];
            Vector2 w2 = texcoords[I2];
            Vector2 w3 = texcoords[I3];
            float x1 = V2.x - V1.x;
            float x2 = V3.x - V1.x;
            float y1 = V2.y - V1.y;
            float y2 = V3.y - V1.y;
            float z1 = V2.z - V1.z;
            float z2 = V3.z - V1.z;
            float s1 = w2.x - w1.x;
            float s2 = w3.x - w1.x;
            float t1 = w2.y - w1.y;
            float t2 = w3.y - w1.y;
            // r is the inverse of the UV determinant. UV edges (1,0) and (0,1) give r = 1, making
            // sdir the first edge (x1,y1,z1) and tdir the second. Collinear UVs make the
            // determinant zero and r infinite.
            float r = 1f / (s1 * t2 - s2 * t1);
            Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
            Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

            // Each triangle's directions are summed into all three of its vertices, so shared
            // vertices average the faces around them.
            tan1[I1] += sdir;
            tan1[I2] += sdir;
            tan1[I3] += sdir;

            tan2[I1] += tdir;
            tan2[I2] += tdir;
            tan2[I3] += tdir;
            tri += 3;
        }

        for (int i = 0; i <= (VertexCount - 1); i++)
        {
            Vector3 n = Normals[i];
            Vector3 t = tan1[i];

            // OrthoNormalize normalises n, removes from t its component along n, then normalises
            // t.
            Vector3.OrthoNormalize(ref n, ref t);

            tangents[i].x = t.x;
            tangents[i].y = t.y;
            tangents[i].z = t.z;

            // w is -1 when the accumulated bitangent points against cross(n, t), which marks
            // mirrored UVs, and 1 otherwise.
            float test = Vector3.Dot(Vector3.Cross(n, t), tan2[i]);
            float t2 = (test < 0f) ? -1f : 1f;

            tangents[i].w = t2;
        }
        theMesh.tangents = tangents;
    }
    
}
