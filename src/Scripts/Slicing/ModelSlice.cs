/*
 * Cuts a Unity mesh with a plane set by Axis and Percentage across its bounds. GetPart builds a
 * new GameObject from the triangles on one side, clipping triangles that straddle the plane.
 * GetOutline collects the points where triangle edges cross the plane, with one index pair per
 * crossed triangle. Both methods recompute the same plane from mesh.bounds, read only submesh 0
 * and work on copies of the vertex and index data, so the source mesh is not modified. mesh must
 * be assigned before either call. Smoothing only affects GetOutline, where it merges crossing
 * points closer than 0.01 units.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Slicing {
	public class ModelSlice 
	{

		/// <summary>
		/// Source mesh read by both methods; they dereference it directly, so it must be set first.
		/// </summary>
		public Mesh mesh;
		
		/// <summary>
		/// Position of the cutting plane along Axis as a fraction of the bounds: 0.5 puts it
		/// through bounds.center, and for a unit axis 0 and 1 put it on the min and max faces.
		/// </summary>
		public float Percentage = .5f;
		/// <summary>
		/// Used as the plane normal and also multiplied per component into bounds.size, so (0,1,0)
		/// moves the plane only along y.
		/// </summary>
		public Vector3 Axis = new Vector3(0, 1, 0);
		public bool Smoothing = true;

		public ModelSlice()
		{
		}

		public GameObject GetPart(bool otherhalf = false)
		{
		    // Raw data that we'll later update as we go
		    int[] tris = mesh.GetTriangles(0);
		    Vector3[] verts = mesh.vertices;

			// Output variable
			Outline O = new Outline();

			// Get plane which divides mesh into two
			Bounds B = mesh.bounds;
			// The offset from the centre is Axis times size per component, times (Percentage -
			// 0.5). With center (0,0,0), size (2,4,2), Axis (0,1,0) and Percentage 0.75, that is
			// (0,4,0)*0.25, which puts the plane at y=1.
			Vector3 OriginPoint = B.center + new Vector3(Axis.x * B.size.x, Axis.y * B.size.y, Axis.z * B.size.z) * (Percentage - .5f);
			// Length of the same scaled axis times (1 - Percentage); in the example above,
			// |(0,4,0)*0.25| = 1.
			O.OffsetLength = (new Vector3(Axis.x * B.size.x, Axis.y * B.size.y, Axis.z * B.size.z) * (1 - Percentage)).magnitude;
			Plane P = new Plane(Axis, OriginPoint);

			// Create swap array marking points we should slice off
			bool[] keep = new bool[verts.Length];
			int max2 = verts.Length;
			// GetSide is true on the side Axis points to, and a vertex is flagged when GetSide
			// equals otherhalf. Triangles with all three corners flagged are dropped and those
			// with none flagged are copied, so with otherhalf false the returned part is the side
			// Axis points toward.
			for (int i = 0; i < max2; i++) {
				if (P.GetSide(verts[i]) == otherhalf) {
					keep[i] = true;
				}
			}

			int cou = 0;
			foreach (Vector3 V in verts) {
				cou++;
			}

            // Colours are appended in step with newVerts so both lists keep the same length, which
            // SetColors needs. The red channel records which case first added the vertex: 0 for
            // whole triangles, 1 for two flagged corners, 0.5 for one.
            List<Color> cols = new List<Color>();

			// Create a new mesh, prepare more data structures
			List<int> connectingVerts = new List<int>();
			// Maps an original vertex index to its index in newVerts, so a corner shared by
			// several triangles is emitted once; intercept points are never mapped.
			Dictionary<int, int> newVertsMap = new Dictionary<int, int>();
			List<Vector3> newVerts = new List<Vector3>();
			List<int> newTris = new List<int>();
			// Walks the index buffer three indices per triangle; cu counts the flagged corners and
			// selects one of four cases.
			for (int i = 0; i < tris.Length; i += 3)
            {
				// Get current triangle's point indices
				int p0 = tris[i];
				int p1 = tris[i + 1];
				int p2 = tris[i + 2];
				
				// Figure out how many points are marked to keep
				int cu = 0;
				if (keep[p0]) {
					cu++;
				}
				if (keep[p1]) {
					cu++;
				}
				if (keep[p2]) {
					cu++;
				}

				// All corners flagged: the triangle lies wholly on the removed side and nothing is
				// emitted.
				if (cu == 3) {
					continue;
				}

				if (cu == 0) {
                    // cu is 0 in this branch, so percent is 0 and these vertices get black.
                    float percent = (float)cu / 3;
					if (!newVertsMap.ContainsKey(p0)) {
						newVerts.Add(verts[p0]);
						cols.Add(new Color(percent, 0.0f, 0.0f, 1));
						newVertsMap.Add(p0, newVerts.Count - 1);
					}
					if (!newVertsMap.ContainsKey(p1)) {
						newVerts.Add(verts[p1]);
						cols.Add(new Color(percent, 0.0f, 0.0f, 1));
						newVertsMap.Add(p1, newVerts.Count - 1);
					}
					if (!newVertsMap.ContainsKey(p2)) {
						newVerts.Add(verts[p2]);
						cols.Add(new Color(percent, 0.0f, 0.0f, 1));
						newVertsMap.Add(p2, newVerts.Count - 1);
					}

					// For our internal new triangles pass, we dont actually create new geometry
					newTris.Add(newVertsMap[p0]);
					newTris.Add(newVertsMap[p1]);
					newTris.Add(newVertsMap[p2]);
					continue;
				}

                // Two points and kept, we will create an edge
                if (cu == 2) {

                    // Rotates the corner order so that KeptIndex0 is the single unflagged corner.
                    // The rotation is cyclic, which keeps the original winding, and only one of
                    // the two tests can pass because exactly one corner is unflagged.
                    int KeptIndex0 = p0;
                    int KeptIndex1 = p1;
                    int KeptIndex2 = p2;

                    if (!keep[p1])
                    {
                        KeptIndex0 = p1;
                        KeptIndex1 = p2;
                        KeptIndex2 = p0;
                    }

                    if (!keep[p2])
                    {
                        KeptIndex0 = p2;
                        KeptIndex1 = p0;
                        KeptIndex2 = p1;
                    }

					float dist = 0;

					// Need to shorten 1 -> 2
					Vector3 direction = verts[KeptIndex0] - verts[KeptIndex1];
					direction = direction.normalized;
					// The ray starts at the unflagged corner and points away from the flagged one,
					// so the plane lies behind it and Raycast gives a negative distance.
					// Subtracting direction times its absolute value steps back onto the edge.
					// Example: unflagged (0,1,0), flagged (0,-1,0), plane y=0: direction (0,1,0),
					// dist -1, intercept (0,0,0).
					bool hit = P.Raycast(new Ray(verts[KeptIndex0], direction), out dist);

					Vector3 intercept1 = Vector3.zero;
					// A distance of 0, from a ray parallel to the plane or starting on it, leaves
					// the intercept at Vector3.zero.
					if (dist != 0)
					{
						intercept1 = verts[KeptIndex0] - direction * Mathf.Abs(dist);
					}

					// Need to shorten 1 -> 3
					direction = verts[KeptIndex0] - verts[KeptIndex2];
					direction = direction.normalized;
					hit = P.Raycast(new Ray(verts[KeptIndex0], direction), out dist);
					Vector3 intercept2 = Vector3.zero;
					if (dist != 0)
					{
						intercept2 = verts[KeptIndex0] - direction * Mathf.Abs(dist);
					}
				
					// Create new verts (shared)
					if (!newVertsMap.ContainsKey(KeptIndex0))
					{
						newVerts.Add(verts[KeptIndex0]);
						cols.Add(new Color(1f, 0, 0, 1));
						newVertsMap.Add(KeptIndex0, newVerts.Count - 1);
					}

				    // Create new verts (singles)
					if (!newVertsMap.ContainsKey(KeptIndex1))
					{
						cols.Add(new Color(1f, 0, 0, 1));
						newVerts.Add(intercept1);
						connectingVerts.Add(newVerts.Count - 1);
					}
					
					// Create new verts (singles)
					if (!newVertsMap.ContainsKey(KeptIndex2))
					{
						cols.Add(new Color(1f, 0, 0, 1));
						newVerts.Add(intercept2);
						connectingVerts.Add(newVerts.Count - 1);
					}

					// Emits (unflagged corner, intercept1, intercept2), relying on the two
					// intercepts being the last two vertices appended; the result keeps the
					// original winding.
					newTris.Add(newVertsMap[KeptIndex0]);
					newTris.Add(newVerts.Count - 2);
					newTris.Add(newVerts.Count - 1);

				}

                // One point is within kept, we create 2 edges, and add new triangles
                if (cu == 1) {

                    // Rotates cyclically so that KeptIndex0 is the single flagged corner and
                    // KeptIndex1 and KeptIndex2 are the two unflagged ones.
                    int KeptIndex0 = p0;
                    int KeptIndex1 = p1;
                    int KeptIndex2 = p2;

                    if (keep[p1])
                    {
                        KeptIndex0 = p1;
                        KeptIndex1 = p2;
                        KeptIndex2 = p0;
                    }

                    if (keep[p2])
                    {
                        KeptIndex0 = p2;
                        KeptIndex1 = p0;
                        KeptIndex2 = p1;
                    }

					float dist = 0;

					// Need to shorten 1 -> 2
					Vector3 direction = verts[KeptIndex1] - verts[KeptIndex0];
					direction = direction.normalized;
					// Each ray starts at an unflagged corner and points away from the flagged
					// corner, so, as above, subtracting the absolute distance lands on the edge.
					// intercept1 lies on edge KeptIndex0–KeptIndex1 and intercept2 on edge
					// KeptIndex0–KeptIndex2.
					bool hit = P.Raycast(new Ray(verts[KeptIndex1], direction), out dist);

					Vector3 intercept1 = Vector3.zero;
					if (dist != 0)
					{
						intercept1 = verts[KeptIndex1] - direction * Mathf.Abs(dist);
					}

					// Need to shorten 2 -> 3 (extending wrong way)
					direction = verts[KeptIndex2] - verts[KeptIndex0];
					direction = direction.normalized;
					hit = P.Raycast(new Ray(verts[KeptIndex2], direction), out dist);
					Vector3 intercept2 = Vector3.zero;
					if (dist != 0)
					{
						intercept2 = verts[KeptIndex2] - direction * Mathf.Abs(dist);
					}
				
					// Create new verts (shared)
					int newKI1 = 0;
					// The unflagged corners are shared through newVertsMap, but the intercepts
					// below are always appended fresh. Neighbouring clipped triangles therefore
					// get separate copies of the same crossing point.
					if (!newVertsMap.ContainsKey(KeptIndex1))
					{
						cols.Add(new Color(.5f, 0, 0, 1));
						newVerts.Add(verts[KeptIndex1]);
						newKI1 = newVerts.Count - 1;
						newVertsMap.Add(KeptIndex1, newVerts.Count - 1);
					}
					else
					{
						newKI1 = newVertsMap[KeptIndex1];
					}

					// Create new verts (singles)
                    int newKI2;
					if (!newVertsMap.ContainsKey(KeptIndex2))
					{
						cols.Add(new Color(.5f, 0, 0, 1));
						newVerts.Add(verts[KeptIndex2]);
						newVertsMap.Add(KeptIndex2, newVerts.Count - 1);
						newKI2 = newVerts.Count - 1;
					}
					else
					{
						newKI2 = newVertsMap[KeptIndex2];
					}

					// Create new verts (singles)
					cols.Add(new Color(.5f, 0, 0, 1));
					newVerts.Add(intercept1);
					int A1 = newVerts.Count - 1;
					connectingVerts.Add(A1);
					
					// Create new verts (singles)
					cols.Add(new Color(.5f, 0, 0, 1));
					newVerts.Add(intercept2);
					int A2 = newVerts.Count - 1;
					connectingVerts.Add(A2);

					// The remaining quad KeptIndex1, KeptIndex2, intercept2, intercept1 is split
					// into (A1, K1, K2) and (A2, A1, K2), both in the same cyclic order as the
					// source triangle.
					newTris.Add(A1);
					newTris.Add(newKI1);
					newTris.Add(newKI2);

					newTris.Add(A2);
					newTris.Add(A1);
					newTris.Add(newKI2);

				}
            }

			List<Vector3> filteredVerts = new List<Vector3>();
			foreach (Vector3 v in filteredVerts)
			{
				newVerts.Add(v);
				cols.Add(new Color(0,0,0,1));
			}

			// The new object has no parent, a default transform and no material on its
			// MeshRenderer.
			GameObject m = new GameObject();
			Mesh me = new Mesh();
			// Vertices are set before triangles because SetTriangles checks indices against the
			// current vertex count. The default 16-bit index format limits the result to 65535
			// vertices.
			me.SetVertices(newVerts);
			me.SetTriangles(newTris, 0);
            me.SetColors(cols);
			me.RecalculateBounds();
			// Normals are recomputed from the new triangles rather than taken from the source.
			me.RecalculateNormals();
			me.name = "Sliced Mesh";
			MeshFilter mF = m.AddComponent<MeshFilter>();
			mF.sharedMesh = me;
			MeshRenderer mR = m.AddComponent<MeshRenderer>();
		    return m;
		}

		/// <summary>
		/// Returns crossing points in Vectors, one normal per point in Normals at the same index,
		/// and one Edges entry per crossed triangle holding two point indices as floats.
		/// </summary>
		public Outline GetOutline()
		{
			List<Vector3> newVerts = new List<Vector3>();
			List<Vector2> newEdges = new List<Vector2>();
			List<Vector3> newNormals = new List<Vector3>();

			Outline output = new Outline();

			// Get plane which divides mesh into two
			Bounds B = mesh.bounds;
			Vector3 OriginPoint = B.center + new Vector3(Axis.x * B.size.x, Axis.y * B.size.y, Axis.z * B.size.z) * (Percentage - .5f);
			output.OffsetLength = (new Vector3(Axis.x * B.size.x, Axis.y * B.size.y, Axis.z * B.size.z) * (1 - Percentage)).magnitude;
			Plane P = new Plane(Axis, OriginPoint);

			// Data structures
			int[] tris = mesh.GetTriangles(0);
			Vector3[] verts = mesh.vertices;
			Vector3[] normals = mesh.normals;

			int tot = 0;	// Total number of slices
			int tot_cut = 0;
			int tot_edge = 0;
			int tot_none = 0;
			
			for (int i = 0; i < tris.Length; i += 3)
            {
				// Which verts are behind the origin plane
				bool index0 = P.GetSide(verts[tris[i]]);
				bool index1 = P.GetSide(verts[tris[i+1]]);
				bool index2 = P.GetSide(verts[tris[i+2]]);
				tot++;
				
				// See if we create any edges that are defined by this outline
				int count = 0;
				if (index0 != index1) {
					count++;
				}
				if (index1 != index2) {
					count++;
				}
				if (index0 != index2) {
					count++;
				}

				if (count == 0) {
					tot_none++;
					continue;
				}

				if (count == 3) {
					tot_edge++;
					continue;
				}

				// new1 receives the first crossing point found and new2 the second; either stays
				// -1 if its edge produced no point.
				int new1 = -1;
				int new2 = -1;

				tot_cut++;
				if (index0 != index1)
				{
					int mnew = -1;
					// One of the lines bounds crosses vertically down plane
					float dist = 0.0f;
					// Rays from corner 0 toward corner 1. Because the corners lie on opposite
					// sides, the plane is ahead, so Raycast normally returns true with a positive
					// distance. Example: (0,-1,0) to (0,1,0) against y=0 gives dir (0,1,0), dist 1
					// and point (0,0,0).
					Vector3 dir = verts[tris[i+1]] - verts[tris[i]];
					dir = dir.normalized;
					bool q = P.Raycast(new Ray(verts[tris[i]], dir), out dist);
					// A corner lying exactly on the plane yields distance 0; the second test lets
					// that corner itself become the crossing point.
					if (dist != 0 || P.GetDistanceToPoint(verts[tris[i]]) == 0)
					{
						// When Raycast returns false it reports the distance behind the ray as a
						// negative value; the sign is flipped before stepping along dir.
						if (!q)
							dist = -dist;

						Vector3 point = verts[tris[i]] + dir * (dist);

						// If within threshold of a current vertex, eat that point
						if (Smoothing)
                        {
							// Linear search over all points so far: a point within 0.01 units of
							// an existing one reuses its index, so adjacent triangles that share a
							// cut edge produce connected segments. The cost grows with the square
							// of the point count.
							for (int j = 0; j < newVerts.Count; j++) {
								Vector3 diff = newVerts[j] - point;
								if (diff.magnitude < 0.01f) {
									mnew = j;
									break;
								}
							}
						}

						if (mnew == -1) {
							newVerts.Add(point);
							// A normal is appended only with a new point, which keeps newNormals
							// index-aligned with newVerts; it is the normal of the edge's starting
							// corner.
							newNormals.Add(normals[tris[i]]);
							mnew = newVerts.Count - 1;
						}
					}
					if (mnew != -1)
                    {
						new1 = mnew;
					}
				}
				
				if (index0 != index2) {
					// One of the lines bounds crosses vertically down plane
					float dist = 0.0f;
					int m2new = -1;
					Vector3 ir = verts[tris[i+2]] - verts[tris[i]];
					ir = ir.normalized;
					bool qz = P.Raycast(new Ray(verts[tris[i]], ir), out dist);
					if (dist != 0 || P.GetDistanceToPoint(verts[tris[i]]) == 0) 
					{
						if (!qz)
							dist = -dist;
						Vector3 point = verts[tris[i]] + ir * (dist);
				
						if (Smoothing)
                        { 
							for (int j = 0; j < newVerts.Count; j++)
							{
								Vector3 diff = newVerts[j] - point;
								if (diff.magnitude < 0.01f)
								{
									m2new = j;
									break;
								}
							}
						}

						if (m2new == -1)
						{
							newVerts.Add(point);
							newNormals.Add(normals[tris[i]]);
							m2new = newVerts.Count - 1;
						}
					}
					if (m2new != -1)
					{
						// The second crossing goes into new2 once new1 is already set.
						if (new1 == -1)
                        {
							new1 = m2new;
						}
						else
                        {
							new2 = m2new;
						}
					}
				}

				if (index1 != index2) {
					// One of the lines bounds crosses vertically down plane
					float fdi = 0.0f;
					int m3new = -1;
					// Same test for edge 1–2, casting from corner 1 and using corner 1's normal.
					Vector3 di = verts[tris[i + 2]] - verts[tris[i + 1]];
					di = di.normalized;
					bool qdi = P.Raycast(new Ray(verts[tris[i + 1]], di), out fdi);
					if (fdi != 0 || P.GetDistanceToPoint(verts[tris[i + 1]]) == 0)
					{
						if (!qdi)
							fdi = -fdi;
						Vector3 point = verts[tris[i + 1]] + di * (fdi);
						if (Smoothing)
                        {
							for (int j = 0; j < newVerts.Count; j++)
							{
								if ((newVerts[j] - point).magnitude < 0.01f)
								{
									m3new = j;
									break;
								}
							}
						}

						if (m3new == -1)
						{
							newVerts.Add(point);
							newNormals.Add(normals[tris[i+1]]);
							m3new = newVerts.Count - 1;
						}
					}
					if (m3new != -1)
					{
						if (new1 == -1)
                        {
							new1 = m3new;
						}
						else 
						{
							new2 = m3new;
						}
					}
				}

				// Stored as (new2, new1); indices held as Vector2 floats are exact up to 2^24.
				newEdges.Add(new Vector2(new2, new1));
			}

			// All three arrays are set even when no triangle crosses the plane, in which case they
			// are empty.
			output.Edges = newEdges.ToArray();
			output.Vectors = newVerts.ToArray();
			output.Normals = newNormals.ToArray();
			return output;
		}
		
	}

}
