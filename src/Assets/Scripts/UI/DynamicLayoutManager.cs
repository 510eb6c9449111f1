/*
 * Lays out the objects from DynamicEnvBuild as a relationship graph around one focused item.
 * FocusOn walks RelatedTo links of one relationship breadth-first. Forward links go into columns
 * to the left and backward links to the right, and items that share a column are stacked downward.
 * It places each item at grid × Scaling + CenterPoint and gets connecting lines from
 * RelationshipVis. It also rebuilds a fan of pointer copies on Centerpiece, one for each
 * relationship type. The first focus just hides unrelated objects, and later focuses go through
 * FaderSystem. Update turns Centerpiece toward the new pointer, and OnGUI shows the focused name
 * and relationship.
 */
using UnityEngine;
using System.Collections.Generic;

public class DynamicLayoutManager : MonoBehaviour {

	public DynamicEnvBuild Objects;

	/// <summary>
	/// Built once, on the first FocusOn, from Objects.Created; a duplicate ID there makes
	/// Dictionary.Add throw.
	/// </summary>
	private Dictionary<int, GameObject> ObjectList;

	public GameObject Centerpiece;
	private GameObject Pointer;

	public GUISkin Skin;

	RelationshipVis RV;

	string LastRelationship = string.Empty;
	/// <summary>
	/// False until the first FocusOn finishes; decides between direct hiding and fading.
	/// </summary>
	bool Transition = false;

	Vector3 CenterPoint = new Vector3(0, 0, 0);

	/// <summary>
	/// World units per grid step: column × 6, row × 3.
	/// </summary>
	static Vector3 Scaling = new Vector3(6, 3, 3);

	private class PositionDetail {
		public GameObject GO;
		public Vector3 Pos;
		public bool New = true;
		public PositionDetail(GameObject G, Vector3 P, bool NewItem = true) {
			Pos = P;
			GO = G;

			New = NewItem;
		}
	}
	private class ProcessDetail {
		public GameObject GO;
		public Vector3 Pos;
		public Vector3 Dir;
		public ProcessDetail(GameObject G, Vector3 P, Vector3 D) {
			Pos = P;
			GO = G;
			Dir = D;
		}
	}

	/// <summary>
	/// -1 means no pointer rotation is running.
	/// </summary>
	float Timing = -1;
	/// <summary>
	/// The pointer template is Centerpiece's first child, or its second if the first has no
	/// children.
	/// </summary>
	private void Start() {
		RV = DataCore.GetCore().GetComponent<RelationshipVis>();

		Pointer = Centerpiece.transform.GetChild(0).gameObject;
		if (Pointer.transform.childCount == 0) {
			Pointer = Centerpiece.transform.GetChild(1).gameObject;
		}
	}

	List<PositionDetail> Details;
	List<GameObject> LineSet;

	int OldID = -1;
	int ActiveID = -1;

	/// <summary>
	/// ID -1 reuses the active item, and an empty Relationship reuses the last one.
	/// </summary>
	public void FocusOn(int ID, string Relationship="") {
		if (ID == -1) {
			ID = ActiveID;
		}

		string OldRelationship = LastRelationship;

		if (Relationship == string.Empty) {
			Relationship = LastRelationship;
		} else {
			LastRelationship = Relationship;
		}

		if (LineSet != null) {
			foreach (GameObject G in LineSet) {
				Destroy(G);
			}
			LineSet = new List<GameObject>();
		} else {
			LineSet = new List<GameObject>();
		}
		if (ObjectList == null) {
			ObjectList = new Dictionary<int, GameObject>();

			foreach (DynamicEnvBuild.ObjectIndex DO in Objects.Created) {
				ObjectList.Add(DO.ID, DO.G);
			}
		}

		GameObject FirstItem = null;
		try {
			// An unknown ID logs and returns after the old lines are already destroyed.
			FirstItem = ObjectList[ID];
		} catch {
			Debug.LogError("Unable To Focus On Object "+ID+" - Does Not Exist");
			return;
		}

		List<GameObject> InitialList = new List<GameObject>();
		// If the new focus was in the previous layout, the layout's centre moves to where that
		// item is shown now.
		if (Details != null) {
			foreach (PositionDetail P in Details) {
				if (FirstItem == P.GO) {
					CenterPoint = P.GO.transform.position;
					Centerpiece.transform.position = CenterPoint;
				}

				InitialList.Add(P.GO);
			}
		}
		Details = new List<PositionDetail>();

		Dictionary<int, int> VERT = new Dictionary<int, int>();

		// Deletes old pointer copies and keeps only the children named "Circle" and "Pointer".
		for (int i = Centerpiece.transform.childCount - 1; i >= 0; i--) {

			if (Centerpiece.transform.GetChild(i).name == "Circle") {
				continue;
			}

			if (Centerpiece.transform.GetChild(i).name == "Pointer") {
				continue;
			}

			Destroy(Centerpiece.transform.GetChild(i).gameObject);
		}

		try {
			Details.Add(new PositionDetail(ObjectList[ID], new Vector3(0, 0, 0)));
		} catch {
			return;
		}
		List <int> FinalList = new List<int> ();

		// Find Obb

		Identity OB = FirstItem.GetComponent<Identity>();
		if (OB != null) {
			FocusedName = OB.Name;
		}

		List<ProcessDetail> ItemsToProcess = new List<ProcessDetail>();
		ItemsToProcess.Add(new ProcessDetail(FirstItem, Vector3.zero, Vector3.zero));
		// Breadth-first queue. FinalList holds visited ARDIIDs, and items without an Identity are
		// skipped.
		while(ItemsToProcess.Count > 0) {

			ProcessDetail PO = ItemsToProcess[0];
			ItemsToProcess.RemoveAt(0);

			int PreventMultiple = 0;

			Identity ID2 = PO.GO.GetComponent<Identity>();
			if (ID2 == null) {
				Debug.LogWarning("No Identity Component On " + PO.GO.name);
				continue;
			}

			PreventMultiple = ID2.ARDIID;
			if (FinalList.Contains(PreventMultiple)) {
				continue;
			}

			// The column is the truncated x of Pos+Dir. VERT counts the items already in that
			// column, so the first gets row 0 and each later one sits one row lower.
			int BX = (int)(PO.Pos.x + PO.Dir.x);
			if (VERT.ContainsKey(BX)) {
				VERT[BX] = VERT[BX] + 1;
			} else {
				VERT.Add(BX, 0);
			}

			Vector3 tempPosition = PO.Pos;
			PO.Pos += new Vector3(0, -1, 0) * VERT[BX];

			// New is true only after the first focus, and only for items not in the previous
			// layout.
			bool New = true;
			if (!Transition) {
				New = false;
			}

			if (InitialList.Contains(PO.GO)) {
				New = false;
			}

			Details.Add(new PositionDetail(PO.GO, PO.Pos + PO.Dir, New));

			RelatedTo[] RT = PO.GO.GetComponents<RelatedTo>();
			foreach (RelatedTo RT2 in RT) {
				if (RT2.Relationship == Relationship) {
					// Only display when valid

					Vector3 newDir = new Vector3(-1, 0, 0);
					// Forward links add -1 x and backward links +1. A node reached going right
					// skips forward links and vice versa, so each branch keeps moving outward. A
					// child starts at its parent's unshifted Pos plus Dir: root 0, forward target
					// x -1, its forward target x -2.
					if (RT2.Forwards == false) {
						if (PO.Dir.x < 0) {
							continue;
						}
						newDir = new Vector3(1, 0, 0);
					} else {
						if (PO.Dir.x > 0) {
							continue;
						}
					}

					ProcessDetail PD = new ProcessDetail(RT2.Target, tempPosition + PO.Dir, newDir);
					ItemsToProcess.Add(PD);
				}
			}

			FinalList.Add(PreventMultiple);
		}

		InitialList.Clear();

		foreach (PositionDetail P in Details) {
			// Grid (-2, -1, 0) becomes (-12, -3, 0) + CenterPoint.
			P.GO.transform.position = new Vector3(P.Pos.x * Scaling.x, P.Pos.y * Scaling.y, P.Pos.z * Scaling.z) + CenterPoint;
		}

		// Add Lines

		foreach (PositionDetail P in Details) {
			RelationshipVis.Direction D = RelationshipVis.Direction.Downstream;
			if (P.Pos.x > 0) {
				D = RelationshipVis.Direction.Upstream;
			}
			// Lines are kept in LineSet so the next FocusOn can destroy them.
			GameObject[] GL = RV.DisplayRelationship(P.GO, Relationship, RelationshipVis.Direction.Both);
			foreach (GameObject GO in GL) {
				LineSet.Add(GO);
			}
		}

		// Relationships

		RelID = 0;

		// Distinct relationship types on the focused item, leaving out "Location". RelID stays 0
		// if the current one isn't among them.
		RelatedTo[] RTs = FirstItem.GetComponents<RelatedTo>();
		RelationshipList = new List<string>();
		for (int i = 0; i < RTs.Length; i++) {
			if (RelationshipList.Contains(RTs[i].Relationship)) {
				continue;
			}

			if (RTs[i].Relationship == "Location") {
				continue;
			}

			RelationshipList.Add(RTs[i].Relationship);
			if (RTs[i].Relationship == Relationship) {
				RelID = RelationshipList.Count - 1;
			}
		}

		int MaxRel = RelationshipList.Count - 1;

		// With 3 types AngleInc is 60. AngleInd starts at -(RelID+1) and goes up before each use,
		// so with RelID 1 the pointers get -60, 0 and 60 degrees and the current type sits at 0.
		float AngleInc = 180f / (MaxRel + 1);

		int AngleInd = -(RelID+1);
		Pointer.SetActive(true); // Make First Pointer Always Active So We Can Copy From it
		float FollowAngle = 0;
		int AngleIndex = -1;

		foreach (string R in RelationshipList) {
			AngleInd++;

			// Records where the previously shown type lands in the new fan, so Centerpiece can
			// turn from there.
			if (R == OldRelationship && OldRelationship != Relationship) {
				FollowAngle = AngleInc * AngleInd;
			}

			// The template is active while it is copied so the copies are active; it is turned off
			// again after the loop.
			GameObject Temp = Instantiate(Pointer);
			Temp.transform.parent = Centerpiece.transform;
			Temp.transform.localPosition = new Vector3(0, 0, 0);
			Temp.transform.localRotation = Quaternion.Euler(0, AngleInc * AngleInd, 0);
			Temp.transform.localScale = new Vector3(1, 1, 1);
			Temp.name = R;

			if (R == Relationship) {
				FadePointer = Temp;
			}

			for (int i = 0; i < Temp.transform.childCount; i++) {
				if (Temp.transform.GetChild(i).name == "Name") {
					GameObject TT = Temp.transform.GetChild(i).gameObject;

					TextMesh TM = TT.GetComponent<TextMesh>();
					TM.text = R;

					Identity IDN = TT.AddComponent<Identity>();
					IDN.Name = R;

					ChangeRelInteraction CRI = TT.AddComponent<ChangeRelInteraction>();
					CRI.Relationship = R;
					CRI.Name = "View";
				}
				if (Temp.transform.GetChild(i).name == "Target") {
					GameObject TT = Temp.transform.GetChild(i).gameObject;

					Identity IDN = TT.AddComponent<Identity>();
					IDN.Name = R;

					ChangeRelInteraction CRI = TT.AddComponent<ChangeRelInteraction>();
					CRI.Relationship = R;
					CRI.Name = "View";
				}
			}
		}
		// FollowAngle is 0 when the old type is absent or unchanged. Otherwise a one-second turn
		// starts from the current rotation offset by -FollowAngle.
		if (FollowAngle != 0) {
			Timing = Time.time;
			ToAngle = Centerpiece.transform.localRotation;
			FromAngle = Quaternion.Euler(new Vector3(0, -FollowAngle, 0) + ToAngle.eulerAngles);
		} else {
			Destroy(FadePointer);
			FadePointer = null;
		}

		AngleAlpha AA = Centerpiece.GetComponent<AngleAlpha>();
		AA.Reload();

		Pointer.SetActive(false);

		OldID = ActiveID;

		// First focus: renderers are switched directly, which needs a Renderer on every object,
		// and unrelated items also lose their collider.
		if (!Transition) {
			foreach (KeyValuePair<int, GameObject> KV in ObjectList) {
				if (!FinalList.Contains(KV.Key)) {
					KV.Value.GetComponent<Renderer>().enabled = false; // Make sure everything invisible is turned off basically

					if (KV.Value.GetComponent<Collider>() != null) {
						KV.Value.GetComponent<Collider>().enabled = false;
					}
				} else {
					KV.Value.GetComponent<Renderer>().enabled = true;
				}
			}

			Transition = true;

		} else {

			// Just one refocus here, fade in new and fade previous out

			// Going to short cut this out a bit if needed. if an enormous amount items then: (Exceptions.Count == 0)

			FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();

			// With no exceptions yet, Centerpiece and the kept items become exceptions, the others
			// are deactivated, and everything else is faded at once with a default alpha of 0.
			// Otherwise items are faded out or in one by one.
			if (FS.Exceptions.Count == 0) {
				FS.ExceptAll(Centerpiece);

				foreach (KeyValuePair<int, GameObject> KV in ObjectList) {
					if (FinalList.Contains(KV.Key)) {
						KV.Value.SetActive(true);
						KV.Value.GetComponent<Renderer>().enabled = true;

						if (KV.Value.GetComponent<Collider>() != null) {
							KV.Value.GetComponent<Collider>().enabled = true;
						}
						FS.Exceptions.Add(KV.Value);
					} else {
						KV.Value.SetActive(false);
						if (KV.Value.GetComponent<Collider>() != null) {
							KV.Value.GetComponent<Collider>().enabled = false;
						}
					}
				}

				FS.DefaultAlpha = 0;
				FS.AllBut(true); // Be sure it's all complete
			} else {
				foreach (KeyValuePair<int, GameObject> KV in ObjectList) {
					if (!FinalList.Contains(KV.Key)) {
						FS.FadeItem(KV.Value, 0, true, false, 250);

						if (KV.Value.GetComponent<Collider>() != null) {
							KV.Value.GetComponent<Collider>().enabled = false;
						}
					} else {
						KV.Value.SetActive(true);
						FS.UnFadeItem(KV.Value, true);

						if (KV.Value.GetComponent<Collider>() != null) {
							KV.Value.GetComponent<Collider>().enabled = true;
						}
					}
				}
			}
		}

		ActiveID = ID;
		TransitionTime = Time.time;
	}

	/// <summary>
	/// Draws only after a successful focus that found at least one relationship type, since RelID
	/// indexes RelationshipList.
	/// </summary>
	private void OnGUI() {
		if (ActiveID == -1) {
			return;
		}

		if (RelationshipList == null) { return; }
		if (RelationshipList.Count == 0) { return; }

		if (Skin != null) {
			GUI.skin = Skin;
		}

		GUI.Label(new Rect(20, Screen.height - 60, Screen.width - 40, 30), FocusedName);


		// -- Rel GUI
		GUI.Label(new Rect(20, Screen.height - 50, Screen.width - 40, 50), RelationshipList[RelID]);
		bool Reload = false;

		if (RelationshipList.Count > 1) {

		}

		if (Reload) {
			FocusOn(ActiveID, RelationshipList[RelID]);
		}

	}

	/// <summary>
	/// Recursive. Only an exact 0 destroys the object. TextMesh objects get their color changed,
	/// and other renderers get their material's _TintColor changed.
	/// </summary>
	private void FadeObject(GameObject G, float Amnt) {
		if (Amnt == 0) {
			Destroy(G);
			return;
		}

		if (G.GetComponent<Renderer>() != null) {
			TextMesh TT= G.GetComponent<TextMesh>();
			if (TT != null) {
				TT.color = new Color(0, 1, 0, Amnt);
			}
			else {
				G.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(0, 1, 0, Amnt));
			}
		}

		for(int i=0;i<G.transform.childCount;i++) {
			FadeObject(G.transform.GetChild(i).gameObject, Amnt);
		}
	}

	GameObject FadePointer;
	int RelID = 0;
	List<string> RelationshipList;

	void Update() {
		// Smoothstep slerp over one second, then it snaps to ToAngle and stops. FadePointer fades
		// from 1 toward 0 over the same second.
		if (Timing > -1) {
			float Elapsed = Time.time - Timing;
			if (Elapsed > 1) {
				Timing = -1;
				Centerpiece.transform.localRotation = ToAngle;
			} else {
				Centerpiece.transform.localRotation = Quaternion.Slerp(FromAngle, ToAngle, Mathf.SmoothStep(0, 1, Elapsed));
			}

			FadeObject(FadePointer, 1 - Elapsed);


		}

		// Runs for one second after each FocusOn and clamps Elapsed to 1 when it ends.
		if (TransitionTime > -1) {
			float Elapsed = Time.time - TransitionTime;
			if (Elapsed > 1) {
				TransitionTime = -1;
				Elapsed = 1;
			}
			float T = Mathf.SmoothStep(0, 1, Elapsed);

			// Not Being Used At All

			Vector3 MovepointOrigin = new Vector3(0, 1 - T, 0);

			bool IncludeOld = true;
		}
	}

	string FocusedName = string.Empty;
	float TransitionTime = -1;

	Quaternion FromAngle;
	Quaternion ToAngle;
}
