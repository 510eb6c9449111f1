// Stand-in for UnityEngine.Mesh: real vertex/index data, bounds, normals and tangents.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Vector2[] m_Uv = new Vector2[0], m_Uv2 = new Vector2[0], m_Uv3 = new Vector2[0], m_Uv4 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        List<MeshTopology> m_Topology = new List<MeshTopology> { MeshTopology.Triangles };
        Bounds m_Bounds;

        public Mesh() { name = ""; }

        internal static Mesh Copy(Mesh src)
        {
            Mesh m = new Mesh();
            m.m_Vertices = (Vector3[])src.m_Vertices.Clone(); m.m_Normals = (Vector3[])src.m_Normals.Clone();
            m.m_Tangents = (Vector4[])src.m_Tangents.Clone(); m.m_Colors = (Color[])src.m_Colors.Clone();
            m.m_Uv = (Vector2[])src.m_Uv.Clone(); m.m_Uv2 = (Vector2[])src.m_Uv2.Clone();
            m.m_Uv3 = (Vector2[])src.m_Uv3.Clone(); m.m_Uv4 = (Vector2[])src.m_Uv4.Clone();
            m.m_SubMeshes = new List<int[]>();
            foreach (int[] s in src.m_SubMeshes) m.m_SubMeshes.Add((int[])s.Clone());
            m.m_Topology = new List<MeshTopology>(src.m_Topology);
            m.m_Bounds = src.m_Bounds; m.name = src.name;
            return m;
        }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        public int vertexCount { get { return m_Vertices.Length; } }
        public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); RecalculateBounds(); } }
        public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
        public Vector4[] tangents { get { return Copy(m_Tangents); } set { m_Tangents = Copy(value); } }
        public Vector2[] uv { get { return Copy(m_Uv); } set { m_Uv = Copy(value); } }
        public Vector2[] uv2 { get { return Copy(m_Uv2); } set { m_Uv2 = Copy(value); } }
        public Vector2[] uv3 { get { return Copy(m_Uv3); } set { m_Uv3 = Copy(value); } }
        public Vector2[] uv4 { get { return Copy(m_Uv4); } set { m_Uv4 = Copy(value); } }
        public Color[] colors { get { return Copy(m_Colors); } set { m_Colors = Copy(value); } }
        public Color32[] colors32
        {
            get { Color32[] r = new Color32[m_Colors.Length]; for (int i = 0; i < r.Length; i++) r[i] = m_Colors[i]; return r; }
            set { m_Colors = new Color[value == null ? 0 : value.Length]; for (int i = 0; i < m_Colors.Length; i++) m_Colors[i] = value[i]; }
        }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                while (m_SubMeshes.Count < value) { m_SubMeshes.Add(new int[0]); m_Topology.Add(MeshTopology.Triangles); }
                if (value >= 1 && m_SubMeshes.Count > value) { m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value); m_Topology.RemoveRange(value, m_Topology.Count - value); }
            }
        }

        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                for (int i = 0; i < m_SubMeshes.Count; i++) if (m_Topology[i] == MeshTopology.Triangles) all.AddRange(m_SubMeshes[i]);
                return all.ToArray();
            }
            // No index is checked against vertexCount, and the count need not be a multiple of
            // three here, whereas Unity rejects triangles that point past the vertex array and
            // logs an error.
            set { m_SubMeshes = new List<int[]> { Copy(value) }; m_Topology = new List<MeshTopology> { MeshTopology.Triangles }; RecalculateBounds(); }
        }

        public int[] GetTriangles(int submesh) { return m_Topology[submesh] == MeshTopology.Triangles ? Copy(m_SubMeshes[submesh]) : new int[0]; }
        public int[] GetIndices(int submesh) { return Copy(m_SubMeshes[submesh]); }
        public MeshTopology GetTopology(int submesh) { return m_Topology[submesh]; }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true)
        {
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            // Indices are stored without the range check Unity makes, so out-of-range values are
            // kept here instead of making the call fail with an error.
            m_SubMeshes[submesh] = Copy(indices); m_Topology[submesh] = topology;
            if (calculateBounds) RecalculateBounds();
        }
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true) { SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds); }
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true) { SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh, calculateBounds); }

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        /// <summary>
        /// Normals, tangents and colours are stored at any length here; Unity reports an error when
        /// their count differs from vertexCount.
        /// </summary>
        public void SetNormals(List<Vector3> inNormals) { m_Normals = inNormals.ToArray(); }
        public void SetTangents(List<Vector4> inTangents) { m_Tangents = inTangents.ToArray(); }
        public void SetColors(List<Color> inColors) { m_Colors = inColors.ToArray(); }
        public void SetColors(List<Color32> inColors) { colors32 = inColors.ToArray(); }
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            Vector2[] a = uvs.ToArray();
            // Any channel of 3 or more, or a negative one, is written to uv4, and the Vector3 and
            // Vector4 overloads below keep only x and y, dropping the z and w that Unity stores.
            switch (channel) { case 0: m_Uv = a; break; case 1: m_Uv2 = a; break; case 2: m_Uv3 = a; break; default: m_Uv4 = a; break; }
        }
        public void SetUVs(int channel, List<Vector3> uvs) { List<Vector2> l = new List<Vector2>(); foreach (Vector3 v in uvs) l.Add(new Vector2(v.x, v.y)); SetUVs(channel, l); }
        public void SetUVs(int channel, List<Vector4> uvs) { List<Vector2> l = new List<Vector2>(); foreach (Vector4 v in uvs) l.Add(new Vector2(v.x, v.y)); SetUVs(channel, l); }
        public void GetVertices(List<Vector3> into) { into.Clear(); into.AddRange(m_Vertices); }
        public void GetNormals(List<Vector3> into) { into.Clear(); into.AddRange(m_Normals); }
        public void GetUVs(int channel, List<Vector2> into)
        {
            into.Clear();
            into.AddRange(channel == 0 ? m_Uv : channel == 1 ? m_Uv2 : channel == 2 ? m_Uv3 : m_Uv4);
        }

        public void Clear(bool keepVertexLayout = true)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0]; m_Colors = new Color[0];
            m_Uv = new Vector2[0]; m_Uv2 = new Vector2[0]; m_Uv3 = new Vector2[0]; m_Uv4 = new Vector2[0];
            m_SubMeshes = new List<int[]> { new int[0] }; m_Topology = new List<MeshTopology> { MeshTopology.Triangles };
            m_Bounds = new Bounds();
        }

        /// <summary>
        /// These calls do nothing here; in Unity, UploadMeshData(true) frees the CPU copy so the
        /// mesh can no longer be read, while this mesh stays readable.
        /// </summary>
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void Optimize() { }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            int[] t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                int a = t[i], b = t[i + 1], c = t[i + 2];
                if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
                Vector3 fn = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += fn; n[b] += fn; n[c] += fn;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        public void RecalculateTangents()
        {
            int vc = m_Vertices.Length;
            Vector3[] tan = new Vector3[vc], bit = new Vector3[vc];
            int[] t = triangles;
            if (m_Uv.Length == vc)
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    int a = t[i], b = t[i + 1], c = t[i + 2];
                    Vector3 e1 = m_Vertices[b] - m_Vertices[a], e2 = m_Vertices[c] - m_Vertices[a];
                    Vector2 d1 = m_Uv[b] - m_Uv[a], d2 = m_Uv[c] - m_Uv[a];
                    float r = d1.x * d2.y - d2.x * d1.y;
                    if (Mathf.Abs(r) < 1e-12f) continue;
                    r = 1f / r;
                    Vector3 sd = (e1 * d2.y - e2 * d1.y) * r, td = (e2 * d1.x - e1 * d2.x) * r;
                    tan[a] += sd; tan[b] += sd; tan[c] += sd; bit[a] += td; bit[b] += td; bit[c] += td;
                }
            Vector4[] res = new Vector4[vc];
            for (int i = 0; i < vc; i++)
            {
                Vector3 nrm = i < m_Normals.Length ? m_Normals[i] : Vector3.up;
                Vector3 tg = tan[i] - nrm * Vector3.Dot(nrm, tan[i]);
                tg = tg.sqrMagnitude > 1e-12f ? tg.normalized : Vector3.right;
                float w = Vector3.Dot(Vector3.Cross(nrm, tg), bit[i]) < 0f ? -1f : 1f;
                res[i] = new Vector4(tg.x, tg.y, tg.z, w);
            }
            m_Tangents = res;
        }
    }
}
