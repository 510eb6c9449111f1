/*
 * Records the object's world position and rotation as it moves, and on each new sample rebuilds a
 * child trail object whose MeshRenderer uses TraceMaterial. Update drives sampling and Redraw
 * replaces the trail. Once two samples exist, Redraw calls GenerateOutline, which builds an
 * orthographic view-projection from the first two samples and the up vector captured in Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class MotionTracer : MonoBehaviour {

    /// <summary>
    /// Samples in recording order, oldest at index 0.
    /// </summary>
    private List<TravelLog> m_Path = new List<TravelLog>();
    private float m_LastUpdate = -1;
        
    private Vector3 m_LastPosition = Vector3.zero;

    public Material TraceMaterial;

    private Vector3 m_OriginalUp = Vector3.zero;

    private Vector3[] Outline;
    public float UpdateRate = 1;

    private GameObject m_Trail;

    private class TravelLog
    {
        public Vector3 Position;
        public Quaternion Orientation;

        public TravelLog(Transform T)
        {
            Position = T.position;
            Orientation = T.rotation;
        }
    }

	void Start () {
        m_LastPosition = transform.position;
        m_OriginalUp = transform.up;
    }

    void GenerateOutline () {

        Vector3 firstStraight = m_Path[0].Position - m_Path[1].Position;
        Vector3 secondStraight = m_Path[1].Position - m_Path[0].Position;
        
        Matrix4x4 projMat = Matrix4x4.Ortho(-1, 1, 1, -1, 0.1f, 1000 );
        // The view sits at firstStraight, looking along secondStraight with the Start-time up
        // vector. viewProj applies the view first, then the projection; Ortho's bottom 1 and top
        // -1 flip y.
        Matrix4x4 viewMat = Matrix4x4.TRS(firstStraight, Quaternion.LookRotation(secondStraight.normalized, m_OriginalUp), Vector3.one);
        Matrix4x4 viewProj = projMat * viewMat;
        

    }

    void Redraw () {

        if (m_Trail != null)
        {
            // Destroy takes effect at the end of the frame, but the reference is replaced
            // immediately.
            Destroy(m_Trail);
        }
        GameObject Trail = new GameObject();
        m_Trail = Trail;
        Trail.name = gameObject.name + " Trail";
        Trail.transform.SetParent(transform);
        Trail.transform.position = Vector3.zero;
        Trail.transform.rotation = Quaternion.identity;
        Trail.transform.localScale = Vector3.one;
        MeshFilter mf = Trail.AddComponent<MeshFilter> ();
        MeshRenderer mr = Trail.AddComponent<MeshRenderer>();
        mr.material = TraceMaterial;

        // GenerateOutline reads m_Path[0] and m_Path[1], so at least two samples are required.
        if (Outline == null && m_Path.Count > 1)
        {
            GenerateOutline();
        }
        
    }
	
	void Update ()
    {
        // Samples when the position differs from the one stored in Start and more than UpdateRate
        // seconds have passed. m_LastUpdate starts at -1, so with UpdateRate 1 any time after 0
        // qualifies for the first sample.
        if (transform.position != m_LastPosition && (Time.time - m_LastUpdate) / UpdateRate > 1)
        {
            m_Path.Add(new TravelLog(transform));
            m_LastUpdate = Time.time;
            Redraw();
        }
	}
}
