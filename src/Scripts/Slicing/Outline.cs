using UnityEngine;

namespace Slicing {
	// The outline where a plane cuts a mesh (ModelSlice.GetOutline):
	// the cut points, the edges joining them and the mesh normals there.
	public class Outline
	{
		public Vector3[] Vectors;		// Points on the cut plane
		public Vector2[] Edges;			// Pairs of indices into Vectors (x, y); -1 where the edge has no second point
		public Vector3[] Normals;		// Mesh normal at each point
		public float OffsetLength;		// Distance from the cut plane to the far side of the mesh
	}
}
