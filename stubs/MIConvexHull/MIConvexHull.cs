// Stand-in for MIConvexHull (1.0-era API): IVertex, ConvexFace, TriangulationCell and ConvexHull.Create for 3D points.
// The hull is computed for real (incremental hull over an initial tetrahedron); each face lists its three vertices
// so that (v1-v0)x(v2-v0) points outward, with that unit Normal and Adjacency[i] = the face across from vertex i.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIConvexHull
{
    public interface IVertex
    {
        double[] Position { get; }
    }

    public abstract class ConvexFace<TVertex, TFace>
        where TVertex : IVertex
        where TFace : ConvexFace<TVertex, TFace>
    {
        public TFace[] Adjacency { get; set; }
        public TVertex[] Vertices { get; set; }
        public double[] Normal { get; set; }
    }

    public abstract class TriangulationCell<TVertex, TCell> : ConvexFace<TVertex, TCell>
        where TVertex : IVertex
        where TCell : ConvexFace<TVertex, TCell>
    {
    }

    public class DefaultVertex : IVertex
    {
        public double[] Position { get; set; }
    }

    public class DefaultConvexFace<TVertex> : ConvexFace<TVertex, DefaultConvexFace<TVertex>> where TVertex : IVertex
    {
    }

    public class ConvexHull<TVertex, TFace>
        where TVertex : IVertex
        where TFace : ConvexFace<TVertex, TFace>, new()
    {
        public IEnumerable<TVertex> Points { get; internal set; }
        public IEnumerable<TFace> Faces { get; internal set; }
    }

    public static class ConvexHull
    {
        public static ConvexHull<TVertex, TFace> Create<TVertex, TFace>(IList<TVertex> data, double PlaneDistanceTolerance = 1e-10)
            where TVertex : IVertex
            where TFace : ConvexFace<TVertex, TFace>, new()
        {
            if (data == null) throw new ArgumentNullException("data");
            var tris = Hull3(data.Select(v => v.Position).ToList(), PlaneDistanceTolerance);

            var faces = new List<TFace>();
            var points = new List<TVertex>();
            var seen = new HashSet<int>();
            var byEdge = new Dictionary<long, TFace>();
            foreach (var t in tris)
            {
                var f = new TFace();
                f.Vertices = new TVertex[] { data[t.A], data[t.B], data[t.C] };
                f.Normal = new double[] { t.N[0], t.N[1], t.N[2] };
                faces.Add(f);
                foreach (int i in new[] { t.A, t.B, t.C }) if (seen.Add(i)) points.Add(data[i]);
                byEdge[Key(t.A, t.B)] = f; byEdge[Key(t.B, t.C)] = f; byEdge[Key(t.C, t.A)] = f;
            }
            for (int k = 0; k < tris.Count; k++)
            {
                var t = tris[k];
                // across vertex A is edge B->C, shared with the face holding C->B; likewise for B and C
                faces[k].Adjacency = new TFace[] { byEdge[Key(t.C, t.B)], byEdge[Key(t.A, t.C)], byEdge[Key(t.B, t.A)] };
            }
            return new ConvexHull<TVertex, TFace> { Points = points, Faces = faces };
        }

        public static ConvexHull<DefaultVertex, DefaultConvexFace<DefaultVertex>> Create(IList<double[]> data, double PlaneDistanceTolerance = 1e-10)
        {
            return Create<DefaultVertex, DefaultConvexFace<DefaultVertex>>(data.Select(p => new DefaultVertex { Position = p }).ToList(), PlaneDistanceTolerance);
        }

        static long Key(int a, int b) { return ((long)a << 32) | (uint)b; }

        class Tri
        {
            public int A, B, C;
            public double[] N;
            public double D;
            public bool Dead;
            public double Dist(double[] p) { return N[0] * p[0] + N[1] * p[1] + N[2] * p[2] - D; }
        }

        static double[] Sub(double[] a, double[] b) { return new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] }; }
        static double[] Cross(double[] a, double[] b) { return new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] }; }
        static double Dot(double[] a, double[] b) { return a[0] * b[0] + a[1] * b[1] + a[2] * b[2]; }
        static double Len(double[] a) { return Math.Sqrt(Dot(a, a)); }

        static Tri MakeTri(List<double[]> P, int a, int b, int c)
        {
            var n = Cross(Sub(P[b], P[a]), Sub(P[c], P[a]));
            double l = Len(n);
            if (l > 0) { n[0] /= l; n[1] /= l; n[2] /= l; }
            return new Tri { A = a, B = b, C = c, N = n, D = Dot(n, P[a]) };
        }

        static List<Tri> Hull3(List<double[]> P, double eps)
        {
            int n = P.Count;
            if (n < 4) throw new ArgumentException("MIConvexHull: at least 4 points are needed for a 3D hull.");
            // Only three-dimensional points are accepted in this stub, whereas the MIConvexHull
            // library also builds hulls in other dimensions.
            foreach (var p in P) if (p == null || p.Length != 3) throw new ArgumentException("MIConvexHull: only 3-dimensional points are supported.");

            // initial tetrahedron from extreme points
            int i0 = 0;
            for (int i = 1; i < n; i++) if (P[i][0] < P[i0][0]) i0 = i;
            int i1 = -1; double best = -1;
            for (int i = 0; i < n; i++) { double d = Len(Sub(P[i], P[i0])); if (d > best) { best = d; i1 = i; } }
            int i2 = -1; best = -1;
            var dir = Sub(P[i1], P[i0]);
            for (int i = 0; i < n; i++) { double d = Len(Cross(dir, Sub(P[i], P[i0]))); if (d > best) { best = d; i2 = i; } }
            if (best <= eps * Math.Max(1.0, Len(dir))) throw new ArgumentException("MIConvexHull: the input data is degenerate (collinear).");
            var baseTri = MakeTri(P, i0, i1, i2);
            int i3 = -1; best = -1;
            for (int i = 0; i < n; i++) { double d = Math.Abs(baseTri.Dist(P[i])); if (d > best) { best = d; i3 = i; } }
            if (best <= eps) throw new ArgumentException("MIConvexHull: the input data is degenerate (coplanar).");

            var tris = new List<Tri>();
            if (baseTri.Dist(P[i3]) > 0) { int t = i1; i1 = i2; i2 = t; }   // make i3 lie behind (i0,i1,i2)
            tris.Add(MakeTri(P, i0, i1, i2));
            tris.Add(MakeTri(P, i0, i3, i1));
            tris.Add(MakeTri(P, i1, i3, i2));
            tris.Add(MakeTri(P, i2, i3, i0));

            var edges = new Dictionary<long, Tri>();
            foreach (var t in tris) AddEdges(edges, t);

            for (int p = 0; p < n; p++)
            {
                if (p == i0 || p == i1 || p == i2 || p == i3) continue;
                var visible = new List<Tri>();
                foreach (var t in tris) if (!t.Dead && t.Dist(P[p]) > eps) visible.Add(t);
                if (visible.Count == 0) continue;   // inside (or on) the hull
                foreach (var t in visible) t.Dead = true;
                // horizon: edges of visible faces whose neighbour stays
                var horizon = new List<int[]>();
                foreach (var t in visible)
                {
                    int[] v = { t.A, t.B, t.C };
                    for (int k = 0; k < 3; k++)
                    {
                        int a = v[k], b = v[(k + 1) % 3];
                        Tri other;
                        if (edges.TryGetValue(Key(b, a), out other) && !other.Dead) horizon.Add(new[] { a, b });
                    }
                }
                foreach (var t in visible) RemoveEdges(edges, t);
                foreach (var e in horizon)
                {
                    var nt = MakeTri(P, e[0], e[1], p);
                    tris.Add(nt);
                    AddEdges(edges, nt);
                }
                tris.RemoveAll(t => t.Dead);
            }
            return tris;
        }

        static void AddEdges(Dictionary<long, Tri> edges, Tri t)
        {
            edges[Key(t.A, t.B)] = t; edges[Key(t.B, t.C)] = t; edges[Key(t.C, t.A)] = t;
        }

        static void RemoveEdges(Dictionary<long, Tri> edges, Tri t)
        {
            Tri cur;
            if (edges.TryGetValue(Key(t.A, t.B), out cur) && cur == t) edges.Remove(Key(t.A, t.B));
            if (edges.TryGetValue(Key(t.B, t.C), out cur) && cur == t) edges.Remove(Key(t.B, t.C));
            if (edges.TryGetValue(Key(t.C, t.A), out cur) && cur == t) edges.Remove(Key(t.C, t.A));
        }
    }
}
