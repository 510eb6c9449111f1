/*
 * Builds a tube mesh along the Points polyline, read as world positions, and stores it in this
 * object's local space on its MeshFilter. CreateVerticies makes one ring of six vertices at radius
 * Diameter/2; Generate places a ring at each segment's start and end, oriented along the segment
 * and pulled back from bends, and MatchVerts stitches the two most recent rings into a band of
 * quads. A start ring is added only when the direction changes, so straight runs reuse the
 * previous end ring. OnDrawGizmos draws the polyline and each segment's frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class CosmeticLinks : MonoBehaviour
{
    public enum LinkStyle { pipe, cable, ducting, invisible };
    public LinkStyle Style;
    public Material MaterialToUse;
    /// <summary>
    /// Path in world coordinates; geometry needs at least two points, and Start skips generation
    /// when the list is empty.
    /// </summary>
    public List<Vector3> Points = new List<Vector3>();

    /// <summary>
    /// Tube width; ring radius is half of it, and it also scales how far rings are moved back from
    /// bends.
    /// </summary>
    public float Diameter = 1.0f;

    bool SmoothShaded = true;

    void Start()
    {
        if (Points.Count > 0)
        {
            Generate();
        }

    }

    /// <summary>
    /// Ring in the XY plane around the origin, facing +Z. With six segments the step is 2π/6,
    /// giving vertices every 60° from 0° to 300° at radius Diameter/2.
    /// </summary>
    Vector3[] CreateVerticies()
    {
        int CircleSegments = 6;

        List<Vector3> Localized = new List<Vector3>();

        int CS = CircleSegments;
        if (CircleSegments == 1)
        {
            CS = 2;
        }

        float Factor = Mathf.PI * 2.0f / (float)CS;
        for (int i = 0; i < CircleSegments; i++)
        {

            float Angle = Factor * (float)i;

            float X = ((Diameter * 0.5f) * Mathf.Cos(Angle));
            float Y = ((Diameter * 0.5f) * Mathf.Sin(Angle));

            Localized.Add(new Vector3(X, Y, 0.0f));

        }

        if (Localized.Count <= 4)
        {
            SmoothShaded = false;
        }
        return Localized.ToArray();
    }

    /// <summary>
    /// Stitches the last two rings in Verts, each VCount long: ring A starts at AIndex and ring B
    /// right after it at BIndex. The closest A–B vertex pair fixes Offset, the index shift that
    /// lines B up with A, so rotated rings are still joined nearest vertex to nearest vertex.
    /// </summary>
    int[] MatchVerts(ref List<Vector3> Verts, int VCount)
    {
        List<int> Tris = new List<int>();

        int AIndex = Verts.Count - (VCount * 2);
        int BIndex = AIndex + VCount;

        int TotalCount = Verts.Count;

        int IFirst = -1;
        int JFirst = -1;

        float MinDist = float.MaxValue;
        int GoingTo = -1;

        for (int I = 0; I < VCount; I++)
        {
            for (int J = 0; J < VCount; J++)
            {
                Vector3 V = Verts[AIndex + I] - Verts[AIndex + VCount + J];

                float FDist = V.sqrMagnitude;
                if (FDist < MinDist)
                {
                    MinDist = FDist;
                    GoingTo = J;
                    IFirst = I;
                    JFirst = J;
                }
            }
        }

        int Offset = JFirst - IFirst;

        int ILock = IFirst;
        int JLock = JFirst;

        MinDist = float.MaxValue;
        GoingTo = -1;
        int INext = -1;
        int JNext = -1;

        for (int I = 0; I < VCount; I++)
        {
            if (I == ILock)
            {
                continue;
            }

            for (int J = 0; J < VCount; J++)
            {
                if (J == JLock)
                {
                    continue;
                }

                
                float FDist = (Verts[AIndex + I] - Verts[AIndex + VCount + J]).sqrMagnitude;
                if (FDist < MinDist)
                {
                    MinDist = FDist;
                    GoingTo = J;
                    INext = I;
                    JNext = J;
                }
            }
        }


        if ((INext == 0) && (IFirst == VCount - 1))
        {
            INext = VCount;
        }

        if ((JNext == 0) && (JFirst == VCount - 1))
        {
            JNext = VCount;
        }


        {
            bool Reverse = false;

            if ((INext > IFirst) && (JNext > JFirst))
            {
                Reverse = false;
            }
            else
            {
                if ((INext < IFirst) && (JNext < JFirst))
                {
                    Reverse = true;

                }
                else
                {
                    Reverse = true;
                }
            }

            for (int I = 0; I < VCount; I++)
            {
                int ANext = AIndex + I + 1;
                if (I == VCount - 1)
                {
                    ANext = ANext - VCount;
                }

                int BNext = BIndex + I + Offset;
                if (BNext >= TotalCount)
                {
                    BNext = BNext - VCount;
                }

                // A negative Offset can land before ring B; adding VCount wraps it, e.g. with
                // BIndex 6, Offset -2 at I = 0 gives 4, which becomes 10.
                if (BNext < BIndex)
                {
                    BNext = BNext + VCount;
                }

                int BNext_Two = BNext + 1;

                if (BNext_Two >= TotalCount)
                {
                    BNext_Two = BNext_Two - VCount;
                }
                if (BNext < BIndex)
                {
                    BNext = BNext + VCount;
                }

                Tris.Add(BNext);
                Tris.Add(AIndex + I);
                Tris.Add((BNext_Two));
                Tris.Add((BNext_Two));
                Tris.Add((AIndex + I));
                Tris.Add(ANext);
            }

            return Tris.ToArray();
        }
    }




    /// <summary>
    /// Replaces the object's mesh with a freshly built one, adding MeshFilter and MeshRenderer if
    /// absent. Each pass of the loop handles the segment from Points[i-1] to Points[i].
    /// </summary>
    public void Generate()
    {
        MeshFilter MF = base.gameObject.GetComponent<MeshFilter>();
        if (MF == null)
        {
            MF = base.gameObject.AddComponent<MeshFilter>();
        }

        MeshRenderer MR = base.gameObject.GetComponent<MeshRenderer>();
        if (MR == null)
        {
            MR = base.gameObject.AddComponent<MeshRenderer>();
        }

        List<Vector3> Verts = new List<Vector3>();
        List<int> Tris = new List<int>();
        List<Vector2> UVs = new List<Vector2>();

        Mesh M = new Mesh();
        Vector3[] RingVerts = CreateVerticies();

        Vector3 LastNormal = Vector3.zero;
        Quaternion LastRotation = Quaternion.identity;

        int Count = Points.Count;
        for (int i = 1; i < Count; i++)
        {
            Vector3 Difference = (Points[i] - Points[i - 1]);
            Vector3 Normal = Difference.normalized;

            // The ring frame faces along the segment with world up as reference.
            Quaternion Rotation = Quaternion.LookRotation(Normal, Vector3.up);

            Vector3 Adjust = Vector3.zero;
            if (i > 1)
            {
                // Acos of the quaternion dot product is half the turn between the previous and
                // this segment's frames; rounding can push the dot past 1, giving NaN, which
                // leaves no shift. For a 90° bend the dot is about 0.707, the angle π/4 ≈ 0.785,
                // and with Diameter 1 the start ring moves 0.39 units along the segment.
                float Angle = Mathf.Acos(Quaternion.Dot(Rotation, LastRotation));
                if (!float.IsNaN(Angle))
                {
                    Angle = Angle * Diameter / 2.0f;

                    Adjust = Normal * Angle;
                }
            }

            Matrix4x4 ToWorldMatrix = Matrix4x4.TRS(Points[i - 1] + Adjust, Rotation, Vector3.one);

            // At i = 1 LastNormal is zero, so any nonzero first segment gets a start ring; later,
            // an unchanged direction reuses the previous end ring as start.
            if (Normal != LastNormal)
            {
                ToWorldMatrix = Matrix4x4.TRS(Points[i - 1] + Adjust, Rotation, Vector3.one);

                foreach (Vector3 V in RingVerts)
                {
                    Verts.Add(base.transform.InverseTransformPoint(ToWorldMatrix.MultiplyPoint(V)));
                }
            }

            int SecondStart = Verts.Count - (RingVerts.Length * 2);
            int ThirdStart = SecondStart + RingVerts.Length;

            // After a direction change the previous end ring and this start ring are the last two
            // rings, so MatchVerts bridges the bend.
            if ((i > 1) && (LastNormal != Normal))
            {

                int[] NextTris = MatchVerts(ref Verts, RingVerts.Length);
                foreach (int N in NextTris)
                {
                    Tris.Add(N);
                }
            }

            Adjust = Vector3.zero;
            // The end ring is pulled back from Points[i] by the same rule, using the turn to the
            // next segment; the last segment ends exactly at the final point.
            if (i < Count - 1)
            {
                Vector3 NextNormal = (Points[i + 1] - Points[i]).normalized;
                Quaternion NextRotation = Quaternion.LookRotation(NextNormal);
                float NextAngle = Mathf.Acos(Quaternion.Dot(NextRotation, Rotation));
                if (!float.IsNaN(NextAngle))
                {
                    NextAngle *= Diameter / 2.0f;

                    Adjust = Normal * NextAngle;
                }
            }

            ToWorldMatrix = Matrix4x4.TRS(Points[i] - Adjust, Rotation, Vector3.one);
            foreach (Vector3 V in RingVerts)
            {
                Verts.Add(base.transform.InverseTransformPoint(ToWorldMatrix.MultiplyPoint(V)));
            }

            SecondStart = Verts.Count - (RingVerts.Length * 2);
            ThirdStart = SecondStart + RingVerts.Length;

            // Joins this segment's start ring, or the reused previous end ring, to its end ring.
            int[] LastTris = MatchVerts(ref Verts, RingVerts.Length);
            foreach (int N in LastTris)
            {
                Tris.Add(N);
            }



            LastNormal = Normal;
            LastRotation = Rotation;
        }


        M.name = base.gameObject.name + " Mesh";
        M.SetVertices(Verts);
     
        M.SetTriangles(Tris, 0);
        M.SetUVs(0, UVs);
        M.RecalculateBounds();
        M.RecalculateNormals();
        M.RecalculateTangents();

        MF.sharedMesh = M;

        // The renderer gets exactly one material, MaterialToUse.
        MR.materials = new Material[] { MaterialToUse };
    }

    /// <summary>
    /// Draws each segment in yellow, its unit direction from the start point in green, and the ring
    /// frame's up axis at the start in red, all in world space.
    /// </summary>
    void OnDrawGizmos()
    {
        int Count = Points.Count;
        for (int i = 1; i < Count; i++)
        {
            Vector3 Difference = (Points[i] - Points[i - 1]);
            Vector3 Normal = Difference.normalized;

            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(Points[i - 1], Points[i]);

            Quaternion Rotation = Quaternion.LookRotation(Normal);
            Gizmos.color = Color.green;
            Gizmos.DrawLine(Points[i - 1], Points[i - 1] + Normal);
            Gizmos.color = Color.red;
            Matrix4x4 ToWorldMatrix = Matrix4x4.TRS(Points[i - 1], Rotation, Vector3.one);
            Gizmos.DrawLine(ToWorldMatrix.MultiplyPoint(Vector3.zero), ToWorldMatrix.MultiplyPoint(Vector3.up));
        }

    }


}
