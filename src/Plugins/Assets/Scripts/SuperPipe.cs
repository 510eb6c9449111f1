/*
 * Builds one tube mesh along a tree of PipeElement objects and colours it by writing each vertex's
 * UV from the SuperpipeLink amounts of its section. Generate makes a ring of points, then
 * DrawChildren walks the tree recursively, appending rings and triangles to the shared Vertices,
 * UVs, Indexes and EPI lists and grouping vertex indices into GeoSections. Generate then caps the
 * recorded end points, swaps in the new mesh and calls RefreshSections, which maps each section's
 * value into the v coordinate. Update reruns Generate when UpdateNeeded is set or PresMode
 * changes, and reruns RefreshSections when ValueUpdateNeeded is set. ShowRouteTo limits drawing to
 * one link's chain of parents; ShowAll lifts that limit.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

[System.Serializable]
public class PipeElement
{
	public GameObject Element;
	public PipeElement[] Children;

	/// <summary>
	/// Filled in by DrawChildren during Generate; ShowRouteTo follows it up to the root.
	/// </summary>
	[HideInInspector]
	public PipeElement Parent;
}

//Builds a tube mesh around a tree of pipe elements and colours it by the values
//flowing through each section.
public class Superpipe : MonoBehaviour
{
	/// <summary>
	/// Points per ring; with 8, GenerateCircle steps 45 degrees between them.
	/// </summary>
	public int Faces = 8;

    /// <summary>
    /// When set, RefreshSections makes the value range symmetric around zero.
    /// </summary>
    public bool NegativeShader;
	public float Radius = 0.5f;
	public bool Capped = true;

	public PipeElement BaseElement;
	public Mesh TerminationPoint;
	public Mesh OriginPoint;

	public bool UpdateNeeded = true;

	public string TotalFormat = string.Empty;
	public GameObject Indicator = null;
	/// <summary>
	/// Overwritten on each RefreshSections unless the scale mode is none.
	/// </summary>
	public float MaximumValue = 50.0f;			//Total or highest value to appear in shader.
	public float MinimumValue = 0.0f;
	public VarScaleMode ValueScaleMode;
	public PresentationMode PresMode;
	private PresentationMode PreviousPres;
	public float MinimumSpan = 5.0f;				//Minimum total span of min-max.

	[HideInInspector]
	public string ActivePropertyName = string.Empty;

	private GameObject SourceIndicator;
	private TextMesh ValueMesh = null;

	private Vector3[] Circle;

	[HideInInspector]
	public bool ValueUpdateNeeded = false;

	/// <summary>
	/// none paints every UV (1,1); maxconsumer takes the range from the smallest and largest
	/// base-section link amounts; only manual skips clamping a positive minimum to zero.
	/// </summary>
	public enum VarScaleMode
	{
		auto, maxconsumer, manual, none
	}

	/// <summary>
	/// For each section, additive sums its link amounts, maximum takes the largest, and flat takes
	/// the first.
	/// </summary>
	public enum PresentationMode
	{
		additive, flat, maximum
	}

	void Start()
	{
		PreviousPres = PresMode;
		Generate();
	}

	void Update()
	{
		if (UpdateNeeded || PreviousPres != PresMode)
		{
			Generate();
			UpdateNeeded = false;
			PreviousPres = PresMode;
		}

		if (ValueUpdateNeeded)
		{
			ValueUpdateNeeded = false;
			RefreshSections();
		}
	}

	//Generate the circle the flat tube is constructed from.
	void GenerateCircle()
	{
		// Points lie in the local XY plane at z 0, so the rotation in each TRS matrix turns the
		// ring to face along the pipe.
		int cF = Faces;
		if (Faces == 1)
			cF = 2;
		Circle = new Vector3[cF];

		float DA = 2 * Mathf.PI / cF;
		for (int f = 0; f < Faces; f++)
		{
			float A = DA * f;

			float x = Radius * Mathf.Cos(A);
			float y = Radius * Mathf.Sin(A);

			Circle[f] = new Vector3(x, y, 0);
		}
	}

	public GameObject GetPipelineChild(GameObject PC)
	{
		return PC.transform.GetChild(0).gameObject;
	}

	void OnDrawGizmos()
	{
		DrawGizmoLines(BaseElement);
	}

	//Draw pipes depending on layout and visibility.
	void DrawGizmoLines(PipeElement E)
	{
		// Yellow shows each element's forward axis and blue joins a parent to each child, whether
		// or not the child is active.
		Gizmos.color = new Color(1, 1, 0, .5f);
		Gizmos.DrawLine(E.Element.transform.position, E.Element.transform.position + E.Element.transform.forward * 1);
		Gizmos.color = new Color(0, 0, 1, 0.8f);

		if (E.Children == null)
			return;

		for (int i = 0; i < E.Children.Length; i++)
		{
			Gizmos.DrawLine(E.Element.transform.position, E.Children[i].Element.transform.position);
			DrawGizmoLines(E.Children[i]);
		}
	}

	private List<GeoSection> Sections = new List<GeoSection>();

	//Update the UV of our texture according to where we are in the sections.
	private void RefreshSections ()
	{
		// Without scaling, every vertex gets UV (1,1) and the indicator objects are hidden.
		if (ValueScaleMode == VarScaleMode.none)
		{
			MeshFilter TheFilter = GetComponent<MeshFilter>();
			Mesh PipeMesh = TheFilter.sharedMesh;
			Vector2 U = new Vector2(1, 1);

			Vector2[] Uvs = new Vector2[PipeMesh.vertexCount];
			for (int i = 0; i < PipeMesh.vertexCount; i++)
				Uvs[i] = U;

			if (Indicator != null)
			{
				SourceIndicator.active = false;
				ValueMesh.gameObject.active = false;
			}

			//Finalise.
			PipeMesh.uv = Uvs;

			return;
		}
		
		//Use a simple section system to move through the geometry and assign UV values.
		float CurrentVal = 0;
		
		// Base section sum example: links 10 and 15 give MaximumValue 25, and 25 is also the total
		// shown.
		MinimumValue = 0.0f;
		float Highest = 0;

		GeoSection FirstSection = Sections[0];
		foreach (SuperpipeLink Li in FirstSection.Links)
		{
			Highest += Li.Amount;
        }
		MaximumValue = Highest;
		CurrentVal = Highest;

		// Starts below any likely amount so the first section's largest amount replaces it.
		if (PresMode == PresentationMode.maximum)
			CurrentVal = -9999;

		if (ValueScaleMode == VarScaleMode.maxconsumer)
		{
			MinimumValue = 9999;
			MaximumValue = -9999;
			GeoSection FS = Sections[0];
			foreach (SuperpipeLink Li in FS.Links)
			{
				if (Li.Amount > MaximumValue)
					MaximumValue = Li.Amount;
				if (Li.Amount < MinimumValue)
					MinimumValue = Li.Amount;
			}
		}

		if (Indicator != null)
		{
			SourceIndicator.active = true;
			ValueMesh.gameObject.active = true;
		}

		MeshFilter MF = GetComponent<MeshFilter>();
		Mesh Msh = MF.sharedMesh;
		Vector2[] UVs = new Vector2[Msh.vertexCount];

        //Prevent division by zero.
        if (NegativeShader)
		{
			// Example: min -30, max 10 gives max 30 and min -30; min -5, max 20 gives min -20.
			if (Mathf.Abs(MinimumValue) > Mathf.Abs(MaximumValue))
				MaximumValue = Mathf.Abs(MinimumValue);
			else
				MinimumValue = -MaximumValue;
		} else
		if (ValueScaleMode != VarScaleMode.manual && MinimumValue > 0)
			MinimumValue = 0;

		// Example with MinimumSpan 5: min 0, max 3 becomes 0 to 5, which keeps Scale at least
		// MinimumSpan.
		if (MaximumValue - MinimumValue < MinimumSpan)
		{
			MaximumValue = MinimumSpan;
            if (!NegativeShader)
                MinimumValue = 0;
			else
				MinimumValue = -MinimumSpan;
		}

		// While a route is shown, every vertex gets the same UV, so the route is drawn in one
		// colour.
		if (Route.Count > 0)
		{
			for (int f=0 ; f<Msh.vertexCount ; f++)
				UVs[f] = new Vector2 ( 1.0f, 1.0f);
		} else {

			// Worked value: min 0, max 50, section total 20 gives v = 20 / 50 = 0.4.
			float Scale = MaximumValue - MinimumValue;

			if (this.PresMode == PresentationMode.additive)
			{
				//Draw the tubes in this fashion.
				foreach (GeoSection GS in Sections)
				{
					//How much does this section consume overall?
					float Val = 0;
					foreach (SuperpipeLink SL in GS.Links)
						Val += SL.Amount;

					foreach (int I in GS.Vertices)
						UVs[I] = new Vector2(1.0f, (Val - MinimumValue) / Scale);
				}
			}
			if (PresMode == PresentationMode.maximum)
			{
				//Draw the tubes in this fashion.
				foreach (GeoSection GS in Sections)
				{
					//How much does this section consume overall?
					float Val = -9999;
					foreach (SuperpipeLink SL in GS.Links)
					{
						if (SL.Amount > Val)
							Val = SL.Amount;
					}

					// Keeps the largest section value for the total text.
					if (Val > CurrentVal)
						CurrentVal = Val;

					foreach (int I in GS.Vertices)
						UVs[I] = new Vector2(1.0f, (Val - MinimumValue) / Scale);
				}
			}

			if (PresMode == PresentationMode.flat)
			{
				//Draw the tubes in this fashion.
				foreach (GeoSection GS in Sections)
				{
					//How much does this section consume overall?
					float Val = 0;
					// A section with no links gets 0.
					if (GS.Links.Count > 0)
                        Val = GS.Links[0].Amount;

					foreach (int I in GS.Vertices)
						UVs[I] = new Vector2(1.0f, (Val - MinimumValue) / Scale);
				}
			}
		}

		//Refresh the total value.
		if (ValueMesh != null)
			ValueMesh.text = string.Format(TotalFormat, CurrentVal);

		MF.sharedMesh.uv = UVs;
	}

	private void DebugElement (PipeElement E, int Depth)
	{
		string S = string.Empty;
		for (int i = 0; i < Depth; i++)
			S += "--";

		Debug.Log(S + E.Element.name);

		if (E.Children != null)
		{
			if (E.Children.Length > 0)
			{
				for (int i = 0; i < E.Children.Length; i++)
					DebugElement(E.Children[i], Depth + 1);
			}
		}
	}

	public void DebugOutput()
	{
		DebugElement(BaseElement, 0);
		Debug.Log("------------");
	}

	/// <summary>
	/// Expects the caller to have just appended the ring of Ele, so StartVert points at that ring.
	/// For each drawn child it adds a ring at the parent's position and one at the child's, both
	/// facing the child, joins them with triangles, then recurses. Mat is left holding the last
	/// child ring's matrix, which end points use for their caps.
	/// </summary>
	private void DrawChildren(PipeElement Ele, GeoSection Section)
	{
		bool FirstBranch = true;
		int LastSectionDepth = Section.Depth;

		int StartVert = Vertices.Count - Circle.Length;
		bool HasChildren = false;
		if (Ele.Children == null)
		{
			// A leaf records an end point with the matrix of its own ring.
			EPI.Add(new EndPointInfo(Vertices.Count, Mat));
			return;
		}

		for (int i = 0; i < Ele.Children.Length; i++)
		{
			PipeElement ElementAt = Ele.Children[i];
			GameObject ChildElement = ElementAt.Element;
			Transform ElementTransform = ChildElement.transform;

			// Set before the skip checks, so hidden or off-route children still get their Parent.
			ElementAt.Parent = Ele;

			// Skipping an inactive child also skips its whole subtree.
			if (!ChildElement.active)
				continue;

			if (Route.Count > 0)
			{
				//If this isn't part of the route, then don't draw.
				if (!Route.Contains(ElementAt.Element))
					continue;
			}

			// With more than one child, each branch gets its own section so it can be coloured by
			// its own flow.
			if (Ele.Children.Length > 1)
			{
				//Make new section so that we can label out how much water goes through it.
				GeoSection NewSection = new GeoSection();
				NewSection.Depth = Section.Depth + 1;
				NewSection.Links = new List<SuperpipeLink>();
				NewSection.Vertices = new List<int>();
				NewSection.Name = "Branch: " + Ele.Element.name + " to " + ElementAt.Element.name;
				Sections.Add(NewSection);
				Section = NewSection;
			}

			HasChildren = true;

			//Affix each vertex with an UV.
			SuperpipeElement SE = ChildElement.GetComponent<SuperpipeElement>();
			if (SE == null)
			{
				SE = ChildElement.AddComponent<SuperpipeElement>();
				SE.Pipe = this;
			}

			//Determine the rotation of ths component. - Points facing X.

			Quaternion LR;
			// Coincident positions would give LookRotation a zero vector, so identity is used.
			if (Ele.Element.transform.position == ChildElement.transform.position)
				LR = Quaternion.identity;
			else
				LR = Quaternion.LookRotation(Ele.Element.transform.position - ChildElement.transform.position, transform.up) * Quaternion.Euler(new Vector3(0, 180, 0));

			// Only this object's position is subtracted; its rotation and scale are not applied.
			Matrix4x4 M = Matrix4x4.TRS(Ele.Element.transform.position - transform.position, LR, new Vector3(1f, 1f, 1f));

			int J;
			for (J = 0; J < Circle.Length; J++)
			{
				Vertices.Add(M.MultiplyPoint(Circle[J]));
				// u runs from 0 at the first ring point to 1 at the last.
				UVs.Add(new Vector2((float)J / (float)(Circle.Length - 1), 1.0f));
				Section.Vertices.Add(Vertices.Count - 1);
			}

			int Y = StartVert;
			int X = Vertices.Count - Circle.Length;
			int A, B;

			// Only the first branch is stitched to the parent's ring; later branches start with an
			// unjoined ring at the parent's position.
			if (FirstBranch)
			{
				for (A = 0; A < Circle.Length; A++)
				{
					B = A + 1;
					if (B == Circle.Length)
						B = 0;
					// Two triangles per quad between ring Y and ring X, with index wrap from the
					// last point back to 0.
					Indexes.Add(Y + A);
					Indexes.Add(X + B);
					Indexes.Add(X + A);

					Indexes.Add(Y + A);
					Indexes.Add(Y + B);
					Indexes.Add(X + B);
				}
			}

			Y = Vertices.Count - Circle.Length;

			//Calculate the rotation of this respective component.

			Quaternion LR2;
			if (Ele.Element.transform.position == ChildElement.transform.position)
				LR2 = Quaternion.identity;
			else
				LR2 = Quaternion.LookRotation(Ele.Element.transform.position - ChildElement.transform.position, transform.up) * Quaternion.Euler(new Vector3(0, 180, 0));

			Mat = Matrix4x4.TRS(ElementTransform.position - transform.position, LR2, new Vector3(1f, 1f, 1f));

			X = Vertices.Count;

			int I;
			for (I = 0; I < Circle.Length; I++)
			{
				Vertices.Add(Mat.MultiplyPoint(Circle[I]));
				UVs.Add(new Vector2((float)I / (float)(Circle.Length - 1), 1.0f));
				Section.Vertices.Add(Vertices.Count - 1);
			}

			int Next;
			for (Next = 0; Next < Circle.Length; Next++)
			{
				int Z = Next + 1;
				if (Z == Circle.Length)
					Z = 0;
				Indexes.Add(Y + Next);
				Indexes.Add(X + Z);
				Indexes.Add(X + Next);

				Indexes.Add(Y + Next);
				Indexes.Add(Y + Z);
				Indexes.Add(X + Z);
			}

			SuperpipeLink SL = ElementAt.Element.GetComponent<SuperpipeLink>();

			if (SL != null)
			{
				// The link's amount counts in every section no deeper than the section passed in,
				// so flow adds up toward the base.
				for (int j = 0; j < Sections.Count; j++)
				{
					GeoSection S = Sections[j];
					if (S.Depth <= LastSectionDepth)
					{
						Sections[j].Links.Add(SL);
					}
				}

				Section.Links.Add(SL);

				// The child's subtree gets a new section one level deeper, named after the data
				// provider.
				GeoSection NewSection = new GeoSection();
				NewSection.Depth = Section.Depth + 1;
				NewSection.Links = new List<SuperpipeLink>();
				NewSection.Vertices = new List<int>();
				NewSection.Name = "Data Provider @: " + ElementAt.Element.name;
				Sections.Add(NewSection);

				DrawChildren(ElementAt, NewSection);

				// Dropped when nothing was drawn beneath the link.
				if (NewSection.Vertices.Count == 0)
					Sections.Remove(NewSection);
			}
			else
			{
				DrawChildren(ElementAt, Section);
			}

			FirstBranch = false;
		}

		// When every child was skipped, this element is an end point using the current Mat.
		if (!HasChildren)
		{
			EPI.Add(new EndPointInfo(Vertices.Count, Mat));
		}
	}

	/// <summary>
	/// Holds the elements from a shown link up to the root; empty means draw everything.
	/// </summary>
	private List<UnityEngine.GameObject> Route = new List<UnityEngine.GameObject>();		//Produce a route all the way down the pipe.

	/// <summary>
	/// Depth-first search: the object itself first, then each child's subtree in order.
	/// </summary>
	private SuperpipeLink GetLinkFromChildren (GameObject G)
	{
		SuperpipeLink SL = G.GetComponent<SuperpipeLink>();
		if (SL != null)
			return SL;
		for (int i=0 ; i<G.transform.childCount ; i++)
		{
			SL = GetLinkFromChildren(G.transform.GetChild(i).gameObject);
			if (SL != null)
				return SL;
		}

		return null;
	}

	private List<SuperpipeLink> DisabledLinks = new List<SuperpipeLink>();

	//Produce a route to a specified Super Link and set up the diplay to show it.
	//Pass the game object to get to.  The last element in this objects parents will be colonised
	//and a special shader applied.
	public void ShowRouteTo (GameObject G)
	{
		// Only cleared when no route is open, so links removed for an earlier route stay listed
		// for ShowAll.
		if (Route.Count == 0)
			DisabledLinks.Clear();

		Route.Clear();
		SuperpipeLink Link = GetLinkFromChildren(G);

		if (Link == null)
		{
			UnityEngine.Debug.LogWarning("Unable To Locate Link Point On Object '" + G.name + "'");
			return;
		}

		// An inactive target link is recreated and no longer counted as removed by this class.
		if (!Link.Active)
		{
			Link.CreateLink();
			DisabledLinks.Remove(Link);
		}

		DisableLinks(Link.gameObject);

		// Parent is only set by DrawChildren, so this needs a previous Generate.
		PipeElement PE = Link.Element;
		while (PE != null)
		{
			Route.Add(PE.Element);
			PE = PE.Parent;
		}

		// The route takes effect on the next Update's Generate.
		UpdateNeeded = true;
    }

	//Show all.  Currently the only way to close a route once it's been opened.
	public void ShowAll ()
	{
		Route.Clear();
		EnableLinks();
		DisabledLinks.Clear();
		UpdateNeeded = true;
	}

	/// <summary>
	/// Returns true when it reached a terminal element other than Exception, which makes
	/// DisableLinks walk the tree again from the base. Terminal elements are expected to carry a
	/// SuperpipeLink.
	/// </summary>
	private bool DisableLinkItems (PipeElement E, GameObject Exception)
	{
		if (E.Children == null)
		{
			//Terminator.
			if (E.Element != Exception)
			{
				SuperpipeLink SL = E.Element.GetComponent<SuperpipeLink>();

				if (SL.Active)
				{
					DisabledLinks.Add(SL);
					SL.Remove();
				}
					
				return true;
			}
		} else
		{
			for (int i=0 ; i<E.Children.Length ; i++ )
			{
				if (DisableLinkItems(E.Children[i], Exception))
					return true;
			}
		}

		return false;
	}

	private void EnableLinks ()
	{
		//Enable all disabled things again.
		for (int i=0 ; i<DisabledLinks.Count ; i++)
		{
			// Sets Active back to true instead of calling CreateLink.
			DisabledLinks[i].Active = true;
		}
	}

	private void DisableLinks (GameObject Exception)
	{
		while (DisableLinkItems(BaseElement, Exception));
	}

	/// <summary>
	/// Sets the flag on the object and, recursively, on every descendant.
	/// </summary>
	void AbleObject (GameObject G, bool Active)
	{
		G.active = Active;
		for (int i=0 ; i<G.transform.childCount ; i++)
			AbleObject(G.transform.GetChild(i).gameObject, Active);
	}

	void AbleElement (PipeElement E, bool Active)
	{
		// An exception anywhere in this element's subtree is caught here, ending the rest of its
		// walk.
		try {
			AbleObject(E.Element, Active);

			if (E.Children != null)
			{
				foreach (PipeElement P in E.Children)
					AbleElement(P, Active);
			}
		} catch {
		}
	}

	private List<GameObject> DisabledIndicators;

	void OnDisable ()
	{
		// Remembers every link object so that OnEnable can show them again.
		DisabledIndicators = new List<GameObject>();

		try {
			GameObject G = BaseElement.Element;
			G.active = false;
		} catch {
		}

		//Disable indicators.
		for (int i=0 ; i<Sections.Count ; i++)
		{
			int L = 0;
			while (L < Sections[i].Links.Count)
			{
				try {
					DisabledIndicators.Add(Sections[i].Links[L].gameObject);
					Sections[i].Links[L].gameObject.active = false;
				} catch {
				}
				L++;
			}
		}

		AbleElement(BaseElement, false);
	}

	void OnEnable ()
	{
		try {
			GameObject G = BaseElement.Element;
			G.active = true;
		} catch {
		}

		AbleElement(BaseElement, true);

		// Null until OnDisable has run.
		if (DisabledIndicators != null)
		{
			foreach (GameObject G in DisabledIndicators)
			{
				G.active = true;
			}
		}
	}

	//End point information.
	public class EndPointInfo
	{
		/// <summary>
		/// Vertex 0 marks the base cap, which Generate winds the other way.
		/// </summary>
		public int Vertex;
		public Matrix4x4 Matrix;

		public EndPointInfo(int V, Matrix4x4 M)
		{
			Vertex = V;
			Matrix = M;
		}
	}

	//A geometry section.
	private struct GeoSection
	{
		/// <summary>
		/// A struct, but the Lists are references, so copies in Sections share them.
		/// </summary>
		public string Name;
		public List<int> Vertices;
		public List<SuperpipeLink> Links;
		public int Depth;
		public float Total;
	}

	public void Generate()
	{
		Mesh PipeMesh = new Mesh();
		PipeMesh.name = name + " Generated Mesh";

		// Circle has to exist before the base ring and DrawChildren use it.
		GenerateCircle();

		Vertices = new List<Vector3>();
		UVs = new List<Vector2>();
		Indexes = new List<int>();
		EPI = new List<EndPointInfo>();

		// BaseElement and its Element have to be set.
		GameObject S = BaseElement.Element;

		Sections.Clear();

		GeoSection Sect = new GeoSection();
		Sect.Links = new List<SuperpipeLink>();
		Sect.Vertices = new List<int>();
		Sect.Name = "Base";
		Sect.Depth = 0;
		Sections.Add(Sect);

		Quaternion LR = S.transform.rotation;
		// Faces the base ring toward its first Transform child, which need not be the first
		// PipeElement child.
		if (S.transform.childCount > 0)
			LR = Quaternion.LookRotation(S.transform.position - S.transform.GetChild(0).position, transform.up) * Quaternion.Euler(new Vector3(0, 180, 0));

		Mat = Matrix4x4.TRS(S.transform.position - transform.position, LR, new Vector3(1f, 1f, 1f));

		// End point 0 is the base ring itself.
		EPI.Add(new EndPointInfo(0, Mat));
		
		//First add the initial cap.
		for (int J=0 ; J<Circle.Length ; J++)
		{
			Vertices.Add(Mat.MultiplyPoint(Circle[J]));
			// The base ring has v 0, while DrawChildren's rings have v 1.
			UVs.Add(new Vector2((float)J/(float)(Circle.Length-1), 0.0f));
		}

		DrawChildren(BaseElement, Sect);

		//Cap the geometry to form a tube of sorts.
		if (Capped)
		{
			// Each cap repeats the ring and adds a centre vertex, then fans one triangle per edge
			// to that centre.
			foreach (EndPointInfo Point in this.EPI)
			{
				int X = Vertices.Count;

				int I;
				for (I=0 ; I<Circle.Length ; I++)
				{
					Vertices.Add(Point.Matrix.MultiplyPoint(Circle[I]));
					UVs.Add(new Vector2((float)I/(float)(Circle.Length-1), 0.0f));
				}

				int Y = Vertices.Count;

				int Z = Vertices.Count;
				Vertices.Add(Point.Matrix.MultiplyPoint(new Vector3(0.0f, 0.0f, 0.0f)));
				UVs.Add(new Vector2(0.0f, 0.0f));

				int Next;
				for (Next=X ; Next<Y ; Next++)
				{
					int V = Next + 1;
					if (V == Y)
						V = X;
					// The base cap is wound the opposite way so that it faces out of the other
					// end.
					if (Point.Vertex == 0)
					{
						Indexes.Add(V);
						Indexes.Add(Next);
						Indexes.Add(Z);
					} else
					{
						Indexes.Add(Z);
						Indexes.Add(Next);
						Indexes.Add(V);
					}
				}
			}
		}

		//Build the mesh from scratch every time.
		PipeMesh.vertices = Vertices.ToArray();
		PipeMesh.uv = UVs.ToArray();
		PipeMesh.SetTriangles(Indexes.ToArray(), 0);

		PipeMesh.RecalculateBounds();
		PipeMesh.RecalculateNormals();

		//Replace the mesh.
		MeshFilter MF = GetComponent<MeshFilter>();
		MF.sharedMesh = PipeMesh;

		//Cleanup memory.
		Vertices = null;
		UVs = null;
		EPI = null;
		Circle = null;

		//Create the origin point mesh if it does not already exist.
		GameObject Origin = this.BaseElement.Element;
		if (Origin != null)
		{
			MeshFilter MOrigin = Origin.GetComponent<MeshFilter>();			//Sphere model for base.
			// The origin mesh, renderer and 0.1 scale are added only the first time.
			if (MOrigin == null)
			{
				MOrigin = Origin.AddComponent<MeshFilter>();
				MeshRenderer MRenderer = Origin.AddComponent<MeshRenderer>();

				MOrigin.sharedMesh = OriginPoint;
				MRenderer.material = GetComponent<Renderer>().material;
				Origin.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			}

			//Indicator object.
			if (SourceIndicator == null)
			{
				if (Indicator != null)
				{
					// Only one indicator is made; its children named "Name" and "Value" get the
					// label and the live total.
					SourceIndicator = Instantiate(Indicator);
					SourceIndicator.transform.parent = Origin.transform;
					SourceIndicator.transform.localPosition = Vector3.zero;

					//Identify the name and the value.
					for (int i = 0; i < SourceIndicator.transform.childCount; i++)
					{
						GameObject G = SourceIndicator.transform.GetChild(i).gameObject;
						if (G.name == "Name")
						{
							TextMesh TM = G.GetComponent<TextMesh>();
							TM.text = Origin.name + " Total";
						}

						if (G.name == "Value")
						{
							ValueMesh = G.GetComponent<TextMesh>();
						}
					}
				}
            }
		}

		// Applies values to the new mesh, because Generate resets every UV.
		RefreshSections();
	}

	/// <summary>
	/// Working lists filled during Generate and shared with DrawChildren.
	/// </summary>
	List<Vector3> Vertices;
	List<Vector2> UVs;
	List<int> Indexes;
	List<EndPointInfo> EPI;
	/// <summary>
	/// Matrix of the last ring built; DrawChildren reads it for end points.
	/// </summary>
	Matrix4x4 Mat;
}
