// Stand-in for Unity's built-in primitive meshes used by GameObject.CreatePrimitive (same sizes as Unity's, coarse tessellation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PrimitiveMeshes
    {
        static readonly Dictionary<PrimitiveType, Mesh> s_Meshes = new Dictionary<PrimitiveType, Mesh>();

        internal static Mesh Make(PrimitiveType type)
        {
            if (s_Meshes.TryGetValue(type, out var m) && m) return m;
            var v = new List<Vector3>(); var uv = new List<Vector2>(); var t = new List<int>();
            switch (type)
            {
                case PrimitiveType.Cube:
                    Vector3[] n = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
                    foreach (var f in n)
                    {
                        Vector3 a = Mathf.Abs(f.y) > 0.5f ? Vector3.forward : Vector3.up, b = Vector3.Cross(f, a);
                        int s = v.Count;
                        v.Add((f - a - b) * 0.5f); v.Add((f + a - b) * 0.5f); v.Add((f + a + b) * 0.5f); v.Add((f - a + b) * 0.5f);
                        uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(0, 1)); uv.Add(new Vector2(1, 1)); uv.Add(new Vector2(1, 0));
                        t.AddRange(new[] { s, s + 1, s + 2, s, s + 2, s + 3 });
                    }
                    break;
                case PrimitiveType.Plane: Grid(v, uv, t, 10f); break;
                case PrimitiveType.Quad:
                    v.Add(new Vector3(-0.5f, -0.5f, 0)); v.Add(new Vector3(0.5f, -0.5f, 0)); v.Add(new Vector3(-0.5f, 0.5f, 0)); v.Add(new Vector3(0.5f, 0.5f, 0));
                    uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(1, 0)); uv.Add(new Vector2(0, 1)); uv.Add(new Vector2(1, 1));
                    t.AddRange(new[] { 0, 3, 1, 3, 0, 2 });
                    break;
                default: Lathe(type, v, uv, t); break;
            }
            m = new Mesh { name = type.ToString() };
            m.vertices = v.ToArray(); m.uv = uv.ToArray(); m.triangles = t.ToArray();
            m.RecalculateNormals(); m.RecalculateBounds();
            s_Meshes[type] = m;
            return m;
        }

        static void Grid(List<Vector3> v, List<Vector2> uv, List<int> t, float size)
        {
            const int N = 10;
            for (int z = 0; z <= N; z++)
                for (int x = 0; x <= N; x++)
                {
                    v.Add(new Vector3((x / (float)N - 0.5f) * size, 0, (z / (float)N - 0.5f) * size));
                    uv.Add(new Vector2(1f - x / (float)N, 1f - z / (float)N));
                }
            for (int z = 0; z < N; z++)
                for (int x = 0; x < N; x++)
                {
                    int i = z * (N + 1) + x;
                    t.AddRange(new[] { i, i + N + 1, i + 1, i + 1, i + N + 1, i + N + 2 });
                }
        }

        // Sphere (r 0.5), capsule (r 0.5, h 2) and cylinder (r 0.5, h 2) as rings around the y axis.
        static void Lathe(PrimitiveType type, List<Vector3> v, List<Vector2> uv, List<int> t)
        {
            const int Seg = 16;
            var rings = new List<Vector2>(); // (radius, y)
            if (type == PrimitiveType.Cylinder)
            {
                // Each rim vertex, such as (0.5, -1), is shared by the cap triangles and the side
                // triangles. Unity's cylinder gives its caps their own vertices.
                rings.Add(new Vector2(0, -1)); rings.Add(new Vector2(0.5f, -1)); rings.Add(new Vector2(0.5f, 1)); rings.Add(new Vector2(0, 1));
            }
            else
            {
                const int R = 8;
                float off = type == PrimitiveType.Capsule ? 0.5f : 0f;
                for (int i = 0; i <= R; i++)
                {
                    float a = Mathf.PI * i / R - Mathf.PI / 2f;
                    float y = Mathf.Sin(a) * 0.5f;
                    rings.Add(new Vector2(Mathf.Cos(a) * 0.5f, y + (i < R / 2 ? -off : i > R / 2 ? off : 0f)));
                    if (off > 0f && i == R / 2) rings.Add(new Vector2(0.5f, off));
                }
                if (off > 0f) rings[R / 2] = new Vector2(0.5f, -off);
            }
            for (int r = 0; r < rings.Count; r++)
                for (int s = 0; s <= Seg; s++)
                {
                    float a = 2f * Mathf.PI * s / Seg;
                    v.Add(new Vector3(Mathf.Cos(a) * rings[r].x, rings[r].y, Mathf.Sin(a) * rings[r].x));
                    uv.Add(new Vector2(s / (float)Seg, r / (float)(rings.Count - 1)));
                }
            for (int r = 0; r < rings.Count - 1; r++)
                for (int s = 0; s < Seg; s++)
                {
                    int i = r * (Seg + 1) + s, j = i + Seg + 1;
                    t.AddRange(new[] { i, j, i + 1, i + 1, j, j + 1 });
                }
        }
    }
}
