/*
 * Builds a square tube mesh that follows the Points list, fading from transparent at the start
 * towards opaque at the end. Start creates a per-object child under a shared "TrailBaseObject"
 * holder at the world origin and gives it a MeshFilter and MeshRenderer. Redraw then rebuilds the
 * whole mesh from Points, each offset by TrackPoint's position. Each segment is bent as a cubic
 * Hermite curve whose end tangents lie along the chord, scaled by how straight the path runs
 * through each point. Redraw runs once from Start and afterwards only from Update, once
 * ChangedPoints has set RedrawNext.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class MovementTracking : MonoBehaviour
{
    public Material TrailMaterial;
    public Transform TrackPoint;
    /// <summary>
    /// Number of rings per segment; 1 / Divisions is also the step between the two curve samples
    /// that orient a ring, and the truncated value sizes Percents.
    /// </summary>
    public float Divisions = 5;
    public List<Vector3> Points;

    MeshFilter Filt;
    MeshRenderer Rend;
    GameObject Base;

    bool RedrawNext = true;
    float TotalLength;

    void Start()
    {
        GameObject BaseHolder = GameObject.Find("TrailBaseObject");
        if (BaseHolder == null)
        {
            BaseHolder = new GameObject();
            BaseHolder.name = "TrailBaseObject";
            BaseHolder.transform.position = Vector3.zero;
            BaseHolder.transform.rotation = Quaternion.identity;
        }
        Base = new GameObject();
        Base.name = this.gameObject.name + "Trail Renderer";
        Base.transform.position = Vector3.zero;
        Base.transform.rotation = Quaternion.identity;
        Base.transform.parent = BaseHolder.transform;
        // A freshly created GameObject has neither component, so both are added here; the material
        // is assigned only when the renderer is newly added.
        Filt = Base.GetComponent<MeshFilter>();
        Rend = Base.GetComponent<MeshRenderer>();
        if (Filt == null) { Filt = Base.AddComponent<MeshFilter>(); }
        if (Filt.mesh == null) { Filt.mesh = new Mesh(); }
        if (Rend == null) { Rend = Base.AddComponent<MeshRenderer>(); Rend.material = TrailMaterial; }
        Redraw();
    }
    void ChangedPoints()
    {
        RedrawNext = true;
    }

    void Redraw()
    {
        RedrawNext = false;
        // With fewer than two points there is no segment, and the previous mesh is left untouched.
        if (Points.Count <= 1) { return; }
        var verts = new List<Vector3>();
        var uvs = new List<Vector2>();
        var tris = new List<int>();
        var cols = new List<Color>();

        int StartPoint = 0;
        Vector3 Scale = new Vector3(1, 1, 1);
        Vector3 LastFwd = Vector3.zero;

        float Interval = 1 / Divisions;

        float Distance = 0;

        // Total straight-chord length of the path; it is the denominator of the alpha fade.
        for (int i = 1; i < Points.Count; i++)
        {
            Distance += (Points[i] - Points[i - 1]).magnitude;
        }

        // The opening ring sits at Points[0], faces back along the first chord and gets alpha 0,
        // so the tube starts fully transparent.
        Vector3 FirstFwd = Points[0] - Points[1];
        Matrix4x4 mat = Matrix4x4.TRS(Points[0] + TrackPoint.position, Quaternion.LookRotation(FirstFwd, transform.up), Scale);
        // These are the corners of a 0.2 by 0.2 square in the ring's local XY plane; every ring
        // uses the same corner order, so the triangle indices below line up.
        verts.Add(mat.MultiplyPoint(new Vector3(-0.1f, -0.1f, 0)));
        verts.Add(mat.MultiplyPoint(new Vector3(0.1f, -0.1f, 0)));
        verts.Add(mat.MultiplyPoint(new Vector3(0.1f, 0.1f, 0)));
        verts.Add(mat.MultiplyPoint(new Vector3(-0.1f, 0.1f, 0)));

        uvs.Add(new Vector2(0.0f, 0.0f));
        uvs.Add(new Vector2(0.25f, 0.0f));
        uvs.Add(new Vector2(0.5f, 0.0f));
        uvs.Add(new Vector2(0.75f, 0.0f));

        cols.Add(new Color(1, 1, 1, 0));
        cols.Add(new Color(1, 1, 1, 0));
        cols.Add(new Color(1, 1, 1, 0));
        cols.Add(new Color(1, 1, 1, 0));

        float CurrentDist = 0;
        Vector3 lastpos = Points[0];

        // Sample positions within a segment. With Divisions 5 the first loop writes 0.106, 0.225
        // and 0.368 for indices 0 to 2; the second loop then overwrites index 2 and fills the
        // rest, giving 0.106, 0.225, 0.632, 0.775 and 0.894.
        float[] Percents = new float[((int)Divisions)];
        for (int i=0;i<(Divisions/2);i++)
        {
            Percents[i] = 1 - Mathf.Sqrt(((Divisions - (i + 1)) / Divisions));
        }
        for (int i = (int)Divisions/2; i < Divisions; i++)
        {
            Percents[i] = Mathf.Sqrt(((i) / Divisions));
        }
        string DebugPercents = string.Empty;
        float f;
        foreach (float a in Percents)
        {
            f = a;
            if (DebugPercents != string.Empty)
            { DebugPercents += ", "; }
            DebugPercents += f.ToString();
        }
        // The first segment starts with a tangent scale of zero at Points[0].
        float LastSplinePoint = 0;

        for (int i = 1; i < Points.Count; i++)
        {
            float CurrentSplinePoint = LastSplinePoint;

            // The tangent scale at point i is four times the dot product of the incoming and
            // outgoing chord directions: 4 when the path runs straight through, 0 at a right angle
            // and -4 when it doubles back. The last point keeps the previous value.
            if ((i < Points.Count - 1) && (i > 0))
            {
                Vector3 fwd = (Points[i - 1] - Points[i]).normalized;
                Vector3 bck = (Points[i] - Points[i + 1]).normalized;
                float t = Vector3.Dot(fwd, bck);
                CurrentSplinePoint = t * 4;
            }

            for (int x = 0; x < Divisions; x++)
            {
                float y = Percents[x];

                Vector3 FirstPos = Points[i - 1];
                Vector3 SecondPos = Points[i];

                // Both samples come from the same segment's cubic; y + Interval can pass 1 (0.894
                // + 0.2 with Divisions 5), which evaluates the cubic beyond Points[i]. Outside
                // (0,1) the raw endpoints are used.
                if (y > 0 && y < 1)
                {
                    FirstPos = SplineSolver(Points[i-1], LastSplinePoint, Points[i], CurrentSplinePoint, y);
                    SecondPos = SplineSolver(Points[i-1], LastSplinePoint, Points[i], CurrentSplinePoint, y + Interval);
                }
                Vector3 fwd = (SecondPos - FirstPos);
                fwd.Normalize();
                float OldDist = CurrentDist;
                // Alpha is the distance accumulated between successive first samples, divided by
                // the chord-length total.
                CurrentDist += (FirstPos-lastpos).magnitude;
                lastpos = FirstPos;
                // The ring is placed at the second sample and aimed from the first sample to the
                // second, with transform.up fixing its roll.
                mat = Matrix4x4.TRS(SecondPos + TrackPoint.position, Quaternion.LookRotation(fwd, transform.up), Scale);

                int NumVerts = verts.Count;

                verts.Add(mat.MultiplyPoint(new Vector3(-0.1f, -0.1f, 0)));
                verts.Add(mat.MultiplyPoint(new Vector3(0.1f, -0.1f, 0)));
                verts.Add(mat.MultiplyPoint(new Vector3(0.1f, 0.1f, 0)));
                verts.Add(mat.MultiplyPoint(new Vector3(-0.1f, 0.1f, 0)));

                uvs.Add(new Vector2(0.0f, 0.0f));
                uvs.Add(new Vector2(0.25f, 0.0f));
                uvs.Add(new Vector2(0.5f, 0.0f));
                uvs.Add(new Vector2(0.75f, 0.0f));

                float opac = (CurrentDist / Distance);
                cols.Add(new Color(1, 1, 1, (opac)));
                cols.Add(new Color(1, 1, 1, (opac)));
                cols.Add(new Color(1, 1, 1, (opac)));
                cols.Add(new Color(1, 1, 1, (opac)));

                // Each pair of triangles joins one side of the previous ring (StartPoint) to the
                // matching side of the new ring (NumVerts). That gives four sides and eight
                // triangles per ring, with side 3 wrapping back to corner 0.
                tris.Add(StartPoint + 0); tris.Add(StartPoint + 1); tris.Add(NumVerts + 0);
                tris.Add(StartPoint + 1); tris.Add(NumVerts + 1); tris.Add(NumVerts + 0);

                tris.Add(StartPoint + 1); tris.Add(StartPoint + 2); tris.Add(NumVerts + 1);
                tris.Add(StartPoint + 2); tris.Add(NumVerts + 2); tris.Add(NumVerts + 1);

                tris.Add(StartPoint + 2); tris.Add(StartPoint + 3); tris.Add(NumVerts + 2);
                tris.Add(StartPoint + 3); tris.Add(NumVerts + 3); tris.Add(NumVerts + 2);

                tris.Add(StartPoint + 3); tris.Add(StartPoint + 0); tris.Add(NumVerts + 3);
                tris.Add(StartPoint + 0); tris.Add(NumVerts + 0); tris.Add(NumVerts + 3);
                
                // The new ring becomes the start of the next strip, including across segment
                // boundaries.
                StartPoint = NumVerts;
                LastFwd = fwd;
            }
            LastSplinePoint = CurrentSplinePoint;
        }

        Debug.Log("Construction Complete - Added " + verts.Count + " Verticies!");

        Mesh mesh = Filt.mesh;
        // Clearing first removes the old triangle indices before a possibly shorter vertex array
        // is assigned; Unity checks triangle indices against the vertex count.
        mesh.Clear();
        mesh.vertices = verts.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.SetTriangles(tris.ToArray(), 0);
        mesh.colors = cols.ToArray();
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();
        Rend.enabled = true;
    }

    void Update()
    {
        if (RedrawNext)
        {
            Redraw();
        }
    }

    /// <summary>
    /// Hermite blend between two transforms; each tangent lies along that transform's local X axis,
    /// scaled by AS or BS.
    /// </summary>
    Vector3 SplineSolver(Transform A, float AS, Transform B, float BS, float s)
    {
        float h00 = 2 * s * s * s - 3 * s * s + 1;          // calculate basis function 1
        float h10 = -2 * s * s * s + 3 * s * s;            // calculate basis function 2
        float h01 = s * s * s - 2 * s * s + s;             // calculate basis function 3
        float h11 = s * s * s - s * s;                     // calculate basis function 4
        Vector3 p0 = A.position;
        Vector3 p1 = B.position;
        Vector3 fwdA = Matrix4x4.TRS(new Vector3(0, 0, 0), A.rotation, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1, 0, 0)) * AS;
        Vector3 fwdB = Matrix4x4.TRS(new Vector3(0, 0, 0), B.rotation, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1, 0, 0)) * BS;
        Vector3 R = (h00 * p0) + (h10 * p1) + (h01 * fwdA) + (h11 * fwdB);  // multiply and sum all funtions
        return R;            // return result
    }
    /// <summary>
    /// Cubic Hermite blend: h00 and h10 weight the end positions, and h01 and h11 weight the
    /// tangents. Both tangents point along the chord from A to B, scaled by AS and BS; s = 0 gives
    /// A and s = 1 gives B.
    /// </summary>
    Vector3 SplineSolver(Vector3 A, float AS, Vector3 B, float BS, float s)
    {
        float h00 = 2 * s * s * s - 3 * s * s + 1;          // calculate basis function 1
        float h10 = -2 * s * s * s + 3 * s * s;            // calculate basis function 2
        float h01 = s * s * s - 2 * s * s + s;             // calculate basis function 3
        float h11 = s * s * s - s * s;                     // calculate basis function 4
        Vector3 p0 = A;
        Vector3 p1 = B;
        Vector3 fwdA = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(1, 1, 1)).MultiplyPoint((B - A).normalized) * AS;
        Vector3 fwdB = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(1, 1, 1)).MultiplyPoint((B - A).normalized) * BS;
        Vector3 R = (h00 * p0) + (h10 * p1) + (h01 * fwdA) + (h11 * fwdB);  // multiply and sum all funtions
        return R;            // return result
    }
}
