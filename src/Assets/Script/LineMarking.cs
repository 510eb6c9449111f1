/*
 * Builds a flat ribbon mesh that follows the Points polyline, Width wide, in the object's local
 * space. Start makes sure a MeshFilter and MeshRenderer exist, reuses the filter's shared mesh or
 * creates one, then calls Generate once. Generate adds one quad per segment plus a joint quad
 * between segments, and writes them into that mesh. Update is empty, so the mesh is rebuilt only
 * when Start runs again.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode()]
public class LineMarking : MonoBehaviour
{
    private MeshFilter Flt;
    private MeshRenderer MR;

    private Mesh M;
    private LinearTimer Tmr;

    public float Width = 0.2f;

    public Vector3 EndFacing = new Vector3(1, 0, 0);

    public Vector3[] Points;


	void Start ()
    {
        Flt = GetComponent<MeshFilter>();
        if (Flt == null)
        { Flt = gameObject.AddComponent<MeshFilter>(); }

        MR = GetComponent<MeshRenderer>();
        if (MR == null)
        { MR = gameObject.AddComponent<MeshRenderer>(); }

        M = Flt.sharedMesh;
        if (M == null)
        { M = new Mesh(); M.name = "Generated Line Marking Mesh"; Flt.sharedMesh = M; }

        Generate();
	}

    private void Generate()
    {
        if (Points == null) { return; }
        // With fewer than two points, Generate returns before Clear, so the mesh keeps whatever it
        // had.
        if (Points.Length <= 1) { return; }

        // Each edge vertex sits half the width to the left or right of the line.
        float W = Width / 2f;
        
        List<Vector3> Positions = new List<Vector3>();
        List<Vector2> UVs = new List<Vector2>();
        List<int> Tris = new List<int>();

        Vector3 Up = new Vector3(0, 1, 0);
        Matrix4x4 M = Matrix4x4.identity;

        float Length = 0f;

        for (int i = 1; i < Points.Length; i++)
        {
            Vector3 Dif = Points[i] - Points[i - 1];

            Vector3 Dir = Dif;
            Dir.Normalize();

            M = Matrix4x4.identity;
            // Local z points along the segment and local x lies flat across it, so the ±W offsets
            // span the ribbon's width.
            M = M * Matrix4x4.TRS(Points[i - 1], Quaternion.LookRotation(Dir, Up), new Vector3(1, 1, 1));
            Positions.Add(M.MultiplyPoint(new Vector3(-W, 0, 0)));
            // The v coordinate is the distance walked so far along the line. With points (0,0,0),
            // (0,0,2) and (2,0,2), the first segment runs v 0 to 2 and the second runs 2 to 4, so
            // the texture repeats by distance.
            UVs.Add(new Vector2(0, Length));
            Positions.Add(M.MultiplyPoint(new Vector3(W, 0, 0)));
            UVs.Add(new Vector2(1, Length));
            // Joins the previous segment's end pair (Count-4, Count-3) to this segment's start
            // pair (Count-2, Count-1). At i=2 this gives triangles (3,2,5) and (4,5,2), covering
            // the gap at the corner.
            if (i > 1)
            {
                Tris.Add(Positions.Count - 3);
                Tris.Add(Positions.Count - 4);
                Tris.Add(Positions.Count - 1);

                Tris.Add(Positions.Count - 2);
                Tris.Add(Positions.Count - 1);
                Tris.Add(Positions.Count - 4);
            }
            Length += Dif.magnitude;

            // Moves the frame along the segment by its length, so this pair sits at Points[i].
            M = M * Matrix4x4.TRS(new Vector3(0, 0, Dif.magnitude), Quaternion.identity, new Vector3(1,1,1));
            Positions.Add(M.MultiplyPoint(new Vector3(-W, 0, 0)));
            UVs.Add(new Vector2(0, Length));
            Positions.Add(M.MultiplyPoint(new Vector3(W, 0, 0)));
            UVs.Add(new Vector2(1, Length));
            // Indices are: start left Count-4, start right Count-3, end left Count-2, end right
            // Count-1.
            Tris.Add(Positions.Count - 3);
            Tris.Add(Positions.Count - 4);
            Tris.Add(Positions.Count - 1);

            Tris.Add(Positions.Count - 2);
            Tris.Add(Positions.Count - 1);
            Tris.Add(Positions.Count - 4);
        }

        this.M.Clear();
        this.M.vertices = Positions.ToArray();
        this.M.uv = UVs.ToArray();
        this.M.SetTriangles(Tris.ToArray(), 0);
        this.M.RecalculateNormals();
    }

    private void Update()
    {

    }
}
