/*
 * Stores one mesh's transform, parent link, identifiers and geometry lists as plain data; its
 * nested Vertex type converts to a Unity Vector3 through ToVec3.
 */
using UnityEngine;
using System.Collections.Generic;

public class FBXMesh
{
	public Vertex Translation;
	public Vertex Scale;
	public Vertex Rotation;
	public string Name;
	public FBXMesh Parent;
	/// <summary>
	/// Both identifiers start as empty strings, so they are never null until assigned.
	/// </summary>
	public string GeometryID = string.Empty;
	public string ModelID = string.Empty;

	public enum MappingMode
	{
		ByVertex,
		ByPolygonVertex
	}

	public List<Vertex> Vertices = new List<Vertex>();
	public List<Face> Faces = new List<Face>();
	public List<Vertex> Normals = new List<Vertex>();
	public List<UV> UVs = new List<UV>();
	public List<UV> SecondaryUVs = new List<UV>();

	public MappingMode NormalMapping = MappingMode.ByPolygonVertex;
	public MappingMode UVMapping = MappingMode.ByPolygonVertex;

	public class Vertex
	{
		public float x;
		public float y;
		public float z;

		public Vertex()
		{
			x = 0;
			y = 0;
			z = 0;
		}

		public Vertex(float xa, float ya, float za)
		{
			x = xa;
			y = ya;
			z = za;
		}

		public Vector3 ToVec3()
		{
			// Vector3 is a struct, so later edits to this Vertex do not change the returned value.
			return new Vector3(x,y,z);
		}
	}

	public class UV
	{
		public float u;
		public float v;
	}

	public class Face
	{
		public int[] Verticies;
		public bool Smooth = true;
	}
}
