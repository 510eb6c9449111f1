// Stand-in for Unity's renderer components (Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter, LineRenderer, TrailRenderer): state only, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Shared = new Material[0];
        bool[] m_Instanced = new bool[0];

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public bool receiveShadows = true;
        public bool castShadows { get { return shadowCastingMode != Rendering.ShadowCastingMode.Off; } set { shadowCastingMode = value ? Rendering.ShadowCastingMode.On : Rendering.ShadowCastingMode.Off; } }
        public int sortingOrder;
        public int sortingLayerID;
        public string sortingLayerName = "Default";
        public int lightmapIndex = -1;

        // Nothing is culled: visible while enabled on an active object.
        public bool isVisible { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }

        public Material sharedMaterial
        {
            get { return m_Shared.Length > 0 ? m_Shared[0] : null; }
            set { if (m_Shared.Length == 0) { m_Shared = new Material[1]; m_Instanced = new bool[1]; } m_Shared[0] = value; m_Instanced[0] = false; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Shared.Clone(); }
            set { m_Shared = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = new bool[m_Shared.Length]; }
        }

        Material Instance(int i)
        {
            if (!m_Instanced[i] && m_Shared[i] != null)
            {
                Material copy = new Material(m_Shared[i]);
                copy.name = m_Shared[i].name + " (Instance)";
                m_Shared[i] = copy;
            }
            m_Instanced[i] = true;
            return m_Shared[i];
        }

        public Material material
        {
            get
            {
                // Scene assets are placeholders here: a renderer without materials gets Unity's default one.
                if (m_Shared.Length == 0 || m_Shared[0] == null) { Material d = new Material(Shader.Find("Standard")); d.name = "Default-Material"; sharedMaterial = d; }
                return Instance(0);
            }
            set { sharedMaterial = value; }   // not owned yet: the next get makes this renderer's instance
        }

        public Material[] materials
        {
            get { for (int i = 0; i < m_Shared.Length; i++) Instance(i); return (Material[])m_Shared.Clone(); }
            set { sharedMaterials = value; }
        }

        protected virtual Mesh BoundsMesh { get { MeshFilter f = GetComponent<MeshFilter>(); return f != null ? f.sharedMesh : null; } }

        public Bounds bounds { get { return ComputeBounds(); } }
        protected virtual Bounds ComputeBounds()
        {
            Mesh m = BoundsMesh;
            if (m == null) return new Bounds(transform.position, Vector3.zero);
            return Physics.TransformBounds(m.bounds, transform);
        }

        public Bounds localBounds { get { Mesh m = BoundsMesh; return m != null ? m.bounds : new Bounds(); } }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
        protected override Mesh BoundsMesh { get { return sharedMesh; } }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Instanced;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Instanced = false; } }
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) { m_Mesh = new Mesh(); m_Instanced = true; }
                else if (!m_Instanced) { Mesh c = Mesh.Copy(m_Mesh); c.name = m_Mesh.name + " Instance"; m_Mesh = c; m_Instanced = true; }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];
        public bool useWorldSpace = true;
        public bool loop;
        public float startWidth = 1f, endWidth = 1f, widthMultiplier = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public AnimationCurve widthCurve;
        public int numCapVertices, numCornerVertices;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { System.Array.Resize(ref m_Positions, System.Math.Max(0, value)); }
        }
        public int numPositions { get { return positionCount; } set { positionCount = value; } }
        public void SetVertexCount(int count) { positionCount = count; }
        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
        public Vector3 GetPosition(int index) { return m_Positions[index]; }
        public void SetPositions(Vector3[] positions) { int n = System.Math.Min(positions.Length, m_Positions.Length); System.Array.Copy(positions, m_Positions, n); }
        public int GetPositions(Vector3[] positions) { int n = System.Math.Min(positions.Length, m_Positions.Length); System.Array.Copy(m_Positions, positions, n); return n; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }

        protected override Bounds ComputeBounds()
        {
            {
                if (m_Positions.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Vector3 p0 = useWorldSpace ? m_Positions[0] : transform.TransformPoint(m_Positions[0]);
                Bounds b = new Bounds(p0, Vector3.zero);
                for (int i = 1; i < m_Positions.Length; i++) b.Encapsulate(useWorldSpace ? m_Positions[i] : transform.TransformPoint(m_Positions[i]));
                return b;
            }
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f, startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public bool emitting = true, autodestruct;
        /// <summary>
        /// Empty in this stub, since no trail points are ever recorded here; in Unity it removes
        /// all points of the current trail.
        /// </summary>
        public void Clear() { }
    }
}
