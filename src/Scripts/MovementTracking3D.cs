/*
 * Draws a timed movement trail. DataPoints holds timestamped records, and ApplyPoints turns them
 * into MovementPoints that carry a position and the whole seconds since the first record. Redraw
 * then sweeps a square tube through those points along Catmull-Rom curves, shading by elapsed time
 * rather than distance: alpha rises from 0.2 to 1 between the first and last record. A beacon
 * object is kept at the last point. Start sets up the trail object under the shared
 * "TrailBaseObject" holder and calls Sync; later edits to DataPoints show only after Sync, which
 * marks the mesh for rebuild on the next Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class MovementTracking3D : MonoBehaviour
{
    public GameObject BeaconPrefab;
    public Material TrailMaterial;
    public Transform TrackPoint;

    /// <summary>
    /// Rebuilt from DataPoints by ApplyPoints; positions are relative to TrackPoint.
    /// </summary>
    [HideInInspector]
    public List<MovementPoint> Points;
    public float Divisions = 5;
    public List<SRecord> DataPoints = new List<SRecord>();

    MeshFilter Filt;
    MeshRenderer Rend;
    GameObject Base;

    bool RedrawNext = true;
    float TotalLength;

    [HideInInspector]
    public GameObject Beacon;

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
        Filt = Base.GetComponent<MeshFilter>();
        Rend = Base.GetComponent<MeshRenderer>();
        if (Filt == null) { Filt = Base.AddComponent<MeshFilter>(); }
        if (Filt.mesh == null) { Filt.mesh = new Mesh(); }
        if (Rend == null) { Rend = Base.AddComponent<MeshRenderer>(); Rend.material = TrailMaterial; }
        Sync();
    }

    /// <summary>
    /// Converts the records first and then flags the rebuild, so the next Update draws from the
    /// fresh Points.
    /// </summary>
    void Sync()
    {
        ApplyPoints();
        ChangedPoints();
    }

    void ApplyPoints()
    {
        Points = new List<MovementPoint>();
        Points.Clear();

        // DataPoints needs at least one record, or this index throws. Offsets count from the first
        // record in the list, and the tick division is integer, so a record 2.5 s later gets
        // Offset 2.
        long epoch = DataPoints[0].DT.Ticks;
        foreach (SRecord t in DataPoints)
        {
            MovementPoint p = new MovementPoint(t.Position);
            p.Offset = (t.DT.Ticks - epoch)/TimeSpan.TicksPerSecond;
             Points.Add(p);
        }
    }

    public class MovementPoint
    {
        public Vector3 Position;
        public float Offset;

        public MovementPoint() { }
        public MovementPoint(Vector3 V)
        {
            Position = V;
        }
    }

    public class SRecord
    {
        public Vector3 Position = Vector3.zero;
        public Quaternion Rotation = Quaternion.identity;
        public DateTime DT;

        public SRecord(Vector3 P, Quaternion R, DateTime D)
        {
            Position = P;
            Rotation = R;
            DT = D;
        }

    }

    public void ChangedPoints()
    {
        RedrawNext = true;
    }

    public void Redraw()
    {
        RedrawNext = false;
        if (Points.Count <= 1) { return; }
        var verts = new List<Vector3>();
        var uvs = new List<Vector2>();
        var tris = new List<int>();
        var cols = new List<Color>();
        
        Vector3 LocalUp = transform.up;

        int StartPoint = 0;
        Vector3 Scale = new Vector3(1, 1, 1);
        Vector3 LastFwd = Vector3.zero;

        float Interval = 1 / Divisions;

        // Span of the whole trail in whole seconds; it is 0 when every record falls in the same
        // second as the first.
        float Offset = Points[Points.Count - 1].Offset - Points[0].Offset;

        Vector3 FirstFwd = Points[0].Position - Points[1].Position;

        // Opening ring at Points[0], facing back along the first chord, with alpha 0.
        Matrix4x4 mat = Matrix4x4.TRS(Points[0].Position + TrackPoint.position, Quaternion.LookRotation(FirstFwd, transform.up), Scale);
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
        Vector3 lastpos = Points[0].Position;

        // Sample positions within a segment: for Divisions 5 the table ends as 0.106, 0.225,
        // 0.632, 0.775 and 0.894, because the second loop overwrites index 2 (0.368 becomes
        // 0.632).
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
        for (int i = 1; i < Points.Count; i++)
        {
            float LastSplinePoint = CurrentDist;
            Vector3 FirstPoint;
            Vector3 SecondPoint;

            // Catmull-Rom needs a point beyond each end of the segment; past the list ends,
            // phantom points are made by mirroring. With Points (0,0,0) and (1,0,0), FirstPoint
            // becomes (-1,0,0) and SecondPoint (2,0,0).
            if (i < Points.Count - 1)
            {
                SecondPoint = Points[i + 1].Position;
            }
            else
            {
                SecondPoint = Points[Points.Count - 1].Position + (Points[Points.Count - 1].Position - Points[Points.Count - 2].Position);
            }

            if (i > 1)
            {
                FirstPoint = Points[i - 2].Position;
            }
            else
            {
                FirstPoint = Points[0].Position + (Points[0].Position - Points[1].Position);
            }
            for (int x = 0; x < Divisions; x++)
            {
                float p = Percents[x];

                Vector3 NFirstPos = Points[i - 1].Position;
                Vector3 SecondPos = Points[i].Position;

                // Both samples lie on the curve from Points[i-1] to Points[i]; when p + Interval
                // exceeds 1, the same cubic is continued past Points[i].
                if (p > 0 && p < 1)
                {
                    NFirstPos = SplineSolver(FirstPoint, Points[i - 1].Position, Points[i].Position, SecondPoint, p);
                    SecondPos = SplineSolver(FirstPoint, Points[i - 1].Position, Points[i].Position, SecondPoint, p+Interval);
                }

                Vector3 fwd = (SecondPos - NFirstPos);
                fwd.Normalize();

                // Alpha comes from time: the offsets are interpolated linearly at p, divided by
                // the total span, then mapped into 0.2 to 1. With offsets 0, 10 and 20 and p 0.5
                // on the second segment, lerp gives 15, 15 / 20 = 0.75, and 0.75 * 0.8 + 0.2 =
                // 0.8.
                float DistanceCovered = Mathf.Lerp(Points[i-1].Offset,Points[i].Offset,p) - Points[0].Offset;
                if (Offset > 0) { DistanceCovered /= Offset; }
                DistanceCovered = (DistanceCovered * 0.8f)+0.2f;

                // These rings use the default world up, whereas the opening ring uses
                // transform.up.
                mat = Matrix4x4.TRS(SecondPos + TrackPoint.position, Quaternion.LookRotation(fwd), Scale);

                int NumVerts = verts.Count;

                verts.Add(mat.MultiplyPoint(new Vector3(-0.1f, -0.1f,  0)));
                verts.Add(mat.MultiplyPoint(new Vector3( 0.1f, -0.1f,  0)));
                verts.Add(mat.MultiplyPoint(new Vector3( 0.1f,  0.1f,  0)));
                verts.Add(mat.MultiplyPoint(new Vector3(-0.1f,  0.1f,  0)));

                uvs.Add(new Vector2(0.0f, 0.0f));
                uvs.Add(new Vector2(0.25f, 0.0f));
                uvs.Add(new Vector2(0.5f, 0.0f));
                uvs.Add(new Vector2(0.75f, 0.0f));

                cols.Add(new Color(1, 1, 1, DistanceCovered));
                cols.Add(new Color(1, 1, 1, DistanceCovered));
                cols.Add(new Color(1, 1, 1, DistanceCovered));
                cols.Add(new Color(1, 1, 1, DistanceCovered));

                // Eight triangles join the four sides of the previous ring to the new ring, with
                // side 3 wrapping back to corner 0.
                tris.Add(StartPoint + 0); tris.Add(StartPoint + 1); tris.Add(NumVerts + 0);
                tris.Add(StartPoint + 1); tris.Add(NumVerts + 1); tris.Add(NumVerts + 0);

                tris.Add(StartPoint + 1); tris.Add(StartPoint + 2); tris.Add(NumVerts + 1);
                tris.Add(StartPoint + 2); tris.Add(NumVerts + 2); tris.Add(NumVerts + 1);

                tris.Add(StartPoint + 2); tris.Add(StartPoint + 3); tris.Add(NumVerts + 2);
                tris.Add(StartPoint + 3); tris.Add(NumVerts + 3); tris.Add(NumVerts + 2);

                tris.Add(StartPoint + 3); tris.Add(StartPoint + 0); tris.Add(NumVerts + 3);
                tris.Add(StartPoint + 0); tris.Add(NumVerts + 0); tris.Add(NumVerts + 3);

                StartPoint = NumVerts;
                LastFwd = fwd;
            }
        }
        if (Beacon == null)
        {
            Beacon = GameObject.Instantiate(BeaconPrefab);
            Beacon.transform.parent = Filt.gameObject.transform;
        }
        // The position is set in world space on every redraw, so parenting under the trail object
        // does not shift the beacon.
        Beacon.transform.position = Points[Points.Count-1].Position+TrackPoint.transform.position;

        Mesh mesh = Filt.mesh;
        // Clearing first removes the old triangle indices before a possibly shorter vertex array
        // is assigned.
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
    /// Hermite blend with each tangent along its transform's local X axis, scaled by AS and BS.
    /// </summary>
    Vector3 SimpleSplineSolver(Transform A, float AS, Transform B, float BS, float s)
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
    /// The same Hermite blend, but both tangents lie along world X scaled by AS and BS, since the
    /// identity matrix leaves (1,0,0) unchanged.
    /// </summary>
    Vector3 SimpleSplineSolver(Vector3 A, float AS, Vector3 B, float BS, float s)
    {
        float h00 = 2 * s * s * s - 3 * s * s + 1;          // calculate basis function 1
        float h10 = -2 * s * s * s + 3 * s * s;            // calculate basis function 2
        float h01 = s * s * s - 2 * s * s + s;             // calculate basis function 3
        float h11 = s * s * s - s * s;                     // calculate basis function 4
        Vector3 p0 = A;
        Vector3 p1 = B;
        Vector3 fwdA = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1, 0, 0)) * AS;
        Vector3 fwdB = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1, 0, 0)) * BS;
        Vector3 R = (h00 * p0) + (h10 * p1) + (h01 * fwdA) + (h11 * fwdB);  // multiply and sum all funtions
        return R;            // return result
    }

    /// <summary>
    /// Uniform Catmull-Rom evaluated per axis: it returns p1 at t = 0 and p2 at t = 1, with
    /// tangents at those ends of (p2 - p0) / 2 and (p3 - p1) / 2.
    /// </summary>
    Vector3 SplineSolver(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float a = 0f;
        float b = 0f;
        float c = 0f;
        float t2 = t * t;
        float t3 = t2 * t;

        a = 0.5f * ((2.0f * p1.x) + (-p0.x + p2.x) * t + (2.0f * p0.x - 5.0f * p1.x + 4 * p2.x - p3.x) * t2 + (-p0.x + 3.0f * p1.x - 3.0f * p2.x + p3.x) * t3);
        b = 0.5f * ((2.0f * p1.y) + (-p0.y + p2.y) * t + (2.0f * p0.y - 5.0f * p1.y + 4 * p2.y - p3.y) * t2 + (-p0.y + 3.0f * p1.y - 3.0f * p2.y + p3.y) * t3);
        c = 0.5f * ((2.0f * p1.z) + (-p0.z + p2.z) * t + (2.0f * p0.z - 5.0f * p1.z + 4 * p2.z - p3.z) * t2 + (-p0.z + 3.0f * p1.z - 3.0f * p2.z + p3.z) * t3);

        return new Vector3(a, b, c);
    }
}
