/*
 * Builds and maintains a tube mesh that follows a tree of element objects, each linked to its next
 * nodes through a Children list. Generate resets the shared vertex, UV, index and end-point lists
 * and lays the first ring. DrawChildren then walks the tree depth first, adding a start ring and
 * an end ring per segment and stitching them with quads, and Generate caps each recorded end point
 * with a triangle fan. Update re-runs Generate when UpdateNeeded is set or PresMode changes, and
 * keeps the pipe and ConnectedAsset at a stored offset. Link objects met along the tree are
 * grouped into sections and can be hidden or restored to show one route.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PipeSystem {
	public class PipeSystem_Superpipe : MonoBehaviour {
		public enum VarScaleMode {
			auto,
			maxconsumer,
			manual,
			none
		}

		public enum PresentationMode {
			additive,
			flat,
			maximum
		}

		public bool NegativeShader = false;

		public int Faces = 8;
		public float Radius = 0.5f;
		public float RadiusModifier = 0.75f;
		public bool Capped = true;
		public PipeSystem_SuperpipeElement SuperBaseElement = null;
		public GameObject FirstChild = null;
		public GameObject PipeEnd = null;
		public Mesh TerminationPoint = null;
		public Mesh OriginPoint = null;
		public GameObject Indicator = null;
		/// <summary>
		/// Elements set this when they move; Update rebuilds the mesh and clears it.
		/// </summary>
		public bool UpdateNeeded = true;
		public string TotalFormat = string.Empty;
		public float MinimumValue = 0;
		public float MaximumValue = 50;
		public float MinimumSpan = 5;
		public VarScaleMode ValueScaleMode = VarScaleMode.auto;
		public PresentationMode PresMode = PresentationMode.additive;
		public string Relationship = string.Empty;
		/// <summary>
		/// When true, Update moves the pipe to keep its stored offset from ConnectedAsset; when
		/// false, the pipe's own movement redefines that offset.
		/// </summary>
		public bool LockToAsset = false;
		public float OffsetDistance = 0;
		public Vector3 Offset = Vector3.zero;
		public Vector3 OffsetDir = Vector3.zero;
		public GameObject ConnectedAsset = null;
		private PresentationMode PreviousPres;
		/// <summary>
		/// Filled during Generate. GeoSection is a struct, but its Vertices and Links are
		/// references, so a copy passed into DrawChildren adds to the same lists as the entry
		/// stored here.
		/// </summary>
		private List<GeoSection> Sections = new List<GeoSection>();
		[HideInInspector]
		public string ActivePropertyName = string.Empty;
		private GameObject SourceIndicator = null;
		private TextMesh ValueMesh;
		[HideInInspector]
		public bool ValueUpdateNeeded = false;
		private MeshCollider MC;
		/// <summary>
		/// Ring template in the XY plane, rebuilt for each radius by GenerateCircle; the matrices
		/// turn its Z axis along the segment.
		/// </summary>
		private Vector3[] Circle;
		/// <summary>
		/// End points to cap: Vertex is 0 for the start ring, and the vertex count at the time of
		/// recording for each leaf.
		/// </summary>
		private List<EndPointInfo> EPI;
		/// <summary>
		/// One record per drawn segment, holding cumulative distances from the pipe start; rebuilt
		/// on each Generate.
		/// </summary>
		public List<LengthRecord> Lengths = new List<LengthRecord>();

		private GameObject PrevChild;
		private List<Vector3> Vertices;
		private List<Vector2> UVs;
		private List<Vector2> UV2s;
		private List<int> Indexes;
		private Matrix4x4 Mat;
		/// <summary>
		/// Running length of the path drawn so far, written to UV2.x of each ring. It is not reset
		/// between sibling branches, so a second branch continues from where the first branch's
		/// last segment ended.
		/// </summary>
		private float TotalDistance;

		private struct GeoSection {
			public string Name;
			public List<int> Vertices;
			public List<PipeSystem_SuperpipeLink> Links;
			public int Depth;
			public float Total;
		}

		public class LengthRecord {
			public GameObject CP1;
			public GameObject CP2;
			public float FromDistance;
			public float ToDistance;

			public LengthRecord(float from, float to, GameObject CPA, GameObject CPB) {
				CP1 = CPA;
				CP2 = CPB;
				FromDistance = from;
				ToDistance = to;
			}
		}

		public class EndPointInfo {
			public int Vertex;
			public Matrix4x4 Matrix;

			public EndPointInfo(int V, Matrix4x4 M) {
				Vertex = V;
				Matrix = M;
			}
		}

		/// <summary>
		/// Scans the loaded, active pipes and returns the first whose ConnectedAsset is the given
		/// object, or null. Among several matches, the one returned follows FindObjectsOfType's
		/// order.
		/// </summary>
		public static PipeSystem_Superpipe GetFirstPipeFromAsset(GameObject Asset) {
			PipeSystem_Superpipe[] objs = GameObject.FindObjectsOfType<PipeSystem_Superpipe>();
			foreach (var X in objs) {
				if (X.ConnectedAsset == Asset) {
					return X;
				}
			}
			return null;
		}

		public static PipeSystem_Superpipe[] GetAllPipesFromAsset(GameObject Asset) {
			PipeSystem_Superpipe[] objs = GameObject.FindObjectsOfType<PipeSystem_Superpipe>();
			List<PipeSystem_Superpipe> Res = new List<PipeSystem_Superpipe>();
			foreach (var X in objs) {
				if (X.ConnectedAsset == Asset) {
					Res.Add(X);
				}
			}
			return Res.ToArray();
		}

		void Start() {
			PreviousPres = PresMode;
			Generate();
		}

		/// <summary>
		/// Records the direction from this pipe to the asset in the asset's local axes, plus the
		/// distance, so UpdateFromOffset can rebuild the position after the asset turns or moves.
		/// </summary>
		public void OffsetUpdate() {
			OffsetDir = ConnectedAsset.transform.InverseTransformDirection(ConnectedAsset.transform.position - base.transform.position);
			OffsetDistance = Vector3.Distance(base.transform.position, ConnectedAsset.transform.position);
		}

		public void UpdateFromOffset() {
			// Negating the direction points from the asset back to the pipe. For example, an
			// unrotated asset at the origin with OffsetDir (0,0,1) and distance 3 puts the pipe at
			// (0,0,-3).
			Vector3 Inversion = -ConnectedAsset.transform.TransformDirection(OffsetDir.normalized);
			this.transform.position = ConnectedAsset.transform.position + (Inversion * OffsetDistance);
		}

		void Update() {
			if (ConnectedAsset != null) {
				if (LockToAsset) {
					UpdateFromOffset();
				} else {
					OffsetUpdate();
				}
			}

			// Rebuilds at most once per frame, and also when the presentation mode differs from
			// the last build.
			if (UpdateNeeded || PreviousPres != PresMode) {				
				Generate();
				UpdateNeeded = false;
				PreviousPres = PresMode;
			}

			if (ValueUpdateNeeded) {
				ValueUpdateNeeded = false;
			}
		}

		void GenerateCircle(float NewRadius) {
			int Set = Faces;
			if (Faces == 1) {
				Set = 2;
			}
			Circle = new Vector3[Set];
			// Points are spaced evenly. With Faces 8, Ang is 45 degrees; with NewRadius 0.5 and
			// RadiusModifier 0.75, the point at i = 2 is (0, 0.375, 0).
			float Ang = (360 * Mathf.Deg2Rad) / Set;
			for (int i = 0; i < Faces; i++) {
				float AngCalc = Ang * i;
				float X = NewRadius * RadiusModifier * Mathf.Cos(AngCalc);
				float Y = NewRadius * RadiusModifier * Mathf.Sin(AngCalc);
				Circle[i] = new Vector3(X, Y, 0);
			}
		}

		public GameObject GetPipelineChild(GameObject PC) {
			return PC.transform.GetChild(0).gameObject;
		}

		void OnDrawGizmos() {
			DrawGizmoLines(SuperBaseElement);
		}

		/// <summary>
		/// Recursively draws a yellow forward marker at each element and a blue line from each
		/// element to every entry in its Children list.
		/// </summary>
		void DrawGizmoLines(PipeSystem_SuperpipeElement E) {
			Gizmos.color = new Color(1, 1, 0, 0.5f);
			Gizmos.DrawLine(E.transform.position, E.transform.position + (E.transform.forward * 1));
			Gizmos.color = new Color(0, 0, 1, 0.8f);
			if (E.Children == null) { return; }
			for (int i = 0; i < E.Children.Count; i++) {
				Gizmos.DrawLine(E.transform.position, E.Children[i].transform.position);
				DrawGizmoLines(E.Children[i].GetComponent<PipeSystem_SuperpipeElement>());
			}
		}

		/// <summary>
		/// Logs the element tree, indenting each name by two dashes per depth level.
		/// </summary>
		void DebugElement(PipeSystem_SuperpipeElement E, int Depth) {
			string Dep = string.Empty;
			for (int i = 0; i < Depth; i++) {
				Dep += "--";
			}
			Debug.Log(Dep + E.name);
			if (E.Children != null && E.Children.Count > 0) {
				for (int i = 0; i < E.Children.Count; i++) {
					DebugElement(E.Children[i].GetComponent<PipeSystem_SuperpipeElement>(), Depth + 1);
				}
			}
		}

		public void DebugOutput() {
			DebugElement(SuperBaseElement, 0);
			Debug.Log("------------");
		}

		/// <summary>
		/// On entry, the last ring in Vertices is Ele's end ring (or the base ring), and Mat holds
		/// that ring's placement. For each child this adds a start ring and an end ring, then
		/// recurses into the child, so the mesh is built depth first. A leaf, or an element whose
		/// children are all skipped, records Mat as an end point for capping.
		/// </summary>
		void DrawChildren(PipeSystem_SuperpipeElement Ele, GeoSection Section, float LastRadius) {
			bool First = true;
			int Depth = Section.Depth;
			// Start index of the most recent ring, which the first drawn child's start ring is
			// stitched to.
			int V2 = Vertices.Count - Circle.Length;
			bool EndFound = false;
			if (Ele.Children == null || Ele.Children.Count == 0) {
				EPI.Add(new EndPointInfo(Vertices.Count, Mat));
				return;
			}
			GameObject Child = Ele.Children[0];
			Quaternion E = Quaternion.identity;
			Quaternion ToRot = Quaternion.identity;
			Vector3 LastDir = Vector3.zero;
			Vector3 ToDir = Vector3.zero;
			Vector3 A = Vector3.zero;
			Vector3 B = Vector3.zero;

			for (int i = 0; i < Ele.Children.Count; i++) {
				Child = Ele.Children[i];
				PipeSystem_SuperpipeElement EleC = Child.GetComponent<PipeSystem_SuperpipeElement>();
				if (!Child.active) { continue; }
				if (Route.Count > 0 && !Route.Contains(Child)) {
					PrevChild = null;
					continue;
				}
				// Each child of a fork gets its own branch section one level deeper. Section is
				// replaced for that child, so a link found under the fork attaches to that child's
				// section.
				if (Ele.Children.Count > 1) {
					GeoSection GS = default(GeoSection);
					GS.Depth = Section.Depth + 1;
					GS.Links = new List<PipeSystem_SuperpipeLink>();
					GS.Vertices = new List<int>();
					GS.Name = "Branch: " + Child.name + " to " + Child.name;
					Sections.Add(GS);
					Section = GS;
				}
				EndFound = true;
				PipeSystem_SuperpipeElement ChildE = Child.GetComponent<PipeSystem_SuperpipeElement>();
				if (ChildE == null) {
					ChildE = Child.AddComponent<PipeSystem_SuperpipeElement>();
					ChildE.Pipe = this;
				}
				float NewRadius = ChildE.Radius;
				// The first child starts at the radius inherited from the parent segment; other
				// children start at their own radius, since only the first is stitched to the
				// parent's end ring.
				if (i == 0) {
					GenerateCircle(LastRadius);
				} else {
					GenerateCircle(NewRadius);
				}
				//Rotations
				if (Child.transform.position == base.transform.position) {
					E = Quaternion.identity;
				} else {
					Vector3 Ori = Vector3.Scale(Ele.gameObject.transform.forward, base.transform.InverseTransformDirection(base.transform.up));
					Vector3 ForwardRight = Vector3.Cross(Ori.normalized, Vector3.up);
					Vector3 NewUp = Vector3.Cross(-Ori.normalized, ForwardRight);
					LastDir = Child.transform.position - Ele.gameObject.transform.position;
					E = Quaternion.LookRotation(LastDir, NewUp) * Quaternion.Euler(new Vector3(0, 0, 0));
				}
				// Start ring is placed at the parent element, expressed as an offset from this
				// object's position in world axes.
				Matrix4x4 B1 = Matrix4x4.TRS(new Vector3(Ele.gameObject.transform.position.x - base.transform.position.x, Ele.gameObject.transform.position.y - base.transform.position.y, Ele.gameObject.transform.position.z - base.transform.position.z), E, new Vector3(1, 1, 1));
				//Main Verts
				for (int c = 0; c < Circle.Length; c++) {
					Vertices.Add(B1.MultiplyPoint(Circle[c]));
					// U runs from 0 to 1 around the ring; with 8 points, c = 7 gives 1. V is 1 on
					// body rings and 0 on the base ring and caps.
					UVs.Add(new Vector2(((float)c / (Circle.Length - 1)), 1));
					UV2s.Add(new Vector2(TotalDistance, 0));
					Section.Vertices.Add(Vertices.Count - 1);
				}
				A = LastDir;
				int V1 = V2;
				V2 = Vertices.Count - Circle.Length;
				// Only the first drawn child joins the parent's end ring; later siblings start a
				// separate tube at the fork point.
				if (First) {
					for (int c = 0; c < Circle.Length; c++) {
						int Next = c + 1;
						if (Next == Circle.Length) { Next = 0; }
						// Point c forms a quad with c + 1, wrapping to 0. With 4 points, V1 0 and
						// V2 4, c = 3 gives triangles (3,4,7) and (3,0,4).
						Indexes.Add(V1 + c);
						Indexes.Add(V2 + Next);
						Indexes.Add(V2 + c);

						Indexes.Add(V1 + c);
						Indexes.Add(V1 + Next);
						Indexes.Add(V2 + Next);
					}
				}
				//Next
				V1 = Vertices.Count - Circle.Length;
				// The end ring uses the child's own radius, so a segment can taper from the
				// parent's radius to the child's.
				GenerateCircle(NewRadius);
				//Rotations
				Vector3 Dir = Vector3.one;
				if (Child.transform.position == base.transform.position) {
					ToRot = Quaternion.identity;
				} else {
					Vector3 Ori = Vector3.Scale(Ele.gameObject.transform.forward, base.transform.InverseTransformDirection(base.transform.up));
					Vector3 ForwardRight = Vector3.Cross(Ori.normalized, Vector3.up);
					Vector3 NewUp = Vector3.Cross(-Ori.normalized, ForwardRight);
					Dir = Child.transform.position - Ele.gameObject.transform.position;
					ToRot = Quaternion.LookRotation(Dir, NewUp) * Quaternion.Euler(new Vector3(0, 0, 0));
					PrevChild = Child;
				}
				// Mat now places the child's end ring. It is still set after the recursive call,
				// so a childless child records it as its end point.
				Mat = Matrix4x4.TRS(new Vector3(Child.transform.position.x - base.transform.position.x, Child.transform.position.y - base.transform.position.y, Child.transform.position.z - base.transform.position.z), ToRot, new Vector3(1, 1, 1));

				V2 = Vertices.Count;
				float Start = TotalDistance;
				float End = TotalDistance + (Ele.gameObject.transform.position - Child.transform.position).magnitude;
				// From and To are cumulative distances; for example, TotalDistance 2 and a 3-unit
				// segment give 2 to 5.
				Lengths.Add(new LengthRecord(TotalDistance, End, Ele.gameObject, Child));
				TotalDistance = End;
				for (int c = 0; c < Circle.Length; c++) {
					Vertices.Add(Mat.MultiplyPoint(Circle[c]));
					UVs.Add(new Vector2(((float)c / (Circle.Length - 1)), 1));
					UV2s.Add(new Vector2(TotalDistance, 0));
					Section.Vertices.Add(Vertices.Count - 1);
				}
				for (int c = 0; c < Circle.Length; c++) {
					int Next = c + 1;
					if (Next == Circle.Length) { Next = 0; }
					Indexes.Add(V1 + c);
					Indexes.Add(V2 + Next);
					Indexes.Add(V2 + c);

					Indexes.Add(V1 + c);
					Indexes.Add(V1 + Next);
					Indexes.Add(V2 + Next);
				}
				// A link on the child is added to every section at or above the depth this call
				// started with, and to the current section. The child's subtree is then drawn into
				// a new, deeper section.
				PipeSystem_SuperpipeLink Link = Child.GetComponent<PipeSystem_SuperpipeLink>();
				if (Link != null) {
					for (int b = 0; b < Sections.Count; b++) {
						GeoSection GS = Sections[b];
						if (GS.Depth <= Depth) {
							Sections[b].Links.Add(Link);
						}
					}
					Section.Links.Add(Link);
					GeoSection NewSection = default(GeoSection);
					NewSection.Depth = Section.Depth + 1;
					NewSection.Links = new List<PipeSystem_SuperpipeLink>();
					NewSection.Vertices = new List<int>();
					NewSection.Name = "Data Provider @: " + Child.name;
					Sections.Add(NewSection);
					DrawChildren(EleC, NewSection, NewRadius);
					// Remove compares the struct's fields, and this copy shares its list
					// references with the stored entry, so the empty section is found and dropped.
					if (NewSection.Vertices.Count == 0) {
						Sections.Remove(NewSection);
					}
				} else {
					DrawChildren(EleC, Section, NewRadius);
				}
				First = false;
			}
			// If every child was skipped, the parent's end ring becomes an end point.
			if (!EndFound) {
				EPI.Add(new EndPointInfo(Vertices.Count, Mat));
			}
		}

		/// <summary>
		/// Depth-first search of G and its transform descendants, checking G itself first; returns
		/// the first link found, or null.
		/// </summary>
		PipeSystem_SuperpipeLink GetLinkFromChildren(GameObject G) {
			PipeSystem_SuperpipeLink Out = G.GetComponent<PipeSystem_SuperpipeLink>();
			if (Out != null) { return Out; }
			for (int i = 0; i < G.transform.childCount; i++) {
				Out = GetLinkFromChildren(G.transform.GetChild(i).gameObject);
				if (Out != null) { return Out; }
			}
			return null;
		}

		private List<GameObject> Route = new List<GameObject>();
		private List<PipeSystem_SuperpipeLink> DisabledLinks = new List<PipeSystem_SuperpipeLink>();

		public void ShowRouteTo(GameObject G) {
			// When no route is held, links hidden earlier are restored before the new route is
			// applied.
			if (Route.Count == 0) {
				EnableLinks();
				DisabledLinks.Clear();
			}
			Route.Clear();
			PipeSystem_SuperpipeLink L = GetLinkFromChildren(G);
			if (L == null) {
				Debug.LogWarning("Unable To Locate Link Point On Object '" + G.name + "'");
				return;
			}
			if (!L.Active) {
				// An inactive target is rebuilt and taken off the hidden list, so a later restore
				// does not touch it again.
				L.CreateLink();
				DisabledLinks.Remove(L);
			}
			DisableLinks(L.gameObject);
			UpdateNeeded = true;
		}

		public void ShowAll() {
			Route.Clear();
			EnableLinks();
			DisabledLinks.Clear();
			UpdateNeeded = true;
		}

		/// <summary>
		/// Depth first. A node counts as a leaf only when Children is null. The first leaf that is
		/// not Exception ends the search with true, hiding its link if active and recording it for
		/// EnableLinks. An empty Children list yields false.
		/// </summary>
		bool DisableLinkItems(PipeSystem_SuperpipeElement E, GameObject Exception) {
			if (E.Children == null) {
				if (E.gameObject != Exception) {
					PipeSystem_SuperpipeLink L = E.gameObject.GetComponent<PipeSystem_SuperpipeLink>();
					if (L.Active) {
						DisabledLinks.Add(L);
						L.Remove();
					}
					return true;
				}
			} else {
				for (int i = 0; i < E.Children.Count; i++) {
					if (DisableLinkItems(E.Children[i].GetComponent<PipeSystem_SuperpipeElement>(), Exception)) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Reactivates each recorded link; callers clear the list afterwards.
		/// </summary>
		void EnableLinks() {
			for (int i = 0; i < DisabledLinks.Count; i++) {
				DisabledLinks[i].Active = true;
			}
		}

		void DisableLinks(GameObject Exception) {
			// Repeats the search for as long as it reports a leaf other than Exception.
			while (DisableLinkItems(SuperBaseElement, Exception)) {
				//NULL
			}
		}

		/// <summary>
		/// Rebuilds the whole mesh into a new Mesh and assigns it to this object's MeshFilter. The
		/// working lists are members so DrawChildren can append to them, and they are reset here
		/// first. It also sets up, once, the base element's marker mesh and indicator, and
		/// refreshes its collider.
		/// </summary>
		public void Generate() {
			Mesh PipeMesh = new Mesh();
			PipeMesh.name = transform.name + " Generated Mesh";
			GenerateCircle(Radius);
				
			TotalDistance = 0;
			Vertices = new List<Vector3>();
			UVs = new List<Vector2>();
			UV2s = new List<Vector2>();
			Indexes = new List<int>();
			EPI = new List<EndPointInfo>();
			Lengths = new List<LengthRecord>();
			// With no FirstChild set, the pipe starts at this object, so the base ring sits at
			// offset zero.
			if (FirstChild == null) {
				FirstChild = this.gameObject;
			}
			PipeSystem_SuperpipeElement C = FirstChild.GetComponent<PipeSystem_SuperpipeElement>();
			Sections.Clear();
			GeoSection Base = default(GeoSection);
			Base.Links = new List<PipeSystem_SuperpipeLink>();
			Base.Vertices = new List<int>();
			Base.Name = "Base";
			Base.Depth = 0;
			Sections.Add(Base);
			Quaternion Rotation = FirstChild.transform.rotation;
			// When FirstChild has children, the first ring faces from this object toward
			// FirstChild; otherwise it takes FirstChild's rotation.
			if (FirstChild.transform.childCount > 0) {
				Rotation = Quaternion.LookRotation(FirstChild.transform.position - base.transform.position, base.transform.up) * Quaternion.Euler(new Vector3(0, 0, 0));
			}
			Mat = Matrix4x4.TRS(new Vector3(FirstChild.transform.position.x - base.transform.position.x, FirstChild.transform.position.y - base.transform.position.y, FirstChild.transform.position.z - base.transform.position.z), Rotation, FirstChild.transform.localScale);
			// Vertex 0 marks the start ring, whose cap is wound the opposite way from the end
			// caps.
			EPI.Add(new EndPointInfo(0, Mat));
			for (int c = 0; c < Circle.Length; c++) {
				Vertices.Add(Mat.MultiplyPoint(Circle[c]));
				UVs.Add(new Vector2(((float)c / (Circle.Length - 1)), 0));
				UV2s.Add(new Vector2(0, 0));
			}
			if (SuperBaseElement != null) {
				DrawChildren(SuperBaseElement, Base, SuperBaseElement.Radius);
			}

			// Circle still holds the last radius GenerateCircle built, so every cap ring uses that
			// radius.
			if (Capped) {
				foreach (EndPointInfo EPIn in EPI) {
					int L = Vertices.Count;
					for (int b = 0; b < Circle.Length; b++) {
						Vertices.Add(EPIn.Matrix.MultiplyPoint(Circle[b]));
						UVs.Add(new Vector2(((float)b / (Circle.Length - 1)), 0));
						UV2s.Add(new Vector2(0, 0));
					}
					int H = Vertices.Count;
					int O = Vertices.Count;
					Vertices.Add(EPIn.Matrix.MultiplyPoint(Vector3.zero));
					UVs.Add(new Vector2(0, 0));
					UV2s.Add(new Vector2(0, 0));
					// Builds a fan from centre vertex O. n and R walk the new cap ring, with R
					// wrapping from the last point back to L. The start cap reverses the end caps'
					// winding because it faces the other way along the pipe.
					for (int n = L; n < H; n++) {
						int R = n + 1;
						if (R == H) { R = L; }
						if (EPIn.Vertex == 0) {
							Indexes.Add(R);
							Indexes.Add(n);
							Indexes.Add(O);
						} else {
							Indexes.Add(O);
							Indexes.Add(n);
							Indexes.Add(R);
						}
					}
				}
			}

			PipeMesh.vertices = Vertices.ToArray();
			PipeMesh.uv = UVs.ToArray();
			PipeMesh.SetUVs(1, UV2s);
			PipeMesh.SetTriangles(Indexes.ToArray(), 0);
			PipeMesh.RecalculateBounds();
			PipeMesh.RecalculateNormals();

			MeshFilter MeshFil = GetComponent<MeshFilter>();
			MeshFil.sharedMesh = PipeMesh;
			// Working lists are released; the next Generate recreates them.
			Vertices = null;
			UVs = null;
			EPI = null;
			Circle = null;

			GameObject BaseElement = SuperBaseElement != null ? SuperBaseElement.gameObject : null;
			if (BaseElement != null) {
				MeshFilter MF = BaseElement.GetComponent<MeshFilter>();
				// A missing MeshFilter means the marker is not yet set up, so this block runs
				// once: OriginPoint mesh, this object's material, scale 0.1.
				if (MF == null) {
					MF = BaseElement.AddComponent<MeshFilter>();
					MeshRenderer MR = BaseElement.AddComponent<MeshRenderer>();
					MF.sharedMesh = OriginPoint;
					MR.material = GetComponent<Renderer>().material;
					BaseElement.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
				}
				// The indicator is instantiated only once. Its child named Name shows the base
				// element's name plus " Total", and its child named Value is kept in ValueMesh.
				if (SourceIndicator == null && Indicator != null) {
					SourceIndicator = GameObject.Instantiate(Indicator);
					SourceIndicator.transform.parent = BaseElement.transform;
					SourceIndicator.transform.localPosition = Vector3.zero;
					for (int c = 0; c < SourceIndicator.transform.childCount; c++) {
						GameObject G = SourceIndicator.transform.GetChild(c).gameObject;
						if (G.name == "Name") {
							TextMesh M = G.GetComponent<TextMesh>();
							M.text = BaseElement.name + " Total";
						}
						if (G.name == "Value") {
							ValueMesh = G.GetComponent<TextMesh>();
						}
					}
				}
			}
			if (SuperBaseElement != null) {
				RefreshCollider();
			}
		}

		/// <summary>
		/// Sets the active flag on G and every transform descendant, depth first.
		/// </summary>
		void AbleObject(GameObject G, bool Active) {
			G.active = Active;
			for (int i = 0; i < G.transform.childCount; i++) {
				AbleObject(G.transform.GetChild(i).gameObject, Active);
			}
		}

		/// <summary>
		/// Also follows each Children list, which need not match the transform hierarchy. An
		/// exception ends only the call that raised it, so other branches are still handled.
		/// </summary>
		void AbleElement(PipeSystem_SuperpipeElement E, bool Active) {
			try {
				AbleObject(E.gameObject, Active);
				if (E.Children != null) {
					foreach (GameObject G in E.Children) {
						AbleElement(G.GetComponent<PipeSystem_SuperpipeElement>(), Active);
					}
				}
			} catch {
				//NULL
			}
		}

		private List<GameObject> DisabledIndicators;

		/// <summary>
		/// Hides the base element, each link object referenced by a section and the whole element
		/// tree. The links are kept in DisabledIndicators so OnEnable can show them again.
		/// </summary>
		void OnDisable() {
			DisabledIndicators = new List<GameObject>();
			try {
				GameObject Parent = SuperBaseElement.gameObject;
				Parent.active = false;
			} catch {
				//NULL
			}
			for (int s = 0; s < Sections.Count; s++) {
				for (int z = 0; z < Sections[s].Links.Count; z++) {
					try {
						DisabledIndicators.Add(Sections[s].Links[z].gameObject);
						Sections[s].Links[z].gameObject.active = false;
					} catch {
						//NULL
					}
				}
			}
			AbleElement(SuperBaseElement, false);
		}

		/// <summary>
		/// Reverses OnDisable; indicators are restored only if OnDisable ran first.
		/// </summary>
		void OnEnable() {			
			try {
				GameObject Parent = SuperBaseElement.gameObject;
				Parent.active = true;
			} catch {
				//NULL
			}
			AbleElement(SuperBaseElement, true);
			if (DisabledIndicators != null) {
				foreach (GameObject G in DisabledIndicators) {
					G.active = true;
				}
			}
		}

		/// <summary>
		/// The collider takes the base element's own MeshFilter mesh, not the generated pipe mesh,
		/// which lives on this object's MeshFilter. Generate calls this only after making sure that
		/// filter exists.
		/// </summary>
		public void RefreshCollider() {
			MC = SuperBaseElement.GetComponent<MeshCollider>();
			if (MC == null) {
				MC = SuperBaseElement.gameObject.AddComponent<MeshCollider>();
			}
			MC.sharedMesh = SuperBaseElement.GetComponent<MeshFilter>().mesh;
		}

		void OnDestroy() {
			PipeSystem_SuperpipeElement SE = base.GetComponent<PipeSystem_SuperpipeElement>();
			DestroyAllChildren(SE);
		}

		/// <summary>
		/// Destroys each element object reachable through Children, except this object. Destroy is
		/// deferred to the end of the frame, so Children can still be read while recursing.
		/// </summary>
		private void DestroyAllChildren(PipeSystem_SuperpipeElement SP) {
			if (SP == null) {
				return;
			}
			if (SP.gameObject != this.gameObject) {
				GameObject.Destroy(SP.gameObject);
			}
			if (SP == null || SP.Children == null) {
				return;
			}
			foreach (var sp in SP.Children) {
				DestroyAllChildren(sp.GetComponent<PipeSystem_SuperpipeElement>());
			}
		}
	}
}
