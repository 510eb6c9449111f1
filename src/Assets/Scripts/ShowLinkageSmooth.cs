/*
 * Builds a tube mesh along a tree of LinkagePoint nodes rooted at BaseElement and animates its
 * texture. Generate lays a ring of Faces vertices at the root, then DrawChildren walks the tree
 * recursively, adding rings at each parent and child and stitching them with quads. The shared
 * Mat, TDistance and vertex lists carry state between those calls, and optional fan caps close the
 * root and the leaves. Update regenerates when UpdateNeeded is set, scrolls the texture and runs
 * the _Travel shader value down to zero over one second after each build.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShowLinkageSmooth : MonoBehaviour
{
	public int Faces = 8;
	public float Radius = 0.5f;
	public LinkagePoint BaseElement;
	public Mesh TerminationPoint;
	public Mesh OriginPoint;
	public bool Capped = true;
	/// <summary>
	/// Checked each frame; setting it makes the next Update call Generate and then clear it.
	/// </summary>
	public bool UpdateNeeded = true;
	public GameObject Indicator;
	public Material PointMaterial;
	public bool ReverseDirection;
	[HideInInspector] public bool Label;

	public float TexOffset = 0f;
	/// <summary>
	/// -1 means no travel animation is running; Generate sets it to the build time.
	/// </summary>
	private float CreationTime = -1f;

	private List<GeoSection> Sections = new List<GeoSection>();

	[System.Serializable]
	public class LinkagePoint
	{
		public Vector3 position;
		public Quaternion rotation;
		public LinkagePoint[] Children;
		[HideInInspector] public LinkagePoint Parent;
	}

	NavRoute FRoute;
	List<GameObject> Route = new List<GameObject>();
	GameObject FirstEndPoint;
	float TotalLength = 0f;
	Vector3[] Circle;
	/// <summary>
	/// Rings to cap: the root ring, plus a ring at every leaf whose Children array is empty but not
	/// null.
	/// </summary>
	List<EndPointInfo> EPI;
	public class EndPointInfo
	{
		/// <summary>
		/// Vertex 0 marks the root cap, which Generate winds the opposite way from leaf caps.
		/// </summary>
		public int Vertex;
		public Matrix4x4 Matrix;
		public EndPointInfo(int V, Matrix4x4 M)
		{
			Vertex = V;
			Matrix = M;
		}
	}

	/// <summary>
	/// Running length along the tube, used as the U texture coordinate of each ring and as the
	/// start value of _Travel.
	/// </summary>
	float TDistance;
	List<Vector3> Vertices;
	List<Vector2> UVs;
	List<int> Indexes;
	/// <summary>
	/// Transform of the most recent ring; shared so that a leaf call of DrawChildren can record it
	/// as its cap position.
	/// </summary>
	Matrix4x4 Mat;

	struct GeoSection
	{
		public string Name;
		public List<int> Vertices;
		public List<SuperpipeLink> Links;
		public int Depth;
		public float Total;
	}

	// Use this for initialization
	void Start()
	{
		Generate();
	}

	// Update is called once per frame
	void Update()
	{
		if (UpdateNeeded)
		{
			Generate();
			UpdateNeeded = false;
		}

		if (ReverseDirection)
		{
			TexOffset -= 1.0f * Time.deltaTime;
		}
		else
		{
			TexOffset += 1.0f * Time.deltaTime;
		}
		GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(TexOffset, 0f));

		// Wraps forward scrolling back into the 0 to 1 range; a falling offset is not wrapped
		// here.
		if (TexOffset > 1.0f)
		{
			TexOffset--;
		}

		if (CreationTime != -1f)
		{
			float TDif = Time.time - CreationTime;
			if (TDif > 1f)
			{
				CreationTime = -1f;
				GetComponent<Renderer>().material.SetFloat("_Travel", 0f);
			}
			else
			{
				// Travel falls linearly: with TDistance 10, half a second after building it is 5.
				GetComponent<Renderer>().material.SetFloat("_Travel", TDistance * (1f - TDif));
			}
		}
	}

	void GenerateCircle()
	{
		int FaceN = Faces;
		if (Faces == 1)
		{
			FaceN = 2;
		}

		Circle = new Vector3[FaceN];
		// Points lie in the local XY plane at equal angles; with 8 faces the step is 45 degrees,
		// and ring matrices later turn this plane across each segment.
		float angle = (Mathf.PI * 2f) / FaceN;
		for (int i = 0; i < Faces; i++)
		{
			float currentangle = angle * (float)i;
			float X = (Radius) * Mathf.Cos(currentangle);
			float Z = (Radius) * Mathf.Sin(currentangle);
			Circle[i] = new Vector3(X, Z, 0);
		}
	}

	public GameObject GetPipelineChild(GameObject PC)
	{
		// Requires PC to have at least one child transform.
		return PC.transform.GetChild(0).gameObject;
	}

	void OnDrawGizmos()
	{
		DrawGizmoLines(BaseElement);
	}

	/// <summary>
	/// Recursively draws a yellow upward tick at every node and a blue line from each node to each
	/// child.
	/// </summary>
	void DrawGizmoLines(LinkagePoint E)
	{
		Gizmos.color = new Color(1f, 1f, 0f, 0.5f);
		Gizmos.DrawLine(E.position, E.position + Vector3.up * 1f);
		Gizmos.color = new Color(0f, 0f, 1f, 0.8f);
		if (E.Children == null) { return; }
		for (int i = 0; i < E.Children.Length; i++)
		{
			Gizmos.DrawLine(E.position, E.Children[i].position);
			DrawGizmoLines(E.Children[i]);
		}
	}

	void RefreshSections()
	{
	}

	void DebugElement(LinkagePoint E, int Depth)
	{
		string Indents = string.Empty;
		for (int j = 0; j < Depth; j++)
		{
			Indents += "--";
		}
		if (E.Children != null)
		{
			if (E.Children.Length > 0)
			{
				for (int j = 0; j < E.Children.Length; j++)
				{
					DebugElement(E.Children[j], Depth + 1);
				}
			}
		}
	}

	public void DebugOutput()
	{
		DebugElement(BaseElement, 0);
	}

	/// <summary>
	/// Adds geometry for every child segment of Ele and recurses, so the whole subtree below Ele is
	/// built depth first.
	/// </summary>
	void DrawChildren(LinkagePoint Ele, GeoSection Section)
	{
		bool First = true;
		int VStart = Section.Depth;
		// Start index of the ring added just before this call, the one at Ele's position.
		int LastStart = Vertices.Count - Circle.Length;
		bool RecordedAny = false;
		if (Ele.Children == null) { return; }
		for (int i = 0; i < Ele.Children.Length; i++)
		{
			LinkagePoint Child = Ele.Children[i];
			LinkagePoint Last = Child;

			Child.Parent = Ele;
			// When Ele branches, each child gets its own section; Section is reassigned, so
			// siblings nest: under depth 0, three children get depths 1, 2 and 3.
			if (Ele.Children.Length > 1)
			{
				GeoSection GS = new GeoSection();
				GS.Depth = Section.Depth + 1;
				GS.Links = new List<SuperpipeLink>();
				GS.Vertices = new List<int>();
				GS.Name = "Branch";
				Sections.Add(GS);

				Section = GS;
			}
			RecordedAny = true;

			Quaternion Rot;
			// Equal positions would give LookRotation a zero direction, so no turn is used.
			if (Ele.position == Last.position)
			{
				Rot = Quaternion.identity;
			}
			else
			{
				// Looks from child back to parent, then turns 180 degrees about Y so the ring
				// plane lies across the segment.
				Rot = Quaternion.LookRotation(Ele.position - Last.position, transform.up) * Quaternion.Euler(new Vector3(0, 180, 0));
			}

			Mat = Matrix4x4.TRS(Ele.position - transform.position, Rot, new Vector3(1f, 1f, 1f));
			int TMin;
			for (TMin = 0; TMin < Circle.Length; TMin++)
			{
				Vertices.Add(Mat.MultiplyPoint(Circle[TMin]));
				// V runs from 0 to 1 round the ring; with 8 vertices it steps by 1/7.
				UVs.Add(new Vector2(TDistance, TMin / ((float)Circle.Length - 1f)));
				//Generate Section Lists
				Section.Vertices.Add(Vertices.Count - 1);
			}
			// Added after the first ring, so a 2-unit segment starting at distance 0 gets U 0 at
			// Ele and U 2 at the child.
			TDistance += (Child.position - Child.Parent.position).magnitude;

			int VStart2 = LastStart;
			int VStart1 = Vertices.Count - Circle.Length;
			// Only the first child joins its start ring to the previous ring; later siblings begin
			// from their own fresh ring at the same point.
			if (First)
			{
				for (int j = 0; j < Circle.Length; j++)
				{
					int j2 = j + 1;
					// Wraps the last vertex back to the first to close the tube.
					if (j2 == Circle.Length) { j2 = 0; }

					//Create Link between previous 2 tubes
					Indexes.Add(VStart2 + j);
					Indexes.Add(VStart1 + j2);
					Indexes.Add(VStart1 + j);

					Indexes.Add(VStart2 + j);
					Indexes.Add(VStart2 + j2);
					Indexes.Add(VStart1 + j2);
				}
			}

			VStart = Vertices.Count - Circle.Length;
			if (Ele.position == Last.position)
			{
				Rot = Quaternion.identity;
			}
			else
			{
				Rot = Quaternion.LookRotation(Ele.position - Last.position, transform.up) * Quaternion.Euler(new Vector3(0, 180, 0));
			}

			Mat = Matrix4x4.TRS(Last.position - transform.position, Rot, new Vector3(1f, 1f, 1f));
			VStart1 = Vertices.Count;
			for (int j = 0; j < Circle.Length; j++)
			{
				Vertices.Add(Mat.MultiplyPoint(Circle[j]));
				UVs.Add(new Vector2(TDistance, j / ((float)Circle.Length - 1f)));

				//Generate Section Lists
				Section.Vertices.Add(Vertices.Count - 1);
			}

			// Two triangles per face join the ring at Ele (VStart) to the ring at the child
			// (VStart1).
			for (int j = 0; j < Circle.Length; j++)
			{
				int j2 = j + 1;
				if (j2 == Circle.Length) { j2 = 0; }

				//Create Link between last 2 vertices
				Indexes.Add(VStart + j);
				Indexes.Add(VStart1 + j2);
				Indexes.Add(VStart1 + j);

				Indexes.Add(VStart + j);
				Indexes.Add(VStart + j2);
				Indexes.Add(VStart1 + j2);
			}

			// The child ring just added becomes LastStart inside the recursive call.
			DrawChildren(Child, Section);
			First = false;
		}
		// Reached only when Children is an empty array; a null array returns earlier and gets no
		// cap. Mat here holds the leaf ring set by the caller.
		if (!RecordedAny)
		{
			EPI.Add(new EndPointInfo(Vertices.Count, Mat));
		}
	}

	SuperpipeLink GetLinkFromChildren(GameObject G)
	{
		// Depth-first search: G itself first, then each child subtree in order, returning the
		// first link found.
		SuperpipeLink Cur = G.GetComponent<SuperpipeLink>();
		if (Cur != null) { return Cur; }
		for (int i = 0; i < G.transform.childCount; i++)
		{
			Cur = GetLinkFromChildren(G.transform.GetChild(i).gameObject);
			if (Cur != null) { return Cur; }
		}
		return null;
	}

	List<SuperpipeLink> DisabledLinks = new List<SuperpipeLink>();
	List<GameObject> DisabledIndicators;

	public void ShowRouteTo(GameObject G)
	{
		// DisabledLinks is cleared only when no route is shown yet.
		if (Route.Count == 0)
		{
			DisabledLinks.Clear();
		}

		Route.Clear();
		SuperpipeLink Target = GetLinkFromChildren(G);
		if (Target == null)
		{
			Debug.LogWarning("Unable To Locate Link Point On Object '" + G.name + "'");
			return;
		}

		// An inactive target link is created first so the route can end on it.
		if (!Target.Active)
		{
			Target.CreateLink();
			DisabledLinks.Remove(Target);
		}

		PipeElement Cur;

		Cur = Target.Element;
		// Walks up the PipeElement parents to the root, storing each element's object.
		for (; Cur != null;)
		{
			//Active Route tracker
			Route.Add(Cur.Element);
			Cur = Cur.Parent;
		}

		UpdateNeeded = true;
	}

	public void ShowAll()
	{
		Route.Clear();
		DisabledLinks.Clear();
		UpdateNeeded = true;
	}

	public void Generate()
	{
		DebugOutput();
		TDistance = 0;

		Mesh M2 = new Mesh();
		M2.name = name + " Generated Mesh";
		GenerateCircle();

		// Track 'end caps'
		Vertices = new List<Vector3>();
		UVs = new List<Vector2>();
		Indexes = new List<int>();
		EPI = new List<EndPointInfo>();
		LinkagePoint Child = BaseElement;
		Sections.Clear();
		GeoSection GS = new GeoSection();
		GS.Links = new List<SuperpipeLink>();
		GS.Vertices = new List<int>();
		GS.Name = "Base";
		GS.Depth = 0;
		Sections.Add(GS);

		Quaternion Rot = Child.rotation;
		// Without children there is no segment direction, so the build stops before any mesh is
		// assigned.
		if ((BaseElement.Children == null) || (BaseElement.Children.Length == 0))
		{
			Debug.LogWarning("ERROR: No Children Detected. Line could not be drawn!");
			return;
		}

		// The root ring faces away from the first child; every child shares this ring as its
		// start.
		Rot = Quaternion.LookRotation(BaseElement.position - BaseElement.Children[0].position, transform.up);

		Mat = Matrix4x4.TRS(Child.position - transform.position, Rot, new Vector3(1f, 1f, 1f));
		EPI.Add(new EndPointInfo(0, Mat));
		int TMin;
		for (TMin = 0; TMin < Circle.Length; TMin++)
		{
			Vertices.Add(Mat.MultiplyPoint(Circle[TMin]));
			UVs.Add(new Vector2(0, TMin / ((float)Circle.Length - 1f)));
		}

		DrawChildren(BaseElement, GS);

		// Largest V coordinate, which is 1 whenever the ring has at least two vertices.
		float MaxUV = 0;
		for (int i = 0; i < UVs.Count; i++)
		{
			if (UVs[i].y > MaxUV)
			{
				MaxUV = UVs[i].y;
			}
		}
		TotalLength = MaxUV;
		if (Capped)
		{
			foreach (EndPointInfo El in EPI)
			{
				// Each cap gets its own ring copy plus a centre vertex: with 8 faces starting at
				// N, the ring is N to N+7 and the centre N+8, and triangles fan from each ring
				// edge to the centre.
				int FirstDifVertex = Vertices.Count;
				int i;
				for (i = 0; i < Circle.Length; i++)
				{
					Vertices.Add(El.Matrix.MultiplyPoint(Circle[i]));
					UVs.Add(new Vector2(1f, i / ((float)Circle.Length - 1f)));
				}

				int EndVertexStart = Vertices.Count;
				int OriginVertexCenter = Vertices.Count;
				Vertices.Add(El.Matrix.MultiplyPoint(Vector3.zero));
				UVs.Add(new Vector2(1f, 0));

				for (int i2 = FirstDifVertex; i2 < EndVertexStart; i2++)
				{
					int k2 = i2 + 1;
					if (k2 == EndVertexStart)
					{
						k2 = FirstDifVertex;
					}
					// The root cap uses the reverse winding of leaf caps, so the two kinds of end
					// face opposite ways.
					if (El.Vertex == 0)
					{
						Indexes.Add(k2);
						Indexes.Add(i2);
						Indexes.Add(OriginVertexCenter);
					}
					else
					{
						Indexes.Add(OriginVertexCenter);
						Indexes.Add(i2);
						Indexes.Add(k2);
					}
				}
			}
		}

		M2.vertices = Vertices.ToArray();
		M2.uv = UVs.ToArray();
		M2.SetTriangles(Indexes.ToArray(), 0);

		M2.RecalculateBounds();
		M2.RecalculateNormals();

		MeshFilter M = GetComponent<MeshFilter>();
		// Assigns the finished mesh; the working lists are then released until the next build.
		M.sharedMesh = M2;

		Vertices = null;
		UVs = null;
		EPI = null;
		Circle = null;

		GameObject G2 = gameObject;
		if (G2 != null)
		{
			MeshFilter M3 = G2.GetComponent<MeshFilter>();
			// With no MeshFilter present, one is added along with a MeshRenderer showing
			// OriginPoint, scaled to 2.2 times the radius.
			if (M3 == null)
			{
				M3 = G2.AddComponent<MeshFilter>();
				MeshRenderer MR = G2.AddComponent<MeshRenderer>();
				M3.sharedMesh = OriginPoint;
				MR.material = PointMaterial;
				MR.castShadows = false;
				MR.receiveShadows = false;

				G2.transform.localScale = new Vector3(Radius * 2.2f, Radius * 2.2f, Radius * 2.2f);
			}
		}
		RefreshSections();

		// Starts the one-second _Travel animation from the full tube length.
		CreationTime = Time.time;
		GetComponent<Renderer>().material.SetFloat("_Travel", TDistance);
	}

	void OnDisable()
	{

	}

	void OnEnable()
	{
	}
}
