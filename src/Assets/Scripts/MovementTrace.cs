using System.Collections.Generic;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

// This creates a trail based on movement (and later, turn) defined points
// it should very eventually be made efficient, but for now it just does
// absolutely everything and only checks a small number of divisions
public class MovementTraceFromHistory : MonoBehaviour
{
    // DateTime is not serialisable so this will come from PlayerHistory and
    // be saved out
    private class SRecord
    {
        public System.DateTime DT;
        public Vector3 Position = Vector3.zero;
        public Quaternion Rotation = Quaternion.identity;
    }

    // Offset from the object, in case it's not aligned with its mesh/origin
    public Vector3 Offset = Vector3.zero;

    // How many subdivisions we will have over the longest path
    public float Divisions = 5f;

    // Scaling to make the mesh. Should be influenced by the player's size?
    // Maybe drawing should just occur after scaling hah
    public float Scaling = 1f;

    // Our material for the length of the trail
    public Material TrailMaterial;

    // Our visible points, constructed from data
    [HideInInspector] public List<MovementPoint> Points;

    // Rendering gear
    private MeshFilter Filt;
    private MeshRenderer Rend;
    private GameObject Base;

    // I need to know how long in total the mesh is made out of
    private float TotalLength = 0f;

    // The beacon will follow the trail, and be scaled larger when reaching
    // a safer destination
    [HideInInspector] public GameObject Beacon;
    public GameObject BeaconPrefab;

    public Vector3 TrackStart;

    // This is paired with the past 10 or so 'ticks' of plyaer pos fed into it
    private List<SRecord> DataPoints = new List<SRecord>();

    // If we need to redraw next frame
    private bool RedrawNext = true;

    void Start()
    {
        // This object is owned by the Trails object
        // to avoid 'corruption' in runtime prefab changes
        // every trail exists within the scope of this object scale
        // and is unparented

        GameObject TrailBase = GameObject.Find("TrailBaseObject");
        if (TrailBase == null)
        {
            TrailBase = new GameObject();
            TrailBase.name = "TrailBaseObject";
            TrailBase.transform.position = Vector3.zero;
            TrailBase.transform.rotation = Quaternion.identity;
        }

        // Create the base object
        Base = new GameObject();
        Base.name = gameObject.name + "Trail Renderer";
        Base.transform.position = Vector3.zero;
        Base.transform.rotation = Quaternion.identity;
        Base.transform.parent = TrailBase.transform;

        Filt = Base.GetComponent<MeshFilter>();
        Rend = Base.GetComponent<MeshRenderer>();

        if (Filt == null) { Filt = Base.AddComponent<MeshFilter>(); }
        if (Filt.mesh == null) { Filt.mesh = new Mesh(); }

        if (Rend == null)
        {
            Rend = Base.AddComponent<MeshRenderer>();
            Rend.material = TrailMaterial;
        }

        Regenerate();
    }

    public void ClearPoints()
    {
        DataPoints.Clear();
    }

    // Add a point from data fed in
    public void AddPoint(System.DateTime D, Vector3 Pos)
    {
        SRecord R = new SRecord();
        R.DT = D;
        R.Position = Pos;
        R.Rotation = Quaternion.identity;

        DataPoints.Add(R);
    }

    public void Regenerate()
    {
        ApplyPoints();

        ChangedPoints();

    }
    // (Re)issues a list of points
    private void ApplyPoints()
    {
        Points = new List<MovementPoint>();
        Points.Clear();

        long StartTime = DataPoints[0].DT.Ticks;

        foreach (SRecord O in DataPoints)
        {
            MovementPoint M = new MovementPoint(O.Position + Offset);

            M.TimeOffset = (O.DT.Ticks - StartTime) / (float)System.TimeSpan.TicksPerSecond;

            Points.Add(M);
        }
    }


    void OnDestroy()
    {
        if (Base != null)
        {
            Destroy(Base);
            Base = null;
        }
    }

    // Points have changed, recalculate the mesh
    private void ChangedPoints()
    {
        RedrawNext = true;
    }

    // Generate the mesh
    private void Redraw()
    {
        RedrawNext = false;

        // Dont mesh with a complete nothing to show
        if (Points.Count <= 1)
        { return; }

        List<Vector3> Positions = new List<Vector3>();
        List<Vector2> UVs = new List<Vector2>();
        List<int> Tris = new List<int>();
        List<Color> Colors = new List<Color>();

        Vector3 Up = transform.up;

        int Pos = 0;
        Vector3 Scale = new Vector3(Scaling, Scaling, Scaling);

        Vector3 PrevDir = Vector3.zero;

        // Subdivisions we will skip
        float DivSkip = 1f / Divisions;

        // Total time we're covering
        float TotalTime = Points[Points.Count - 1].TimeOffset - Points[0].TimeOffset;

        float MinOpacity = 0.5f;
        float OpRange = 1f - MinOpacity;

        Vector3 Dir = Points[1].Position - Points[0].Position;
        Matrix4x4 M = Matrix4x4.TRS(Points[0].Position + TrackStart, Quaternion.LookRotation(Dir, transform.up), Scale);
        Positions.Add(M.MultiplyPoint(new Vector3(-0.1f, -0.1f, 0)));
        Positions.Add(M.MultiplyPoint(new Vector3(0.1f, -0.1f, 0)));
        Positions.Add(M.MultiplyPoint(new Vector3(0.1f, 0.1f, 0)));
        Positions.Add(M.MultiplyPoint(new Vector3(-0.1f, 0.1f, 0)));
        UVs.Add(new Vector2(0, 0));
        UVs.Add(new Vector2(0.25f, 0));
        UVs.Add(new Vector2(0.5f, 0));
        UVs.Add(new Vector2(0.75f, 0));
        Colors.Add(new Color(1, 1, 1, 0.5f));
        Colors.Add(new Color(1, 1, 1, 0.5f));
        Colors.Add(new Color(1, 1, 1, 0.5f));
        Colors.Add(new Color(1, 1, 1, 0.5f));

        float PrevD = 0;
        Vector3 P0 = Points[0].Position;


        // We dont want equal spacing, but to have more control over where the
        // really curvy bits are. This spacing calculation is gross
        float[] Distribute = new float[(int)Divisions];

        int DS;
        for (DS = 0; DS < Divisions / 2; DS++)
        {
            Distribute[DS] = 1 - Mathf.Sqrt((Divisions - (DS + 1)) / Divisions);
        }
        for (DS = (int)Divisions / 2; DS < Divisions; DS++)
        {
            Distribute[DS] = Mathf.Sqrt(DS / Divisions);
        }

        // Collect the distribution factors we calculate as text
        string FD = string.Empty;
        foreach (float fl in Distribute)
        {
            float FDl = fl;
            if (FD != string.Empty)
            {
                FD += ", ";
            }
            FD += FDl.ToString();
        }

        float Measured = 0f;
        for (int cp = 1; cp < Points.Count; cp++)
        {
            float InU = Measured;

            Vector3 pP1, pP2, pP3;

            if (cp < Points.Count - 1) { pP3 = Points[cp + 1].Position; }
            else { pP3 = Points[cp].Position; }

            if (cp > 1) { pP1 = Points[cp - 2].Position; }
            else { pP1 = Points[0].Position; }

            // We calculate the spline over the entire track twice per point which isn't
            // very efficient and likely why this is unsuitable in editor

            // The simple calculation used elsewhere doesn't work because the distance between each
            // point is not equal.

            for (int dv = 0; dv < Divisions; dv++)
            {
                float FDv = Distribute[dv];

                Vector3 p0 = Points[cp - 1].Position;
                Vector3 p1 = Points[cp].Position;

                if (FDv > 0 && FDv < 1)
                {
                    p0 = SplineSolver(pP1, Points[cp - 1].Position, Points[cp].Position, pP3, FDv);
                    p1 = SplineSolver(pP1, Points[cp - 1].Position, Points[cp].Position, pP3, FDv + DivSkip);
                }

                Dir = p1 - p0;
                Dir.Normalize();

                float Opacity = Mathf.Lerp(Points[cp - 1].TimeOffset, Points[cp].TimeOffset, FDv) - Points[0].TimeOffset;
                Opacity /= TotalTime;

                Opacity = (Opacity * 0.8f) + 0.2f;

                M = Matrix4x4.TRS(p1 + TrackStart, Quaternion.LookRotation(Dir), Scale);
                int P = Positions.Count;
                Positions.Add(M.MultiplyPoint(new Vector3(-0.1f, -0.1f, 0)));
                Positions.Add(M.MultiplyPoint(new Vector3(0.1f, -0.1f, 0)));
                Positions.Add(M.MultiplyPoint(new Vector3(0.1f, 0.1f, 0)));
                Positions.Add(M.MultiplyPoint(new Vector3(-0.1f, 0.1f, 0)));
                UVs.Add(new Vector2(0, 0));
                UVs.Add(new Vector2(0.25f, 0));
                UVs.Add(new Vector2(0.5f, 0));
                UVs.Add(new Vector2(0.75f, 0));

                float oP = MinOpacity + (Opacity) * OpRange;

                Colors.Add(new Color(1, 1, 1, oP));
                Colors.Add(new Color(1, 1, 1, oP));
                Colors.Add(new Color(1, 1, 1, oP));
                Colors.Add(new Color(1, 1, 1, oP));

                Tris.Add(Pos);
                Tris.Add(Pos + 1);
                Tris.Add(P);

                Tris.Add(Pos + 1);
                Tris.Add(P + 1);
                Tris.Add(P);

                Tris.Add(Pos + 1);
                Tris.Add(Pos + 2);
                Tris.Add(P + 1);

                Tris.Add(Pos + 2);
                Tris.Add(P + 2);
                Tris.Add(P + 1);

                Tris.Add(Pos + 2);
                Tris.Add(Pos + 3);
                Tris.Add(P + 2);

                Tris.Add(Pos + 3);
                Tris.Add(P + 3);
                Tris.Add(P + 2);

                Tris.Add(Pos + 3);
                Tris.Add(Pos);
                Tris.Add(P + 3);

                Tris.Add(Pos);
                Tris.Add(P);
                Tris.Add(P + 3);

                Pos = P;

                PrevDir = Dir;
            }
            Measured = InU;
        }


            // Our little spawnable chunks can be unique over things in play, so
            // we'll add one at the end and move it as we go
            if (Beacon == null && BeaconPrefab != null)
        {
            Beacon = Instantiate(BeaconPrefab);
            Beacon.transform.parent = Filt.gameObject.transform;
            Beacon.transform.position = Points[Points.Count - 1].Position + TrackStart;
        }

        // Make the mesh            
        Mesh Msh = Filt.mesh;
        Msh.Clear();
            Msh.vertices = Positions.ToArray();
            Msh.uv = UVs.ToArray();
            Msh.SetTriangles(Tris.ToArray(), 0);
            Msh.colors = Colors.ToArray();
            Msh.RecalculateBounds();
            Msh.RecalculateNormals();

            Rend.enabled = true;
    }

    // Update is called once per frame
    void Update()
    {
        // Dont redraw over and over when not needed
        if (RedrawNext) { Redraw(); }
    }

    private Vector3 SimpleSplineSolver(Transform A, float AS, Transform B, float BS, float s)
    {
        float h00 = (2 * s * s * s) - (3 * s * s) + 1; // calculate basis function 1
        float h01 = -(2 * s * s * s) + (3 * s * s); // calculate basis function 2
        float h10 = (s * s * s) - (2 * s * s) + s; // calculate basis function 3
        float h11 = (s * s * s) - (s * s); // calculate basis function 4
        Vector3 p0 = A.position; // point for C1
        Vector3 p1 = B.position; // point for C2
        Vector3 m0 = Matrix4x4.TRS(new Vector3(0,0,0), A.rotation, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1,0,0)) * AS;
        Vector3 m1 = Matrix4x4.TRS(new Vector3(0, 0, 0), B.rotation, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1, 0, 0)) * BS;
        
        // multiply and sum all functions
        // together to build the interpolated
        // point along the curve.
        return (h00 * p0) + (h01 * p1) + (h10 * m0) + (h11 * m1);
    }
    private Vector3 SimpleSplineSolver(Vector3 A, float AS, Vector3 B, float BS, float s)
    {
        float h00 = (2 * s * s * s) - (3 * s * s) + 1; // calculate basis function 1
        float h01 = -(2 * s * s * s) + (3 * s * s); // calculate basis function 2
        float h10 = (s * s * s) - (2 * s * s) + s; // calculate basis function 3
        float h11 = (s * s * s) - (s * s); // calculate basis function 4
        Vector3 p0 = A; // point for C1
        Vector3 p1 = B; // point for C2
        Vector3 m0 = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1, 0, 0)) * AS;
        Vector3 m1 = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1, 0, 0)) * BS;

        // multiply and sum all functions
        // together to build the interpolated
        // point along the curve.
        return (h00 * p0) + (h01 * p1) + (h10 * m0) + (h11 * m1);
    }

    private Vector3 SplineSolver(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float tx = 0f ; float ty = 0f ; float tz = 0f ;
        float t2 = t * t ;
        float t3 = t2 * t ;
     
        tx = 0.5f * ( 2 * p1.x + ( - p0.x + p2.x ) * t + ( 2 * p0.x - 5 * p1.x + 4 * p2.x - p3.x ) * t2 + ( - p0.x + 3 * p1.x - 3 * p2.x + p3.x ) * t3 ) ;
        ty = 0.5f * ( 2 * p1.y + ( - p0.y + p2.y ) * t + ( 2 * p0.y - 5 * p1.y + 4 * p2.y - p3.y ) * t2 + ( - p0.y + 3 * p1.y - 3 * p2.y + p3.y ) * t3 ) ;
        tz = 0.5f * ( 2 * p1.z + ( - p0.z + p2.z ) * t + ( 2 * p0.z - 5 * p1.z + 4 * p2.z - p3.z ) * t2 + ( - p0.z + 3 * p1.z - 3 * p2.z + p3.z ) * t3 ) ;
     
        return new Vector3(tx, ty, tz) ;
    }

    public class MovementPoint
    {
        public Vector3 Position;

        // Not sure if it should be this way
        public float TimeOffset;

        public MovementPoint() { }

        public MovementPoint(Vector3 V)
        {
            Position = V;
        }
    }
}
