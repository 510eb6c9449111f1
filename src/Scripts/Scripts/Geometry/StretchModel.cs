/*
 * Turns a mesh into a swept tube. The mesh is cut in half along Axis, the outline of the cut is
 * copied once at each entry of StretchPoints, and neighbouring copies are stitched into side
 * walls, with the two cut halves placed as end caps. Start turns the object toward the first
 * point, slices the shared mesh through ModelSlice, parents the Front and Back halves and then
 * calls Redraw. Redraw builds both the render mesh and a simplified collision mesh from the
 * outline and the points. Reapply pushes this object's points to child StretchModels, and Remove
 * drops the caps and leaves the rebuild to Update through the Changed flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Slicing;

public class StretchModel : MonoBehaviour
{
    public Mesh OriginalModel;

    public Vector3 Axis = new Vector3(1, 0, 0);

    public List<Vector3> StretchPoints = new List<Vector3>();

    List<GameObject> CreatedItems;

    /// <summary>
    /// Cross-section produced by the slice in Start; Redraw reads its Vectors, Normals and Edges,
    /// so Redraw cannot run before Start has set it.
    /// </summary>
    Outline Out;

    /// <summary>
    /// Set by Remove so that the next Update rebuilds the mesh once and then clears it.
    /// </summary>
    bool Changed = false;

    /// <summary>
    /// End caps made from the two halves of the slice; Redraw moves Back to the first stretch point
    /// and Front to the last, and skips either one once Remove has nulled it.
    /// </summary>
    GameObject Front;

    GameObject Back;

    public Material FancyMaterial;

    /// <summary>
    /// Object that receives the generated mesh and collider; the first Redraw sets it to this
    /// object.
    /// </summary>
    GameObject G;

    void Start()
    {
        // Needs at least one stretch point. The height difference is zeroed so the object turns
        // only around the vertical axis toward that point.
        Vector3 LookDir = StretchPoints[0] - transform.position;
        LookDir.y = 0.0f;
        Quaternion rotation = Quaternion.LookRotation(LookDir.normalized);
        gameObject.transform.rotation = rotation;

        MeshRenderer MR = GetComponent<MeshRenderer>();
        MeshFilter filter = GetComponent<MeshFilter>();
        OriginalModel = filter.sharedMesh;

        // Cuts the mesh halfway along Axis without smoothing; the outline of that cut becomes the
        // profile swept along the points.
        ModelSlice Slicer = new ModelSlice();
        Slicer.mesh = OriginalModel;
        Slicer.Percentage = 0.5f;
        Slicer.Axis = Axis;
        Slicer.Smoothing = false;

        Out = Slicer.GetOutline();
        // Both halves copy this object's scale, materials, rotation and layer so they render like
        // the original.
        Front = Slicer.GetPart(false);
        Front.transform.localScale = transform.localScale;
        Front.GetComponent<MeshRenderer>().sharedMaterials = GetComponent<MeshRenderer>().sharedMaterials;
        Front.transform.localRotation = transform.localRotation;
        Front.name = "Front";
        Front.layer = gameObject.layer;

        Back = Slicer.GetPart(true);
        Back.transform.localScale = transform.localScale;
        Back.GetComponent<MeshRenderer>().sharedMaterials = GetComponent<MeshRenderer>().sharedMaterials;
        Back.transform.localRotation = transform.localRotation;
        Back.name = "Back";
        Back.layer = gameObject.layer;

        Front.transform.SetParent(transform, true);
        Back.transform.SetParent(transform, true);

        Redraw();
    }

    /// <summary>
    /// Rebuilds this object, then gives each direct child that has a StretchModel its own new copy
    /// of the point list and rebuilds that child. The copy is made after Redraw, so it includes
    /// this object's position if Redraw inserted it.
    /// </summary>
    public void Reapply()
    {
        Redraw();
        for (int i = 0; i < transform.childCount; i++)
        {
            StretchModel SM = transform.GetChild(i).gameObject.GetComponent<StretchModel>();
            if (SM != null)
            {
                SM.StretchPoints = new List<Vector3>(StretchPoints);
                SM.Redraw();
            }
        }
    }

    /// <summary>
    /// Rebuilds everything from scratch on each call: one ring of outline vertices per stretch
    /// point with quads between consecutive rings, plus a ring of four rectangle corners per point
    /// for the collision mesh.
    /// </summary>
    void Redraw()
    {
        Vector3 ScaleOut = transform.localScale;

        if (G == null)
        {
            G = gameObject;
            G.transform.position = transform.position;
        }

        MeshRenderer MR = G.GetComponent<MeshRenderer>();
        MeshFilter filter = G.GetComponent<MeshFilter>();
        if (MR == null) { MR = G.AddComponent<MeshRenderer>(); };
        if (filter == null) { filter = G.AddComponent<MeshFilter>(); };

        List<Vector3> Verts = new List<Vector3>();
        List<int> Triangles = new List<int>();
        List<Vector2> UVs = new List<Vector2>();
        List<Vector3> Normals = new List<Vector3>();
        Vector3[] LocalCorners = new Vector3[4];

        List<Vector3> BoundsVectors = new List<Vector3>();
        List<int> BoundsTriangles = new List<int>();

        // The box is seeded from the first outline vertex so an empty box at the origin cannot
        // grow it; the outline must not be empty.
        Bounds B = new Bounds(Out.Vectors[0], Vector3.zero);

        foreach (Vector3 P in Out.Vectors)
        {
            B.Encapsulate(P);
        }

        // The collision profile is the outline's bounding rectangle in the plane across the
        // dominant axis, with that coordinate set to 0. For example, Axis (1,0,0) gives corners
        // spanning y and z at x = 0, ordered around the rectangle as 0-1-2-3.
        if (Mathf.Abs(Axis.x) > 0.9f)
        {
            LocalCorners[0] = new Vector3(0.0f, B.min.y, B.min.z);
            LocalCorners[1] = new Vector3(0.0f, B.max.y, B.min.z);
            LocalCorners[2] = new Vector3(0.0f, B.max.y, B.max.z);
            LocalCorners[3] = new Vector3(0.0f, B.min.y, B.max.z);
        }
        else if (Mathf.Abs(Axis.y) > 0.9f)
        {
            LocalCorners[0] = new Vector3(B.min.x, 0.0f, B.min.z);
            LocalCorners[1] = new Vector3(B.max.x, 0.0f, B.min.z);
            LocalCorners[2] = new Vector3(B.max.x, 0.0f, B.max.z);
            LocalCorners[3] = new Vector3(B.min.x, 0.0f, B.max.z);
        }
        else
        {
            LocalCorners[0] = new Vector3(B.min.x, B.min.y, 0.0f);
            LocalCorners[1] = new Vector3(B.max.x, B.min.y, 0.0f);
            LocalCorners[2] = new Vector3(B.max.x, B.max.y, 0.0f);
            LocalCorners[3] = new Vector3(B.min.x, B.max.y, 0.0f);
        }

        Vector3 MatrixOffset = Vector3.zero;

        foreach (Vector3 VECT in Out.Vectors)
        {
            MatrixOffset += VECT;
        }

        // Step for the UV v coordinate: with 8 outline vertices, v = index/8, which gives 0, 0.125
        // … 0.875.
        float outwardsScale = 1.0f / (float)Out.Vectors.Length;

        MatrixOffset /= Out.Vectors.Length;

        // Vertices per ring; Index tracks where the previous ring starts in Verts.
        int OriginalVertCount = Out.Vectors.Length;
        int Index = 0;

        // Makes the sweep start at this object's position. The public list itself is changed, and
        // because only element 0 is checked, later calls with the object unmoved add nothing more.
        if (StretchPoints[0] != transform.position)
        {
            StretchPoints.Insert(0, transform.position);
        }

        float ScaleLength = 0.0f;

        Vector3 ScaleMultiplier = G.transform.lossyScale;

        Vector3 AxisScale = Vector3.zero;

        if (Axis.x != 0.0f)
        {
            AxisScale.x = Axis.x * ScaleMultiplier.x;
        }
        if (Axis.y != 0.0f)
        {
            AxisScale.y = Axis.y * ScaleMultiplier.y;
        }
        if (Axis.z != 0.0f)
        {
            AxisScale.z = Axis.z * ScaleMultiplier.z;
        }

        ScaleLength = AxisScale.magnitude;
        ScaleLength += Out.OffsetLength;

        foreach (Vector3 P in StretchPoints)
        {
            Vector3 ScaleVect = Vector3.one;

            // Places the profile at P with this object's rotation and world scale, then maps it
            // back into local space, so the vertices are local to this object while the rings
            // follow world-space points.
            Matrix4x4 mat = Matrix4x4.TRS(new Vector3(P.x, P.y, P.z), transform.rotation, transform.lossyScale);

            int Index2 = 0;

            float FractionalTexture = 1.0f;

            foreach (Vector3 VECT in Out.Vectors)
            {
                Vector3 NewPoint = mat.MultiplyPoint(VECT);
                NewPoint = transform.worldToLocalMatrix.MultiplyPoint(NewPoint);
                Verts.Add(NewPoint);
                Normals.Add(Out.Normals[Index2]);
                // Normals are copied from the outline without rotation; u is fixed at 1.0 and v
                // runs around the ring.
                UVs.Add(new Vector2(FractionalTexture, outwardsScale * (Index2)));

                Index2++;
            }

            foreach (Vector3 CORNER in LocalCorners)
            {
                Vector3 NewPoint = mat.MultiplyPoint(CORNER);
                NewPoint = transform.worldToLocalMatrix.MultiplyPoint(NewPoint);
                BoundsVectors.Add(NewPoint);
            }

            // The first ring has nothing to join to, so it only adds vertices and corners.
            if (Verts.Count <= OriginalVertCount)
            {
                continue;
            }

            bool Flip = false;

            // Each edge is a pair of outline indices stored as floats. The winding test reads
            // vertices without the Index offset, so it always compares the first two rings and
            // makes the same choice for that edge in every segment.
            foreach (Vector2 EDGE in Out.Edges)
            {
                Vector3 A = Verts[(int)EDGE.y] - Verts[(int)EDGE.x];
                Vector3 Across = Verts[(int)EDGE.x + OriginalVertCount] - Verts[(int)EDGE.x];
                Vector3 Res = Vector3.Cross(A, Across).normalized;

                Flip = true;

                // For unit vectors, |Res + normal| is 2 when they agree, about 1.41 at right
                // angles and 0 when they are opposite. Below 1.2 means an angle above about 106°,
                // so the first winding is kept; otherwise the triangle order is reversed.
                if ((Res + Normals[(int)EDGE.x]).magnitude < 1.2f)
                {
                    Flip = false;
                }

                if (Flip == false)
                {
                    // Two triangles form the quad between edge (x,y) on the previous ring and the
                    // same edge on the current ring.
                    Triangles.Add((int)EDGE.y + Index);
                    Triangles.Add((int)EDGE.x + Index);
                    Triangles.Add((int)EDGE.x + OriginalVertCount + Index);

                    Triangles.Add((int)EDGE.y + Index);
                    Triangles.Add((int)EDGE.x + OriginalVertCount + Index);
                    Triangles.Add((int)EDGE.y + OriginalVertCount + Index);
                }
                else
                {
                    Triangles.Add((int)EDGE.x + Index);
                    Triangles.Add((int)EDGE.y + Index);
                    Triangles.Add((int)EDGE.x + OriginalVertCount + Index);

                    Triangles.Add((int)EDGE.y + Index);
                    Triangles.Add((int)EDGE.y + OriginalVertCount + Index);
                    Triangles.Add((int)EDGE.x + OriginalVertCount + Index);
                }
            }

            Index += OriginalVertCount;

            // The last eight corners are the previous ring (offsets 0-3) and the current ring
            // (4-7); the triangles wall the rectangle sides 0-1, 1-2 and 2-3.
            int BoundsIndex = BoundsVectors.Count - 8;

            BoundsTriangles.Add(BoundsIndex);
            BoundsTriangles.Add(BoundsIndex + 4);
            BoundsTriangles.Add(BoundsIndex + 1);

            BoundsTriangles.Add(BoundsIndex + 4);
            BoundsTriangles.Add(BoundsIndex + 5);
            BoundsTriangles.Add(BoundsIndex + 1);

            BoundsTriangles.Add(BoundsIndex + 1);
            BoundsTriangles.Add(BoundsIndex + 5);
            BoundsTriangles.Add(BoundsIndex + 2);

            BoundsTriangles.Add(BoundsIndex + 5);
            BoundsTriangles.Add(+BoundsIndex + 6);
            BoundsTriangles.Add(BoundsIndex + 2);

            BoundsTriangles.Add(BoundsIndex + 2);
            BoundsTriangles.Add(BoundsIndex + 6);
            BoundsTriangles.Add(BoundsIndex + 3);

            BoundsTriangles.Add(BoundsIndex + 6);
            BoundsTriangles.Add(BoundsIndex + 7);
            BoundsTriangles.Add(BoundsIndex + 3);
        }

        Mesh Output2 = new Mesh();

        // Vertices are set before triangles because Unity checks triangle indices against the
        // current vertex count.
        Output2.vertices = Verts.ToArray();
        Output2.SetTriangles(Triangles.ToArray(), 0);
        Output2.SetNormals(Normals);
        Output2.SetUVs(0, UVs);
        Output2.RecalculateBounds();

        Output2.name = gameObject.name + " Stretch";

        filter.sharedMesh = Output2;

        if (FancyMaterial != null)
        {
            MR.material = FancyMaterial;
        }

        Mesh BoundsModel = new Mesh();

        BoundsModel.vertices = BoundsVectors.ToArray();
        BoundsModel.SetTriangles(BoundsTriangles.ToArray(), 0);
        BoundsModel.name = "Generated Collision Mesh";
        BoundsModel.RecalculateBounds();
        BoundsModel.RecalculateNormals();

        // Destroy takes effect at the end of the frame; any box collider is removed in favour of
        // the generated mesh collider.
        Collider COL = G.GetComponent<BoxCollider>();
        if (COL != null)
        {
            Destroy(COL);
        }

        MeshCollider mcol = G.GetComponent<MeshCollider>();
        if (mcol == null)
        {
            mcol = G.AddComponent<MeshCollider>();
        }
        mcol.sharedMesh = BoundsModel;

        COL = G.GetComponent<BoxCollider>();
        if (COL != null)
        {
            Destroy(COL);
        }

        // Back goes to the first point, which is this object's position after the insert above,
        // and Front to the last; a local scale of one lets each cap take this object's scale
        // through its parent.
        if (Back != null)
        {
            Back.transform.position = StretchPoints[0];
            Back.transform.rotation = transform.rotation;
            Back.transform.localScale = Vector3.one;
        }

        if (Front != null)
        {
            Front.transform.position = StretchPoints[StretchPoints.Count - 1];
            Front.transform.rotation = transform.rotation;
            Front.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Writes M as a Wavefront OBJ text file at path S. Each face uses the same 1-based index for
    /// position, UV and normal because Unity keeps these in parallel per-vertex arrays, so vertex 0
    /// is written as 1.
    /// </summary>
    void SaveModel(string S, ref Mesh M)
    {
        TextWriter tw = File.CreateText(S);

        tw.WriteLine("# Sample OBJ File");
        tw.WriteLine("mtllib None.mtl");
        tw.WriteLine("o Stretched");

        Vector3[] rawVects = M.vertices;
        Vector3[] rawNormals = M.normals;
        Vector2[] rawUVs = M.uv;
        int[] rawTriangles = M.GetTriangles(0);

        foreach (Vector3 v in rawVects)
        {
            tw.WriteLine("v " + v.x + " " + v.y + " " + v.z);
        }

        foreach (Vector3 v in rawNormals)
        {
            Vector3 mod = v;
            // Normal components below 0.001 in size are written as exactly 0.
            if (Mathf.Abs(v.x) < 0.001f) { mod.x = 0.0f; }
            if (Mathf.Abs(v.y) < 0.001f) { mod.y = 0.0f; }
            if (Mathf.Abs(v.z) < 0.001f) { mod.z = 0.0f; }
            tw.WriteLine("vn " + mod.x + " " + mod.y + " " + mod.z);
        }

        foreach (Vector2 v in rawUVs)
        {
            tw.WriteLine("vt " + v.x + " " + v.y);
        }

        for (int i = 0; i < rawTriangles.Length; i += 3)
        {
            int A = rawTriangles[i] + 1;
            int B = rawTriangles[i + 1] + 1;
            int C = rawTriangles[i + 2] + 1;

            tw.WriteLine("f " + A + "/" + A + "/" + A + " " + B + "/" + B + "/" + B + " " + C + "/" + C + "/" + C);
        }

        tw.Flush();
        tw.Close();
    }

    void Update()
    {
        if (Changed == true)
        {
            Changed = false;
            Redraw();
        }
    }

    public void Remove()
    {

        // The caps are destroyed and nulled so Redraw stops placing them; the rebuild waits for
        // the next Update.
        Changed = true;
        Destroy(Front);
        Destroy(Back);
        Front = null;
        Back = null;
    }
}
