/*
 * While Tracking, samples a point inside the object's combined renderer bounds at most SampleRate
 * times a second. Samples that have not moved are dropped, and up to MaxSamples of the rest are
 * kept. After each kept sample, a double-sided ribbon mesh is rebuilt through them, fading toward
 * the oldest. The ribbon lives on its own object under a shared TrailBaseObject root. That object
 * is set to the world origin with no rotation, so the world-space sample positions are written
 * straight in as vertices. Enabling clears the trail, disabling hides it and destroying the
 * component destroys it.
 */
using System.Collections.Generic;
using UnityEngine;

// Leaves a trail behind a moving object: the cut through the object at 'cut' of its height
// along 'axis' (0 = bottom, 1 = top), swept along the path it has taken while shown.
public class Trailer : MonoBehaviour
{
    /// <summary>
    /// A zero axis falls back to world up wherever it is used.
    /// </summary>
    public Vector3 axis = Vector3.up;
    public float cut = 0.5f;
    public Color Colour = new Color(0, 0, 0.8f, 0.5f);
    public bool Tracking = true;            // Recording positions
    public float SampleRate = 1;            // Samples per second

    private const int MaxSamples = 2000;

    private class Sample
    {
        public Vector3 Position;
        public float HalfWidth;
    }

    private List<Sample> Samples = new List<Sample>();
    private GameObject Base;
    private MeshFilter Filt;
    /// <summary>
    /// A value of -1 means no sample has been taken yet, so the first Update samples at once.
    /// </summary>
    private float LastSample = -1;

    void OnEnable()
    {
        // The ribbon object is made only once and reused on every later enable.
        if (Base == null)
        {
            GameObject TrailBase = GameObject.Find("TrailBaseObject");
            if (TrailBase == null)
            {
                TrailBase = new GameObject();
                TrailBase.name = "TrailBaseObject";
                TrailBase.transform.position = Vector3.zero;
                TrailBase.transform.rotation = Quaternion.identity;
            }

            Base = new GameObject();
            Base.name = gameObject.name + " Trail";
            Base.transform.parent = TrailBase.transform;
            Base.transform.position = Vector3.zero;
            Base.transform.rotation = Quaternion.identity;
            Base.transform.localScale = Vector3.one;

            Filt = Base.AddComponent<MeshFilter>();
            Filt.mesh = new Mesh();
            MeshRenderer Rend = Base.AddComponent<MeshRenderer>();
            Material M = DataCore.LoadDefaultMaterial("MotionTracker");
            if (M != null)
            {
                Rend.material = M;
            }
            Rend.material.color = Colour;
        }
        Base.SetActive(true);
        // Each enable starts a fresh, empty trail.
        Samples.Clear();
        LastSample = -1;
        Redraw();
    }

    void OnDisable()
    {
        if (Base != null)
        {
            Base.SetActive(false);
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

    void Update()
    {
        if (!Tracking)
        {
            return;
        }
        // For example, a SampleRate of 2 samples at most every 0.5 s, while a SampleRate of 0 or
        // less samples every frame.
        if (LastSample >= 0 && SampleRate > 0 && Time.time - LastSample < 1.0f / SampleRate)
        {
            return;
        }
        LastSample = Time.time;

        Sample S = TakeSample();
        // Moves under 1 cm are dropped, but LastSample was already updated, so the next try waits
        // another full interval.
        if (Samples.Count > 0 && (Samples[Samples.Count - 1].Position - S.Position).sqrMagnitude < 0.0001f)
        {
            return;     // Not moved
        }
        Samples.Add(S);
        // The oldest sample is dropped first.
        if (Samples.Count > MaxSamples)
        {
            Samples.RemoveAt(0);
        }
        Redraw();
    }

    // Where the object is cut now, and how wide it is there.
    private Sample TakeSample()
    {
        Vector3 Up = axis.sqrMagnitude > 0 ? axis.normalized : Vector3.up;
        Sample S = new Sample();

        Renderer[] Rs = GetComponentsInChildren<Renderer>();
        // With no renderers, the object's own position is used with a half-width of 0.1.
        if (Rs.Length == 0)
        {
            S.Position = transform.position;
            S.HalfWidth = 0.1f;
            return S;
        }
        Bounds B = Rs[0].bounds;
        for (int i = 1; i < Rs.Length; i++)
        {
            B.Encapsulate(Rs[i].bounds);
        }

        // Extent of the bounds along the axis, and across it
        float Along = Mathf.Abs(B.extents.x * Up.x) + Mathf.Abs(B.extents.y * Up.y) + Mathf.Abs(B.extents.z * Up.z);
        // Along is the box half-extent projected onto the axis, and Across is the extents with the
        // axis part removed. For example, extents (1,2,3) with an up axis give Along 2 and Across
        // (1,0,3).
        Vector3 Across = B.extents - Vector3.Scale(B.extents, new Vector3(Mathf.Abs(Up.x), Mathf.Abs(Up.y), Mathf.Abs(Up.z)));

        // The expression cut*2-1 maps 0..1 onto -1..1. For example, a cut of 0.75 with Along 2
        // puts the point 1 unit above the centre.
        S.Position = B.center + Up * (Along * (cut * 2.0f - 1.0f));
        // Half of the narrowest side across the axis
        S.HalfWidth = float.MaxValue;
        // For Across (1,0,3) this picks 1, skipping the near-zero component along the axis.
        for (int i = 0; i < 3; i++)
        {
            if (Across[i] > 0.01f && Across[i] < S.HalfWidth)
            {
                S.HalfWidth = Across[i];
            }
        }
        if (S.HalfWidth == float.MaxValue)
        {
            S.HalfWidth = 0.1f;
        }
        return S;
    }

    // A flat ribbon through the samples, lying across the axis.
    private void Redraw()
    {
        Mesh Msh = Filt.mesh;
        Msh.Clear();
        if (Samples.Count < 2)
        {
            return;
        }

        Vector3 Up = axis.sqrMagnitude > 0 ? axis.normalized : Vector3.up;
        Vector3[] Verts = new Vector3[Samples.Count * 2];
        Vector2[] UVs = new Vector2[Verts.Length];
        Color[] Cols = new Color[Verts.Length];
        // Each segment needs 12 indices: four triangles, two per face.
        int[] Tris = new int[(Samples.Count - 1) * 12];

        Vector3 Side = Vector3.zero;
        for (int i = 0; i < Samples.Count; i++)
        {
            // The last sample reuses the direction from its predecessor. When a direction is zero
            // or parallel to the axis, the previous Side is kept.
            Vector3 Dir = (i < Samples.Count - 1) ? Samples[i + 1].Position - Samples[i].Position : Samples[i].Position - Samples[i - 1].Position;
            Vector3 S = Vector3.Cross(Up, Dir);
            if (S.sqrMagnitude > 0.0000001f)
            {
                Side = S.normalized;
            }
            Verts[i * 2] = Samples[i].Position - Side * Samples[i].HalfWidth;
            Verts[i * 2 + 1] = Samples[i].Position + Side * Samples[i].HalfWidth;

            // Perc runs from 0 at the oldest sample to 1 at the newest. With Colour.a 0.5, alpha
            // goes from 0.1 to 0.5.
            float Perc = (float)i / (Samples.Count - 1);
            UVs[i * 2] = new Vector2(0, Perc);
            UVs[i * 2 + 1] = new Vector2(1, Perc);

            // Older parts fade out
            Color C = Colour;
            C.a = Colour.a * (0.2f + 0.8f * Perc);
            Cols[i * 2] = C;
            Cols[i * 2 + 1] = C;
        }

        // Both faces, so it shows from above and below
        int t = 0;
        for (int i = 0; i < Samples.Count - 1; i++)
        {
            int A = i * 2;
            Tris[t++] = A; Tris[t++] = A + 2; Tris[t++] = A + 1;
            Tris[t++] = A + 1; Tris[t++] = A + 2; Tris[t++] = A + 3;
            // The same quad is repeated with reversed winding for the back face.
            Tris[t++] = A; Tris[t++] = A + 1; Tris[t++] = A + 2;
            Tris[t++] = A + 1; Tris[t++] = A + 3; Tris[t++] = A + 2;
        }

        Msh.vertices = Verts;
        Msh.uv = UVs;
        Msh.colors = Cols;
        Msh.triangles = Tris;
        // Bounds are recalculated so culling follows the grown trail.
        Msh.RecalculateBounds();
        Msh.RecalculateNormals();
    }
}
