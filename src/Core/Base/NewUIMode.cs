/*
 * Drives the panel shown for one selected asset, switching through ChangeUIMode between a Values
 * list, a Relationships walker and an Actions list. In Values mode it gathers SharedVariable
 * components from the asset, its parts and its forward "Model" targets. It classifies them by
 * server property type, turns them into MeasurementPoint rows, removes duplicates and clones
 * templates under ScrollRegion, grouping rows into collapsible sections registered with a
 * UIVerticalManager. UpRelationship and DownRelationship walk backward or forward RelatedTo links.
 * They either jump straight to a target or fill the shared PopupListMenu, whose click handlers
 * read MoveRelDir and finally call ChangeSelection. ChangeSelection destroys this panel and
 * selects the new asset. Update pushes bound property text into labels every frame and flips
 * VisibleItem flags from watched properties.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

public class NewUIMode : MonoBehaviour {
	/// <summary>
	/// Static, so the last relationship chosen outlives this panel, which ChangeSelection destroys
	/// on every jump; holding Shift in Up/DownRelationship narrows the choice to it when the asset
	/// still has it.
	/// </summary>
	private static string PreviousRelationship = "Location";
	/// <summary>
	/// The asset being shown; ChangeUIMode, UpRelationship and DownRelationship do nothing while it
	/// is null.
	/// </summary>
	public Identity Ident;
	/// <summary>
	/// The three mode panels; each mode activates its own one and deactivates the other two.
	/// </summary>
	public GameObject RelList;
	public GameObject Values;
	public GameObject Actions;
	/// <summary>
	/// Its direct children are indexed by upper-cased name into TemplateSet on the first
	/// ChangeUIMode call, so child names must differ ignoring case or Dictionary.Add throws.
	/// </summary>
	public RectTransform Templates;
	/// <summary>
	/// The Values flag is cleared by ChangeSelection; the Actions flag is reset before every
	/// Actions build, so that list is rebuilt each time.
	/// </summary>
	private bool InitialisedRels;
	private bool InitialisedValues;
	private bool InitialisedActions;
	/// <summary>
	/// Anchor for the filter popups; each filter row built in Actions mode overwrites it, so every
	/// filter popup opens beside the last filter row created.
	/// </summary>
	private GameObject TagPopup;
	private GameObject RelPopup;
	/// <summary>
	/// Anchor for the walker popups; a negative x scale means it is mirrored, and the popup then
	/// opens on its left side.
	/// </summary>
	public GameObject UpDownPopup;
	/// <summary>
	/// One shared popup: every opener clears Items and replaces ClickHandler, so only the most
	/// recent opener receives the click.
	/// </summary>
	public PopupListMenu ListMenu;

	/// <summary>
	/// Sort key for the variables collected in Values mode, pairing each SharedVariable with what
	/// the server reports about it.
	/// </summary>
	public class PropertyType : System.IComparable<PropertyType> { 
		/// <summary>
		/// Declaration order is the sort order: CompareTo puts all Measurement entries first and
		/// Text last.
		/// </summary>
		public enum PropType { Measurement = 0, Enum, Digital, Lookup, Other, Special, Text }
		public PropType Type;
		public string Name;
		public string Origin;
		public string Group;
		public int ID;
		public SharedVariable SharedVar;

		public PropertyType() {
		}

		/// <summary>
		/// Orders by Type, then by Name. Example: Measurement "Flow" against Enum "Alpha" gives -1
		/// because Measurement is 0. When this Name is null the string call throws and the catch
		/// returns -1, placing it first among its type.
		/// </summary>
		public int CompareTo(PropertyType Other) {
			int Val = 0;
			Val = this.Type.CompareTo(Other.Type);
			if (Val != 0) {
				return Val;
			}
				try {
					Val = this.Name.CompareTo(Other.Name);
				} catch {
					return -1;
				}
			return Val;
		}
	}

	/// <summary>
	/// Rebuilt on each Values build, one entry per collected variable.
	/// </summary>
	List<PropertyType> PropTypes = new List<PropertyType>();

	/// <summary>
	/// Upper-cased template name to template object; rows look up their type string here, so a type
	/// is only drawn when a matching template child exists.
	/// </summary>
	private Dictionary<string, GameObject> TemplateSet = new Dictionary<string, GameObject>();

	/// <summary>
	/// Record of one built property row: asset ID, display name, type string and the row object.
	/// </summary>
	private class PropertyObject {
		public string Name;
		public string Type;
		public int ID;
		public GameObject Base;

		public PropertyObject(int id, string name, string type, GameObject bas) {
			this.Name = name;
			this.ID = id;
			this.Type = type;
			this.Base = bas;
		}
	}

	/// <summary>
	/// Gains one entry per property row built in Values mode.
	/// </summary>
	private List<PropertyObject> POb = new List<PropertyObject>();

	[System.Serializable]
	public class PropLinks {
		public SharedProperty P;
		public SharedVariable V;
		public Text T;
		public string Name;
		public GameObject G;

		/// <summary>
		/// G is read from Pro, so Pro must not be null. The cast to SharedVariable throws for other
		/// property kinds; the empty catch then leaves V null and Assign falls back to the raw
		/// value.
		/// </summary>
		public PropLinks(SharedProperty Pro, Text Txt, string name) {
			this.P = Pro;
			this.T = Txt;
			this.G = Pro.gameObject;
			this.Name = name;
			try {
				V = (SharedVariable)this.P;
			} catch {

			}
		}

		/// <summary>
		/// Prefers the variable's formatted AsString; otherwise writes the raw Value, and shows
		/// "..." when that throws, for instance on a null Value.
		/// </summary>
		public void Assign() {
			if (V != null) {
				T.text = V.AsString();
			} else {
				try {
					T.text = this.P.Value.ToString();
				} catch {
					T.text = "...";
				}
			}
		}

	}

	/// <summary>
	/// Keys of the form "source:propID:kind" for live rows. Dictionary.Add throws on a repeat key,
	/// which the builders catch and log as a conflicting binding. Cleared at the start of every
	/// Values switch.
	/// </summary>
	private Dictionary<string, SharedVariable> VariableNames = new Dictionary<string, SharedVariable>();
	/// <summary>
	/// Receives the keys of live status, state, enum and lookup rows; measurement keys are not
	/// added.
	/// </summary>
	private List<string> DontAnimate = new List<string>();

	/// <summary>
	/// A row whose height is captured from sizeDelta.y at construction; when Watch is set, Update
	/// shows the row only while Watch's value is exactly "1".
	/// </summary>
	private class VisibleItem {
		public GameObject G;
		public bool Visible;
		public float Height;
		public SharedProperty Watch;

		public VisibleItem(GameObject GO, bool Vis, SharedProperty W = null) {
			this.Visible = Vis;
			this.G = GO;
			RectTransform RW = G.GetComponent<RectTransform>();
			this.Height = RW.sizeDelta.y;
			this.Watch = W;
		}
	}

	public List<PropLinks> PropertiesToUpdate = new List<PropLinks>();

	/// <summary>
	/// Refreshes bound labels first, then visibility. Any watched value other than "1", including
	/// "^", hides the row, and RefreshVisible runs only when at least one flag changed this frame.
	/// </summary>
	void Update() {
		if (this.PropertiesToUpdate != null && this.PropertiesToUpdate.Count > 0) {
			this.UpdateProperties();
		}

		bool Updated = false;
		List<VisibleItem> Items = VisibleItems;
		foreach (VisibleItem L in Items) {
			if (L.Watch != null) {
				if (L.Watch.Value == "1") {
					if (L.Visible == false) {
						L.Visible = true;
						Updated = true;
					}
				} else {
					if (L.Visible == true) {
						L.Visible = false;
						Updated = true;
					}
				}
			}
		}
		if (Updated) {
			RefreshVisible();
		}
	}

	/// <summary>
	/// Calls Assign on each binding; this runs every frame while the list has entries.
	/// </summary>
	private void UpdateProperties() {
		foreach (PropLinks L in this.PropertiesToUpdate) {
			L.Assign();
		}
	}

	/// <summary>
	/// Matches by reference on the bound property, not by name.
	/// </summary>
	private bool PropertyExists(SharedProperty nP) {
		if (this.PropertiesToUpdate.Find(x => x.P == nP) != null) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Depth-first, pre-order search that tests Parent itself before its children and returns the
	/// first match, or null. Unlike GetTemplateObject it can return a deep descendant of an early
	/// child before a direct child of a later one.
	/// </summary>
	public static GameObject FindAssetNamed(string Name, GameObject Parent) {
		if (Parent.name == Name) {
			return Parent;
		} else {
			for (int i = 0; i < Parent.transform.childCount; i++) {
				GameObject Temp = FindAssetNamed(Name, Parent.transform.GetChild(i).gameObject);
				if (Temp != null) {
					return Temp;
				}
			}
		}
		return null;
	}

	private void LoadPropertiesFromChildren(GameObject GO) {
		Identity Foc = GO.GetComponent<Identity>();
		if (Foc != null) {
		}
	}

	/// <summary>
	/// Cleared at the start of every mode switch and refilled by the Values build.
	/// </summary>
	private List<VisibleItem> VisibleItems = new List<VisibleItem>();

	private void RefreshVisible() {
	}

	/// <summary>
	/// Second step of the "Via" popup: s is a relationship name. It lists the selected object's
	/// targets over that relationship in the direction stored in MoveRelDir ("up" means backward
	/// links, "down" forward). Any entry containing "cancel", in any case, is ignored.
	/// </summary>
	void RelListClicked(int i, string s) {
		if (!s.ToLower().Contains("cancel")) {
			Debug.Log("Listing assets under relationship " + s);
			ListMenu.Items.Clear();
			GameObject ChosenOne = null;
			// Links are read from the mouse UI's current selection, not from Ident.
			RelatedTo[] Rels = VEMouseUI.GetSelectedObject().GetComponents<RelatedTo>();
			foreach (RelatedTo R in Rels) {
				if (R.Relationship == s) {
					if (MoveRelDir == "up" && !R.Forwards) {
						ListMenu.Items.Add(R.Target.GetComponent<Identity>().Name);
						ChosenOne = R.Target;
					}
					if (MoveRelDir == "down" && R.Forwards) {
						ListMenu.Items.Add(R.Target.GetComponent<Identity>().Name);
						ChosenOne = R.Target;
					}
				}
			}
			// Remembered so that holding Shift next time narrows the walker straight to this
			// relationship.
			PreviousRelationship = s;

			// Each matching link adds one item, so with a single item ChosenOne is that target and
			// the popup is skipped.
			if (this.ListMenu.Items.Count == 1) {
				ChangeSelection(ChosenOne);
				return;
			}

			PopupListMenu.AppearOnSide Appear = PopupListMenu.AppearOnSide.right;
			if (UpDownPopup.transform.localScale.x < 0) {
				Appear = PopupListMenu.AppearOnSide.left;
			}
			// The next popup resolves a click by asset name through RelItemClicked.
			this.ListMenu.ClickHandler = RelItemClicked;
			this.ListMenu.Items.Sort();
			this.ListMenu.PopupAt(10, 10, Appear, UpDownPopup, "Change To", '^');
		}
	}

	/// <summary>
	/// Order matters: it notifies the SelectedBehaviour components on both the shown asset and the
	/// current selection, then destroys this panel, deselects, tells the collaboration group when
	/// broadcasting, clears the Values flag and selects the new asset. Unity defers Destroy until
	/// the end of the frame, so the lines after it still run on this instance. G must be a live
	/// object.
	/// </summary>
	private void ChangeSelection(GameObject G) {
		Identity ToChange = G.GetComponent<Identity>();
		if (Ident != null) {
			SelectedBehaviour[] Behaviours = Ident.GetComponents<SelectedBehaviour>();
			foreach (SelectedBehaviour B in Behaviours) {
				B.AssetUnselected();
			}
		}
		if (VEMouseUI.Instance.GetSelection() != null) {
			SelectedBehaviour[] Behaviours = VEMouseUI.Instance.GetSelection().GetComponents<SelectedBehaviour>();
			foreach (SelectedBehaviour B in Behaviours) {
				B.AssetUnselected();
			}
		}
		Destroy(gameObject);
		VEMouseUI.Instance.Deselect();
		if (CollabConnection.Instance.IsBroadcasting) {
			CollabConnection.Instance.BroadcastToGroup("CLOSESELECTED^0");
			CollabConnection.Instance.BroadcastToGroup("CLOSESELECTED^0");
		}
		InitialisedValues = false;
		VEMouseUI.Instance.SetSelectedAsset(ToChange, "Default", true);
		this.Ident = ToChange;

	}

	/// <summary>
	/// Walks backward links (Forwards false). No links returns; exactly one link jumps to it.
	/// Otherwise Shift can narrow to the remembered relationship. One remaining relationship lists
	/// its targets under "Change To", and several list the relationship names under "Via". Example:
	/// Location to A, Location to B and Feeds to C give RelCount 3 and names [Location, Feeds], so
	/// a "Via" popup appears; with Shift held and "Location" remembered, the popup offers A and B.
	/// </summary>
	public void UpRelationship() {
		if (Ident != null) {
			// Ident only gates the call; the links come from the mouse UI's selected object.
			RelatedTo[] Rels = VEMouseUI.GetSelectedObject().GetComponents<RelatedTo>();
			if (Rels.Length == 0) {
				return;
			}
			int RelCount = 0;
			GameObject Destination = null;
			List<string> Relationships = new List<string>();
			foreach (RelatedTo R in Rels) {
				if (!R.Forwards) {
					RelCount++;
					// Keeps the last backward target; it is only used when RelCount is 1, when it
					// is the only one.
					Destination = R.Target;
					if (!Relationships.Contains(R.Relationship)) {
						Relationships.Add(R.Relationship);
					}
				}
			}
			if (RelCount == 0) {
				return;
			} else if (RelCount == 1) {
				ChangeSelection(Destination);
				return;
			}
			// With Shift held, the remembered relationship replaces the whole list when the asset
			// has it; otherwise the list is left unchanged.
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
				foreach (string S in Relationships) {
					if (S == PreviousRelationship) {
						Relationships.Clear();
						Relationships.Add(PreviousRelationship);
						break;
					}
				}
			}
			PopupListMenu.AppearOnSide Appear = PopupListMenu.AppearOnSide.right;
			if (UpDownPopup.transform.localScale.x < 0) {
				Appear = PopupListMenu.AppearOnSide.left;
			}
			if (Relationships.Count == 1) {
				// Here the remembered relationship is updated only when a single relationship
				// remains, while DownRelationship updates it on both branches.
				PreviousRelationship = Relationships[0];
				this.ListMenu.Items.Clear();
				GameObject ChosenOne = null;
				foreach (RelatedTo R in Rels) {
					if (!R.Forwards) {
						if (R.Relationship == Relationships[0]) {
							this.ListMenu.Items.Add(R.Target.GetComponent<Identity>().Name);
							ChosenOne = R.Target;
						}
					}
				}
				this.ListMenu.ClickHandler = RelItemClicked;
				this.ListMenu.Items.Sort();
				// Reached when Shift narrowed the list to a relationship with one target. Example:
				// Location to A and Feeds to C, with Shift and "Location" remembered, jumps
				// straight to A.
				if (ListMenu.Items.Count == 1) {
					ChangeSelection(ChosenOne);
					return;
				}
				this.ListMenu.PopupAt(10, 10, Appear, UpDownPopup, "Change To", '^');
				// Set after the popup opens; the handlers read it only when an item is clicked
				// later.
				MoveRelDir = "up";
			} else {
				ListMenu.Items.Clear();
				foreach (string S in Relationships) {
					ListMenu.Items.Add(S);
				}
				// Choosing a relationship name leads to RelListClicked, which shows that
				// relationship's targets.
				this.ListMenu.ClickHandler = RelListClicked;
				this.ListMenu.Items.Sort();
				this.ListMenu.PopupAt(10, 10, Appear, UpDownPopup, "Via", '#');
				MoveRelDir = "up";
			}
		}
	}

	/// <summary>
	/// Mirror of UpRelationship over forward links (Forwards true), with MoveRelDir set to "down"
	/// so the popup handlers follow forward links.
	/// </summary>
	public void DownRelationship() {
		if (Ident != null) {
			RelatedTo[] Rels = VEMouseUI.GetSelectedObject().GetComponents<RelatedTo>();
			if (Rels.Length == 0) {
				return;
			}
			int RelCount = 0;
			GameObject Destination = null;
			List<string> Relationships = new List<string>();
			foreach (RelatedTo R in Rels) {
				if (R.Forwards) {
					RelCount++;
					// Keeps the last forward target; it is used only when RelCount is 1.
					Destination = R.Target;
					if (!Relationships.Contains(R.Relationship)) {
						Relationships.Add(R.Relationship);
					}
				}
			}
			if (RelCount == 0) {
				return;
			} else if (RelCount == 1) {
				ChangeSelection(Destination);
				return;
			}
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
				foreach (string S in Relationships) {
					if (S == PreviousRelationship) {
						Relationships.Clear();
						Relationships.Add(PreviousRelationship);
						break;
					}
				}
			}
			// RelCount is at least 2 here, so the list is never empty; the first name is stored
			// even when several remain for the "Via" popup.
			PreviousRelationship = Relationships[0];
			PopupListMenu.AppearOnSide Appear = PopupListMenu.AppearOnSide.right;
			if (UpDownPopup.transform.localScale.x < 0) {
				Appear = PopupListMenu.AppearOnSide.left;
			}
			if (Relationships.Count == 1) {
				this.ListMenu.Items.Clear();
				GameObject ChosenOne = null;
				foreach (RelatedTo R in Rels) {
					if (R.Forwards) {
						if (R.Relationship == Relationships[0]) {
							this.ListMenu.Items.Add(R.Target.GetComponent<Identity>().Name);
							ChosenOne = R.Target;
						}
					}
				}
				this.ListMenu.ClickHandler = RelItemClicked;
				this.ListMenu.Items.Sort();
				if (ListMenu.Items.Count == 1) {
					ChangeSelection(ChosenOne);
					return;
				}
				this.ListMenu.PopupAt(10, 10, Appear, UpDownPopup, "Change To", '^');
				MoveRelDir = "down";
			} else {
				ListMenu.Items.Clear();
				foreach (string S in Relationships) {
					ListMenu.Items.Add(S);
				}
				this.ListMenu.ClickHandler = RelListClicked;
				this.ListMenu.Items.Sort();
				this.ListMenu.PopupAt(10, 10, Appear, UpDownPopup, "Via", '#');
				MoveRelDir = "down";
			}
		}
	}

	/// <summary>
	/// Finds the first link in the MoveRelDir direction whose target's Identity name equals s and
	/// selects it. Two targets with the same name both appear in the list, but either entry selects
	/// the first of them.
	/// </summary>
	void RelItemClicked(int i, string s) {
		if (!s.ToLower().Contains("cancel")) {
			Debug.Log("Searching for items named " + s);
			RelatedTo[] Rels = VEMouseUI.GetSelectedObject().GetComponents<RelatedTo>();
			foreach (RelatedTo R in Rels) {
				if (MoveRelDir == "up" && !R.Forwards) {
					if (R.Target.GetComponent<Identity>().Name == s) {
						ChangeSelection(R.Target);
						return;


					}
				}
				if (MoveRelDir == "down" && R.Forwards) {
					if (R.Target.GetComponent<Identity>().Name == s) {
						ChangeSelection(R.Target);
						return;
					}
				}
			}

		}
		return;
	}

	/// <summary>
	/// Runs a script that shows only assets carrying the chosen tag. SecurityElement.Escape turns
	/// XML specials into entities, so a tag such as A&amp;B becomes A&amp;amp;B and quotes cannot
	/// end the attribute early.
	/// </summary>
	void FilterListClicked(int i, string s) {
		if (!s.ToLower().Contains("cancel")) {
			Debug.Log("Filtering by " + s);
			ScriptSystem2.Run(null, "<script><showonlytagged tag=\"" + System.Security.SecurityElement.Escape(s) + "\" mode=\"fade\"/></script>", string.Empty);
		}
	}

	/// <summary>
	/// Runs a script showing assets related to the selected asset through the chosen relationship,
	/// in the direction RelDir that the opening FilterByRelationship variant set.
	/// </summary>
	void FilterRelClicked(int i, string s) {
		if (!s.ToLower().Contains("cancel")) {
			ScriptSystem2.Run(null, "<script><showonlyrelated asset=\"" + VEMouseUI.GetSelectedObject().GetComponent<Identity>().ARDIID + "\" rel=\"" + System.Security.SecurityElement.Escape(s) + "\" dir=\"" + RelDir + "\"/></script>", string.Empty);
		}
	}

	/// <summary>
	/// Requires a Tagged component on Ident; Actions mode only adds this button when one exists.
	/// Tags are listed in their stored order, without sorting.
	/// </summary>
	private void FilterByTag() {
		this.ListMenu.Items.Clear();
		Tagged ST = Ident.GetComponent<Tagged>();
		foreach (string S in ST.Tags) {
			this.ListMenu.Items.Add(S);
		}
		this.ListMenu.ClickHandler = FilterListClicked;
		this.ListMenu.PopupAt(10, 10, PopupListMenu.AppearOnSide.right, TagPopup, "Select A Type", '#');
	}

	/// <summary>
	/// "both", "up" or "down", set by the filter opener and read by FilterRelClicked; MoveRelDir
	/// plays the same role for the walker handlers.
	/// </summary>
	private string RelDir = "both";
	private string MoveRelDir = "up";

	/// <summary>
	/// Lists each relationship name once, in component order, taking both directions; Rule only
	/// tracks names already added.
	/// </summary>
	private void FilterByRelationship() {
		RelDir = "both";
		this.ListMenu.Items.Clear();
		RelatedTo[] Rels = Ident.GetComponents<RelatedTo>();
		List<string> Rule = new List<string>();
		foreach (RelatedTo R in Rels) {
			if (!Rule.Contains(R.Relationship)) {
				Rule.Add(R.Relationship);
				ListMenu.Items.Add(R.Relationship);
			}
		}
		ListMenu.ClickHandler = FilterRelClicked;
		this.ListMenu.PopupAt(10, 10, PopupListMenu.AppearOnSide.right, TagPopup, "Select A Relationship", '#');
	}
	/// <summary>
	/// As FilterByRelationship, but skips forward links, so only backward relationships are
	/// offered.
	/// </summary>
	private void FilterByRelationshipUp() {
		RelDir = "up";
		this.ListMenu.Items.Clear();
		RelatedTo[] Rels = Ident.GetComponents<RelatedTo>();
		List<string> Rule = new List<string>();
		foreach (RelatedTo R in Rels) {
			if (R.Forwards) {
				continue;
			}
			if (!Rule.Contains(R.Relationship)) {
				Rule.Add(R.Relationship);
				ListMenu.Items.Add(R.Relationship);
			}
		}
		ListMenu.ClickHandler = FilterRelClicked;
		this.ListMenu.PopupAt(10, 10, PopupListMenu.AppearOnSide.right, TagPopup, "Select A Relationship", '#');
	}
	/// <summary>
	/// As FilterByRelationship, but skips backward links, so only forward relationships are
	/// offered.
	/// </summary>
	private void FilterByRelationshipDown() {
		RelDir = "down";
		this.ListMenu.Items.Clear();
		RelatedTo[] Rels = Ident.GetComponents<RelatedTo>();
		List<string> Rule = new List<string>();
		foreach (RelatedTo R in Rels) {
			if (!R.Forwards) {
				continue;
			}
			if (!Rule.Contains(R.Relationship)) {
				Rule.Add(R.Relationship);
				ListMenu.Items.Add(R.Relationship);
			}
		}
		ListMenu.ClickHandler = FilterRelClicked;
		this.ListMenu.PopupAt(10, 10, PopupListMenu.AppearOnSide.right, TagPopup, "Select A Relationship", '#');
	}

	/// <summary>
	/// Checks every direct child before descending, so a shallow match beats a deeper one. It never
	/// matches Base itself and returns null when nothing matches; the callers use the result
	/// directly, so every template must contain the names they ask for.
	/// </summary>
	private GameObject GetTemplateObject(GameObject Base, string Name) {
		for (int i = 0; i < Base.transform.childCount; i++) {
			GameObject Obj = Base.transform.GetChild(i).gameObject;
			if (Obj.name == Name) {
				return Obj;
			}
		}
		for (int i = 0; i < Base.transform.childCount; i++) {
			GameObject Obj = Base.transform.GetChild(i).gameObject;
			GameObject Tester = GetTemplateObject(Obj, Name);
			if (Tester != null) {
				return Tester;
			}
		}
		return null;
	}

	/// <summary>
	/// Mode dispatcher for "Dashboard", "Close", "Values", "Relationships" and "Actions"; the
	/// checks are separate ifs tested in turn against S.
	/// </summary>
	public void ChangeUIMode(string S) {
		if (Ident == null) {
			return;
		}
		// TemplateSet is filled only once per panel, on the first call.
		if (this.TemplateSet.Count == 0) {
			for (int i = 0; i < this.Templates.transform.childCount; i++) {
				GameObject Child = this.Templates.transform.GetChild(i).gameObject;
				this.TemplateSet.Add(Child.name.ToUpper(), Child);
			}
		}
		// Opens the asset's web dashboard through the server's signed URL and returns before any
		// panel change.
		if (S == "Dashboard") {
			ARDIServer AServ = DataCore.GetCore().GetComponent<ARDIServer>();
			Application.OpenURL("http://" + AServ.Sign(AServ.WebURL + "/dashboard/" + this.Ident.ARDIID));
			return;
		}
		// Same teardown as ChangeSelection without selecting anything new; a running scenario is
		// told "ClosePressed" first.
		if (S == "Close") {
			if (Scenario.Instance != null) {
				Scenario.ActionComplete("ClosePressed");
			}
			if (this.Ident != null) {
				SelectedBehaviour[] Behaviours = Ident.GetComponents<SelectedBehaviour>();
				foreach (SelectedBehaviour B in Behaviours) {
					B.AssetUnselected();
				}
			}
			if (VEMouseUI.Instance.GetSelection() != null) {
				SelectedBehaviour[] Behaviours = VEMouseUI.Instance.GetSelection().GetComponents<SelectedBehaviour>();
				foreach (SelectedBehaviour B in Behaviours) {
					B.AssetUnselected();
				}
			}
			Destroy(this.gameObject);
			VEMouseUI.Instance.Deselect();
			if (CollabConnection.Instance.IsBroadcasting) {
				CollabConnection.Instance.BroadcastToGroup("CLOSESELECTED^0");
				CollabConnection.Instance.BroadcastToGroup("CLOSESELECTED^0");
			}
		}
		// Shows the Values panel and closes relationship details, then builds the rows only when
		// the Values flag is clear.
		if (S == "Values") {
			VariableNames.Clear();
			VisibleItems.Clear();
			Actions.SetActive(false);
			RelList.SetActive(false);
			Values.SetActive(true);
			RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
			RD.Close(true);
			if (!InitialisedValues) {
				float yspace = 0;
				bool SinglePointMoved = true;
				// For each OpenChildren component, the single SinglePoint template becomes a "Look
				// Inside" link with URL "#Look Inside"; repeats reconfigure the same object, so
				// several components still give one row.
				OpenChildren[] OC = this.Ident.gameObject.GetComponents<OpenChildren>();
				foreach (OpenChildren Thing in OC) {
					GameObject Single = FindAssetNamed("SinglePoint", Values);
					Single.SetActive(true);
					GameObject Item = FindAssetNamed("PointName", Single);
					Text ItemText = Item.GetComponent<Text>();
					ItemText.text = "Look Inside";
					SinglePointMoved = false;
					URLButton Urb = Item.GetComponent<URLButton>();
					Urb.URL = "#Look Inside";
					Urb.Origin = this.Ident.gameObject;
					Item = FindAssetNamed("PointValue", Single);
					ItemText = Item.GetComponent<Text>();
					ItemText.text = string.Empty;
					Debug.LogError("Focused Asset Contains A Single Point!");
				}
				int NumberHere = 0;
				ARDIServer Server = DataCore.GetCore().GetComponent<ARDIServer>();
				if (Server == null) {
					Server = DataCore.GetCore().GetComponent<ARDIServer>();
				}
				GameObject AlarmTemplate = FindAssetNamed("Alarm", Values);
				GameObject SinglePointTemplate = FindAssetNamed("SinglePoint", Values);

				// Gathers variables: the asset's own first, then those on its parts, then those on
				// forward "Model" targets.
				List<SharedVariable> SharedProperties = new List<SharedVariable>();
				SharedVariable[] SPProps = this.Ident.gameObject.GetComponents<SharedVariable>();
				foreach (SharedVariable SP in SPProps) {
					SharedProperties.Add(SP);
				}
				GameObject[] Parts = ShaderHistory.FindParts(this.Ident.gameObject, true);
				foreach (GameObject Part in Parts) {
					if (Part != this.Ident.gameObject) {
						SPProps = Part.GetComponents<SharedVariable>();
						foreach (SharedVariable SP in SPProps) {
							bool AlreadyListed = false;
							// Matches by Name, so the first variable with a name wins and the
							// asset's own variables take precedence over same-named ones on parts.
							// Model-target variables are appended without this check.
							foreach (SharedVariable SP2 in SharedProperties) {
								if (SP2.Name == SP.Name) {
									AlreadyListed = true;
									break;
								}
							}
							if (!AlreadyListed) {
								SharedProperties.Add(SP);
							}
						}
					}
				}
				RelatedTo[] Rels = this.Ident.gameObject.GetComponents<RelatedTo>();
				foreach (RelatedTo R in Rels) {
					if (R.Relationship == "Model") {
						if (R.Forwards) {
							SPProps = R.Target.gameObject.GetComponents<SharedVariable>();
							foreach (SharedVariable SP in SPProps) {
								SharedProperties.Add(SP);
							}
						}
					}
				}
				// Looks each variable up by name on the server. Server types map to PropType, with
				// unknown types becoming Other; a name the server lacks becomes Special with the
				// asset ID as Origin. Example: "STATUS" becomes Digital, which is renamed back to
				// "STATUS" below to match its template key.
				this.PropTypes.Clear();
				for (int i = 0; i < SharedProperties.Count; i++) {
					PropertyType P = new PropertyType();
					P.SharedVar = SharedProperties[i];
					ARDIServer.Prop Prop = Server.GetPropertyFromName(SharedProperties[i].Name);
					if (Prop != null) {
						P.ID = Prop.ID;
						P.Name = Prop.Name;
						P.Group = Prop.Group;

						switch (Prop.Type) {
							case "MEASUREMENT":
								P.Type = PropertyType.PropType.Measurement;
								break;
							case "ENUM":
								P.Type = PropertyType.PropType.Enum;
								break;
							case "STATUS":
								P.Type = PropertyType.PropType.Digital;
								break;
							case "LOOKUP":
								P.Type = PropertyType.PropType.Lookup;
								break;
							case "TEXT":
							case "ID":
							case "IPADDRESS":
								P.Type = PropertyType.PropType.Text;
								break;
							default:
								P.Type = PropertyType.PropType.Other;
								break;
						}
					} else {// No Net Property
						// Special entries keep ID 0 and a null Group.
						P = new PropertyType();
						P.Name = SharedProperties[i].Name;
						P.Type = PropertyType.PropType.Special;
						P.Origin = Ident.ARDIID.ToString();
						P.SharedVar = SharedProperties[i];
					}
					this.PropTypes.Add(P);
				}
				this.PropTypes.Sort();
				DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();

				List<MeasurementPoint> Sorter = new List<MeasurementPoint>();
				bool Kickout = false;
				bool Okay = true;
				GameObject Base = this.Ident.gameObject;
				string FloatParent = Base.name;
				PropertyFlowManager PFM = DataCore.GetCore().GetComponent<PropertyFlowManager>();
				// Turns entries into MeasurementPoints. The type string is the upper-cased enum
				// name, and only names with a template continue. Output is set for MEASUREMENT,
				// STATUS, ENUM, LOOKUP and TEXT, so Other and Special entries are dropped here.
				foreach (PropertyType P in this.PropTypes) {
					SharedProperty CurrentProperty = P.SharedVar;
					string VariableType = P.Type.ToString().ToUpper();
					switch (VariableType) {
						case "DIGITAL":
							VariableType = "STATUS";
							break;
					}
					if (CurrentProperty != null) {
						if (this.TemplateSet.ContainsKey(VariableType)) {
							if (VariableType == "TAG") {
								continue;
							}
							bool IsText = false;
							bool Output = false;
							switch (VariableType) {
								case "MEASUREMENT":
								case "STATUS":
								case "STATE":
								case "ENUM":
								case "LOOKUP":
									Output = true;
									break;
								case "TEXT":
								case "ID":
								case "IPADDRESS":
									IsText = true;
									Output = true;
									break;
							}
							if (Output) {
								// Resolves the value's source. It takes the variable's own data
								// address, or else the address of its flow origin. Without one,
								// the source is this asset's ID, or the ID on the origin object
								// when that differs. With one, the row is live and keeps the part
								// before ':'. Example: "123:45" gives Source "123" and Live true.
								SharedProperty ValueOrigin = CurrentProperty;
								string Addr = DSS.GetAddressForProperty(ValueOrigin);
								MeasurementPoint MP = new MeasurementPoint();
								if (Addr == null || Addr == string.Empty) {
									ValueOrigin = PFM.GetOrigin((SharedVariable)CurrentProperty);
									Addr = DSS.GetAddressForProperty(ValueOrigin);
								}
								if (Addr == null || Addr == string.Empty) {
									Addr = Ident.ARDIID.ToString();
									Identity Ident2 = ValueOrigin.gameObject.GetComponent<Identity>();
									if (Ident2 != null && Ident2 != Ident) {
										Addr = Ident2.ARDIID.ToString();
									}
								} else {
									MP.Live = true;
									Addr = Addr.Split(':')[0];
								}
								MP.Type = VariableType;
								MP.Name = CurrentProperty.Name;
								MP.Source = Addr;
								// Source must parse as an integer, or the exception leaves
								// ChangeUIMode. A variable flagged Secondary is classed
								// "secondary" even when it is local.
								if (int.Parse(MP.Source) == this.Ident.ARDIID) {
									MP.Class = "local";
								} else {
									MP.Class = "secondary";
								}
								// Rows without a group stay ungrouped, except text-like ones,
								// which go to "Additional".
								if (P.Group == null) {
									MP.Group = string.Empty;
								} else {
									MP.Group = P.Group;
								}
								if (MP.Group == string.Empty) {
									if (IsText) {
										MP.Group = "Additional";
									}
								}
								MP.Prop = ValueOrigin;
								MP.PropID = P.ID;
								if (((SharedVariable)MP.Prop).Secondary) {
									MP.Class = "secondary";
								}
								Sorter.Add(MP);
							}
						}
					}
				}
				Sorter.Sort();
				if (Sorter.Count > 0) {
					// When the first row after sorting sits in "additional" (any case), every
					// row's group is cleared, so no group headers are made.
					if (Sorter[0].Group.ToLower() == "additional") {
						foreach (MeasurementPoint MP2 in Sorter) {
							MP2.Group = string.Empty;
						}
					}
				}
				if (Sorter.Count > 0) {
					DynamicDataUser DDU = base.gameObject.AddComponent<DynamicDataUser>();
				}
				List<SharedProperty> Proppers = new List<SharedProperty>();
				List<string> Origins = new List<string>();
				// Drops a row whose property was already listed, then one whose data address was
				// already seen. The index steps back after RemoveAt so the next row is not
				// skipped. Example: with [A, B, C] where C shares A's address, C is removed at
				// index 2 and the loop ends with two rows.
				for (int SorterFound = 0; SorterFound < Sorter.Count; SorterFound++) {
					if (Proppers.Contains(Sorter[SorterFound].Prop)) {
						Sorter.RemoveAt(SorterFound);
						SorterFound--;
						continue;
					} else {
						Proppers.Add(Sorter[SorterFound].Prop);
					}
					string Origin = DSS.GetAddressForProperty(Sorter[SorterFound].Prop);
					if (!string.IsNullOrEmpty(Origin)) {
						if (Origins.Contains(Origin)) {
							Sorter.RemoveAt(SorterFound);
							SorterFound--;
						} else {
							Origins.Add(Origin);
						}
					}
				}
				// yPos starts at -12 and moves down by the height of each placed element. Ton
				// stays "local" in this method, so source headers use the SECTION template.
				bool FirstOne = true;
				string Current = string.Empty;
				string Ton = "local";
				string Group = string.Empty;
				CollapsibleSet StartingTemplate = null;
				StartingTemplate = null;
				float yPos = -12;
				// Takes the first child RectTransform named "ScrollRegion"; the code below uses it
				// directly, so the panel must contain one.
				RectTransform[] Rects = GetComponentsInChildren<RectTransform>();
				GameObject ScrollRegion = null;
				foreach (RectTransform Rect in Rects) {
					if (Rect.name == "ScrollRegion") {
						ScrollRegion = Rect.gameObject;
						break;
					}
				}
				UIVerticalManager Manager = GetComponentInChildren<UIVerticalManager>();
				// With any DigitalAlarmResponse on the asset, an "Alerts" collapsible header comes
				// first and each alarm card becomes its child.
				DigitalAlarmResponse[] Alarms = this.Ident.gameObject.GetComponents<DigitalAlarmResponse>();
				int AlarmCount = 0;
				GameObject Collapse = null;
				if (Alarms.Length > 0) {
					Collapse = GameObject.Instantiate(this.TemplateSet["COLLAPSESECTION"]);
					Collapse.transform.SetParent(ScrollRegion.transform);
					Collapse.transform.localScale = new Vector3(1, 1, 1);
					Collapse.transform.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-10, yPos, 0);
					Collapse.name = "Alert Sep.";
					Manager.AddElement(Collapse);
					AdjustToExpansion Adjust = Collapse.GetComponent<AdjustToExpansion>();
					if (Adjust != null) {
						Adjust.ScrollRegion = Adjust.transform.parent.GetComponent<RectTransform>();
					}
					Collapse.SetActive(true);
					Collapse.GetComponentInChildren<Text>().text = "Alerts";
					StartingTemplate = Collapse.GetComponent<CollapsibleSet>();
					StartingTemplate.Manager = Manager;
					this.GetTemplateObject(Collapse, "Text").GetComponent<Text>().text = "Alerts";
					yPos -= 35;
				}
				// Builds one card per alarm with its name and an SSO web link. The state property
				// is found by name: "1" shows the card active, "^" shows it active and unknown,
				// and anything else hides it. The "^" check runs after the else branch, so it
				// overrides the hiding.
				foreach (DigitalAlarmResponse AlarmResponse in Alarms) {
					GameObject AlertCard = GameObject.Instantiate(this.TemplateSet["ALERT"]);
					AlertCard.transform.SetParent(ScrollRegion.transform);
					AlertCard.transform.localScale = new Vector3(1, 1, 1);
					AlertCard.transform.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, yPos, 0);
					AlertCard.name = "Alert " + AlarmResponse.ARDIID;
					Manager.AddElement(AlertCard);
					StartingTemplate.AddChild(AlertCard);
					GameObject Field = GetTemplateObject(AlertCard, "FieldName");
					Text FieldText = Field.GetComponent<Text>();
					FieldText.text = AlarmResponse.AlarmName;
					Server = DataCore.GetCore().GetComponent<ARDIServer>();
					Field = GetTemplateObject(AlertCard, "URLButton");
					URLButton AlertLink = Field.GetComponent<URLButton>();
					AlertLink.URL = "http://" + Server.WebURL + "/alert/" + AlarmResponse.ARDIID;
					AlertLink.UseSSO = true;
					SharedProperty[] AlarmProps = AlarmResponse.gameObject.GetComponents<SharedProperty>();
					SharedProperty AlarmState = null;
					foreach (SharedProperty AlarmProp in AlarmProps) {
						if (AlarmProp.Name == AlarmResponse.Property) {
							AlarmState = AlarmProp;
							break;
						}
					}
					if (AlarmState != null) {
						if (AlarmState.Value == "1") {
							AlertCard.SetActive(true);
							AlertCard.GetComponent<Animator>().SetBool("Active", true);
							AlertCard.GetComponent<Animator>().SetBool("Unknown", false);
						} else {
							AlertCard.SetActive(false);
						}
						if (AlarmState.Value == "^") {
							AlertCard.SetActive(true);
							AlertCard.GetComponent<Animator>().SetBool("Unknown", true);
							AlertCard.GetComponent<Animator>().SetBool("Active", true);
						}
						// When the alarm's data address belongs to this asset, the Origin label is
						// hidden. Otherwise it names the related asset, trying the loaded object,
						// then IDMapping (prefixed "From "), then ReferencedAssets. Parse failures
						// are swallowed by the outer catch.
						string AlarmAddr = DataCore.GetCore().GetComponent<DynamicServerSource>().GetAddressForProperty(AlarmState);
						if (!string.IsNullOrEmpty(AlarmAddr)) {
							string[] AddrParts = AlarmAddr.Split(':');
							try {
								if (Ident.ARDIID == int.Parse(AddrParts[0])) {
									Field = GetTemplateObject(AlertCard, "Origin");
									Field.SetActive(false);
									Field = GetTemplateObject(AlertCard, "FieldName");
									Field.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
								} else {
									Field = GetTemplateObject(AlertCard, "Origin");
									FieldText = Field.GetComponent<Text>();
									FieldText.text = "From A Related Asset";
									Field = GetTemplateObject(AlertCard, "FieldName");
									Field.GetComponent<Text>().alignment = TextAnchor.UpperLeft;
									GameObject OriginObject = OptimisedEnvBuild.Bob.GetObjectForID(int.Parse(AddrParts[0]));
									if (OriginObject != null) {
										FieldText.text = OriginObject.GetComponent<Identity>().Name;
									} else {
										try {
											OriginObject = OptimisedEnvBuild.Bob.IDMapping[int.Parse(AddrParts[0])];
											FieldText.text = "From " + OriginObject.GetComponent<Identity>().Name;
										} catch {
										}
										// Runs even after IDMapping succeeded, so an ID present in
										// ReferencedAssets always ends with that stored text.
										try {
											FieldText.text = OptimisedEnvBuild.Bob.ReferencedAssets[int.Parse(AddrParts[0])];
										} catch {
										}
									}
								}
							} catch {
							}
						}
					}
					// Both responses are keyed "AssetName.AlarmName", so the card animates
					// "Active" and is reprioritised by the vertical manager.
					BooleanAnimationResponse AlertAnim = AlertCard.AddComponent<BooleanAnimationResponse>();
					AlertAnim.PropertyName = Ident.Name + "." + AlarmResponse.AlarmName;
					AlertAnim.BooleanName = "Active";
					UIVerticalPriorityResponse AlertPriority = AlertCard.AddComponent<UIVerticalPriorityResponse>();
					AlertPriority.PropertyName = Ident.Name + "." + AlarmResponse.AlarmName;
					AlertPriority.Manager = Manager;
					// Moves down by the card's height plus 5, even when the card is hidden.
					yPos -= AlertCard.GetComponent<RectTransform>().rect.height + 5;
				}
				// Cleared so property rows are not added under the Alerts header until a group
				// header is made.
				StartingTemplate = null;
				// Main row loop. Group starts empty, so leading ungrouped rows get no header, and
				// a group change starts a new collapsible header. Example: groups "", "",
				// "Electrical" give two loose rows, then an "Electrical" header over the rest.
				for (int i = 0; i < Sorter.Count; i++) {
					string VariableType = Sorter[i].Type;
					string Class = Sorter[i].Class;
					if (Class == "overridden") {
						Class = "local";
					}
					string SortGroup = Sorter[i].Group;
					string ARDI = Sorter[i].Source;
					if (SortGroup == "template") {
						ARDI = Sorter[i].Source.ToString();
					}
					if (Sorter[i].Group != Group) {
						Group = Sorter[i].Group;
						Collapse = GameObject.Instantiate(this.TemplateSet["COLLAPSESECTION"]);
						Collapse.transform.SetParent(ScrollRegion.transform);
						Collapse.transform.localRotation = Quaternion.identity;
						Collapse.transform.localScale = new Vector3(1, 1, 1);
						RectTransform CollapseR = Collapse.GetComponent<RectTransform>();
						CollapseR.anchoredPosition = new Vector2(-10, yPos);
						Collapse.name = Sorter[i].Name;
						Manager.AddElement(Collapse);
						Collapse.SetActive(true);
						// The first Text found gets "Additional Properties"; the child named Text
						// then gets the group name, overwriting it when both are the same
						// component.
						Collapse.GetComponentInChildren<Text>().text = "Additional Properties";
						StartingTemplate = Collapse.GetComponent<CollapsibleSet>();
						StartingTemplate.Manager = Manager;
						this.GetTemplateObject(Collapse, "Text").GetComponent<Text>().text = Sorter[i].Group;
						yPos -= CollapseR.sizeDelta.y;
						// Cleared so every group starts with its own source header.
						Current = string.Empty;
					}
					// A source header is added whenever the source asset changes within the group.
					if (ARDI != Current) {
						Current = ARDI;
						GameObject NewCard = null;
						if (Ton == "local") {
							NewCard = GameObject.Instantiate(this.TemplateSet["SECTION"]);
						} else {
							NewCard = GameObject.Instantiate(this.TemplateSet["REFERENCESECTION"]);
						}
						NewCard.transform.SetParent(ScrollRegion.transform, false);
						NewCard.transform.localScale = new Vector3(1, 1, 1);
						RectTransform RTC = NewCard.GetComponent<RectTransform>();
						RTC.anchoredPosition = new Vector2(-10, yPos);
						NewCard.name = "Section Header";
						Manager.AddElement(NewCard);
						if (StartingTemplate != null) {
							StartingTemplate.AddChild(NewCard);
						} else {
							NewCard.SetActive(true);
						}

						string SectionTitle = string.Empty;
						if (ARDI == Ident.ARDIID.ToString()) {
							SectionTitle = "Measured Here";
						} else {
							SectionTitle = "From Elsewhere";
							try {
								// Title fallbacks: the loaded object's name, else "From " plus the
								// IDMapping name. If that lookup throws, "From Near" plus the
								// property object's Identity name, then the ReferencedAssets entry
								// when present. A parse failure leaves "From Elsewhere".
								GameObject ValueTarg = OptimisedEnvBuild.Bob.GetObjectForID(int.Parse(ARDI));
								if (ValueTarg != null) {
									SectionTitle = ValueTarg.GetComponent<Identity>().Name;
								} else {
									try {
										ValueTarg = OptimisedEnvBuild.Bob.IDMapping[int.Parse(ARDI)];
										SectionTitle = "From " + ValueTarg.GetComponent<Identity>().Name;
									} catch {
										Identity T = Sorter[i].Prop.gameObject.GetComponent<Identity>();
										if (T != null) {
											SectionTitle = "From Near " + T.Name;
										}
										try {
											SectionTitle = OptimisedEnvBuild.Bob.ReferencedAssets[int.Parse(ARDI)];
										} catch {
										}
									}
								}
							} catch {
							}
						}
						this.GetTemplateObject(NewCard, "Text").GetComponent<Text>().text = SectionTitle;
						// Headers and rows inside a named group start hidden.
						if (Sorter[i].Group != string.Empty) {
							NewCard.SetActive(false);
						}
						yPos -= RTC.sizeDelta.y;
					}

					// The type string is always a TemplateSet key here, because rows were only
					// created for types found there.
					GameObject Rel = GameObject.Instantiate(this.TemplateSet[Sorter[i].Type]);
					Rel.SetActive(true);
					if (Sorter[i].Group != string.Empty) {
						Rel.SetActive(false);
					}
					Rel.transform.SetParent(ScrollRegion.transform, false);
					Rel.transform.localScale = new Vector3(1, 1, 1);
					RectTransform RT = Rel.GetComponent<RectTransform>();
					RT.anchoredPosition = new Vector2(0, yPos);
					Rel.name = Sorter[i].Name;
					Manager.AddElement(Rel);
					if (StartingTemplate != null) {
						StartingTemplate.AddChild(Rel);
					} else {
						Rel.SetActive(true);
					}

					Text TX = GetTemplateObject(Rel, "FieldName").GetComponent<Text>();
					TX.text = Sorter[i].Name;
					// A raw value of "^" marks the row bad, and the value text then turns yellow.
					string Colour = "good";
					if (Sorter[i].Prop.Value == "^") {
						Colour = "bad";
					}

					string PropName = Sorter[i].Name;
					try {
						this.POb.Add(new PropertyObject(Ident.ARDIID, PropName, Sorter[i].Type, Rel));
					} catch {
					}
					// The last display mode whose Name equals the property name supplies the
					// colour table; it stays null when none matches.
					ColourLookupTable Tab = null;
					DisplayModeBase ModeBase = DataCore.GetCore().GetComponent<DisplayModeBase>();
					foreach (DisplayModeInfo DMI in ModeBase.DisplayModes) {
						if (DMI.Name == Sorter[i].Name) {
							Tab = DMI.ColourLookup;
						}
					}
					if (Sorter[i].Type == "MEASUREMENT") {
						if (Colour == "isolated") {
							GetTemplateObject(Rel, "FieldName").GetComponent<Text>().text = CleanPropName(PropName);
							Text ToUpdate = GetTemplateObject(Rel, "Value").GetComponent<Text>();
							ToUpdate.text = "Unknown (Isolation)";
							yPos -= Rel.GetComponent<RectTransform>().sizeDelta.y;
							continue;
						} else {
							// The trend link uses this asset's ID and the property ID. The asset
							// link is hidden when the source is this asset. A dashboard link is
							// set when the source object is not loaded but is a referenced asset,
							// and the asset ID then switches to the property's own Identity.
							string VisID = Ident.ARDIID.ToString();
							string Origin = DSS.GetAddressForProperty(Sorter[i].Prop);
							GetTemplateObject(Rel, "FieldName").GetComponent<Text>().text = CleanPropName(PropName);
							MoreButton MB = GetTemplateObject(Rel, "MoreButton").GetComponent<MoreButton>();
							MB.Prop = Sorter[i].Prop;
							if (Ident.ARDIID.ToString() == Sorter[i].Source) {
								MB.ShowAsset = false;
							}
							MB.LinkedURL = "http://" + Server.WebURL + "/chart/trend/live/" + VisID + "/" + Sorter[i].PropID;
							MB.ARDIID = ARDI;
							MB.Dash = string.Empty;
							try {
								if (OptimisedEnvBuild.Bob.GetObjectForID(int.Parse(Sorter[i].Source)) == null && OptimisedEnvBuild.Bob.ReferencedAssets.ContainsKey(int.Parse(ARDI))) {
									MB.Dash = "http://" + Server.WebURL + "/dashboard/" + ARDI;
									MB.ARDIID = Sorter[i].Prop.gameObject.GetComponent<Identity>().ARDIID.ToString();
								}
							} catch {
							}
							Text ToUpdate = GetTemplateObject(Rel, "Value").GetComponent<Text>();
							ToUpdate.text = ((SharedVariable)Sorter[i].Prop).AsString();
							if (Colour != "good") {
								ToUpdate.color = Color.yellow;
							}
							// Live rows get a text update binding and a
							// "source:propID:measurement" key. In this branch yPos is lowered only
							// inside this block.
							if (Sorter[i].Live) {

								TextUIUpdateResponse URU = Rel.AddComponent<TextUIUpdateResponse>();
								URU.Prefix = string.Empty;
								URU.ToUpdate = ToUpdate;
								URU.SetProperty((SharedVariable)Sorter[i].Prop);
								try {
									string SendKey = Sorter[i].Source + ":" + Sorter[i].PropID + ":measurement";
									this.VariableNames.Add(SendKey, (SharedVariable)Sorter[i].Prop);
								} catch {
									Debug.LogWarning("Conflicting Variable Binding!");
								}
								yPos -= Rel.GetComponent<RectTransform>().sizeDelta.y;
							}
						}
					}
					// Status rows colour a circle from the table: ColorLookup drives the first
					// child Image of BGImage.
					if (Sorter[i].Type == "STATUS") {
						string Temping = ((SharedVariable)Sorter[i].Prop).AsString();
						GetTemplateObject(Rel, "FieldName").GetComponent<Text>().text = CleanPropName(PropName);
						Text ToUpdate = GetTemplateObject(Rel, "Value").GetComponent<Text>();
						ToUpdate.text = Temping;
						GameObject BGSection = GetTemplateObject(Rel, "BGImage");
						ColorLookup CLP = BGSection.AddComponent<ColorLookup>();
						CLP.PropertyName = Sorter[i].Name;
						CLP.Var = (SharedVariable)Sorter[i].Prop;
						CLP.Circle = BGSection.transform.GetChild(0).GetComponent<Image>();
						CLP.Tab = Tab;
						string VisID = Ident.ARDIID.ToString();
						MoreButton MB = GetTemplateObject(Rel, "MoreButton").GetComponent<MoreButton>();
						MB.Prop = Sorter[i].Prop;
						MB.LinkedURL = "http://" + Server.WebURL + "/chart/trend/live/" + VisID + "/" + Sorter[i].PropID;
						MB.ARDIID = Sorter[i].Source;
						if (Ident.ARDIID.ToString() == Sorter[i].Source) {
							MB.ShowAsset = false;
						}
						try {
							if (OptimisedEnvBuild.Bob.ReferencedAssets.ContainsKey(int.Parse(Sorter[i].Source))) {
								MB.Dash = "http://" + Server.WebURL + "/dashboard/" + Sorter[i].Source;
								MB.ARDIID = Sorter[i].Prop.gameObject.GetComponent<Identity>().ARDIID.ToString();
							}
						} catch {
						}
						if (Colour != "good") {
							ToUpdate.color = Color.yellow;
						}
						if (Sorter[i].Live) {
							TextUIUpdateResponse URU = Rel.AddComponent<TextUIUpdateResponse>();
							URU.Prefix = string.Empty;
							URU.ToUpdate = ToUpdate;
							URU.SetProperty((SharedVariable)Sorter[i].Prop);
							try {
								string SendKey = Sorter[i].Source + ":" + Sorter[i].PropID + ":status";
								this.VariableNames.Add(SendKey, (SharedVariable)Sorter[i].Prop);
								this.DontAnimate.Add(SendKey);
							} catch {
								Debug.LogWarning("Conflicting Variable Binding!");
							}
						}
						yPos -= Rel.GetComponent<RectTransform>().sizeDelta.y;
					}
					// A state row shows its name as the value; all bindings and the More button
					// are set up only when the row is live.
					if (Sorter[i].Type == "STATE") {
						string Temping = Sorter[i].Name;
						GetTemplateObject(Rel, "FieldName").GetComponent<Text>().text = CleanPropName(PropName);
						Text ToUpdate = GetTemplateObject(Rel, "Value").GetComponent<Text>();
						ToUpdate.text = Temping;
						if (Sorter[i].Live) {
							TextUIUpdateResponse URU = Rel.AddComponent<TextUIUpdateResponse>();
							URU.Prefix = string.Empty;
							URU.ToUpdate = ToUpdate;
							URU.SetProperty((SharedVariable)Sorter[i].Prop);
							string VisID = Ident.ARDIID.ToString();
							MoreButton MB = GetTemplateObject(Rel, "MoreButton").GetComponent<MoreButton>();
							MB.Prop = Sorter[i].Prop;
							MB.LinkedURL = "http://" + Server.WebURL + "/chart/trend/live/" + VisID + "/" + Sorter[i].PropID;
							MB.ARDIID = Sorter[i].Source;
							if (Ident.ARDIID.ToString() == Sorter[i].Source) {
								MB.ShowAsset = false;
							}
							if (Colour != "good") {
								ToUpdate.color = Color.yellow;
							}
							try {
								string SendKey = Sorter[i].Source + ":" + Sorter[i].PropID + ":state";
								this.VariableNames.Add(SendKey, (SharedVariable)Sorter[i].Prop);
								this.DontAnimate.Add(SendKey);
							} catch {
								Debug.LogWarning("Conflicting Variable Binding!");
							}
						}
						yPos -= Rel.GetComponent<RectTransform>().sizeDelta.y;
					}
					// Shows the formatted enum text and colours BGImage's circle like a status
					// row.
					if (Sorter[i].Type == "ENUM") {
						string Enumed = Sorter[i].Prop.Value;
						GetTemplateObject(Rel, "FieldName").GetComponent<Text>().text = CleanPropName(PropName);
						Text ToUpdate = GetTemplateObject(Rel, "Value").GetComponent<Text>();
						string LookupValue = Sorter[i].Prop.Value;
						Enumed = ((SharedVariable)Sorter[i].Prop).AsString();
						string VisID = Ident.ARDIID.ToString();
						MoreButton MB = GetTemplateObject(Rel, "MoreButton").GetComponent<MoreButton>();
						MB.Prop = Sorter[i].Prop;
						MB.LinkedURL = "http://" + Server.WebURL + "/chart/trend/live/" + VisID + "/" + Sorter[i].PropID;
						MB.ARDIID = Sorter[i].Source;
						try {
							if (OptimisedEnvBuild.Bob.ReferencedAssets.ContainsKey(int.Parse(Sorter[i].Source))) {
								MB.Dash = "http://" + Server.WebURL + "/dashboard/" + Sorter[i].Source;
								MB.ARDIID = Sorter[i].Prop.gameObject.GetComponent<Identity>().ARDIID.ToString();
							}
						} catch {
						}
						GameObject BGSection = GetTemplateObject(Rel, "BGImage");
						ColorLookup CLP = BGSection.AddComponent<ColorLookup>();
						CLP.PropertyName = Sorter[i].Name;
						CLP.Var = (SharedVariable)Sorter[i].Prop;
						CLP.Circle = BGSection.transform.GetChild(0).GetComponent<Image>();
						CLP.Tab = Tab;
						ToUpdate.text = Enumed;
						if (Colour != "good") {
							ToUpdate.color = Color.yellow;
						}
						if (Sorter[i].Live) {
							TextUIUpdateResponse URU = Rel.AddComponent<TextUIUpdateResponse>();
							URU.Prefix = string.Empty;
							URU.ToUpdate = ToUpdate;
							URU.SetProperty((SharedVariable)Sorter[i].Prop);
							try {
								string SendKey = Sorter[i].Source + ":" + Sorter[i].PropID + ":enum";
								this.VariableNames.Add(SendKey, (SharedVariable)Sorter[i].Prop);
								this.DontAnimate.Add(SendKey);
							} catch {
								Debug.LogWarning("Conflicting Variable Binding!");
							}
						}
						yPos -= Rel.GetComponent<RectTransform>().sizeDelta.y;
					}
					// Shows the raw value; the More button always names this asset, and the colour
					// and binding are applied only when live.
					if (Sorter[i].Type == "LOOKUP") {
						string LookupValue = Sorter[i].Prop.Value;
						GetTemplateObject(Rel, "FieldName").GetComponent<Text>().text = CleanPropName(PropName);
						Text ToUpdate = GetTemplateObject(Rel, "Value").GetComponent<Text>();
						string VisID = Ident.ARDIID.ToString();
						MoreButton MB = GetTemplateObject(Rel, "MoreButton").GetComponent<MoreButton>();
						MB.Prop = Sorter[i].Prop;
						MB.LinkedURL = "http://" + Server.WebURL + "/chart/trend/live/" + VisID + "/" + Sorter[i].PropID;
						MB.ARDIID = Ident.ARDIID.ToString();
						ToUpdate.text = LookupValue;
						if (Sorter[i].Live) {
							TextUIUpdateResponse URU = Rel.AddComponent<TextUIUpdateResponse>();
							URU.Prefix = string.Empty;
							URU.ToUpdate = ToUpdate;
							URU.SetProperty((SharedVariable)Sorter[i].Prop);
							if (Colour != "good") {
								ToUpdate.color = Color.yellow;
							}
							try {
								string SendKey = Sorter[i].Source + ":" + Sorter[i].PropID + ":text";
								this.VariableNames.Add(SendKey, (SharedVariable)Sorter[i].Prop);
								this.DontAnimate.Add(SendKey);
							} catch {
								Debug.LogWarning("Conflicting Variable Binding!");
							}
						}
						yPos -= Rel.GetComponent<RectTransform>().sizeDelta.y;
					}
					// "<br/>" becomes " \r\n" and a null value becomes empty, giving for example
					// "Serial: Line1 \r\nLine2". A missing Value child throws and is caught, and
					// the text then goes to FieldName.
					if (Sorter[i].Type == "TEXT" || Sorter[i].Type == "DETAIL" || Sorter[i].Type == "IPADDRESS") {
						string Text = string.Empty;
						try {
							Text = Sorter[i].Prop.Value;
							Text = Text.Replace("<br/>", " \r\n");
						} catch {
						}
						if (Text == null) {
							Text = string.Empty;
						}
						Text = Text.Replace("<br/>", " \r\n");
						try {
							UnityEngine.UI.Text ToUpdate = GetTemplateObject(Rel, "Value").GetComponent<UnityEngine.UI.Text>();
							ToUpdate.text = PropName + ": " + Text;
						} catch {
							try {
								UnityEngine.UI.Text ToUpdate = GetTemplateObject(Rel, "FieldName").GetComponent<UnityEngine.UI.Text>();
								ToUpdate.text = PropName + ": " + Text;
							} catch {
								Debug.Log("Couldn't find the actual text object!");
							}
						}
					}

					yspace = 5 + SharedProperties.Count * 29;
					int NumAdded = NumberHere;
					// Runs only on the first row, so virtual properties are added once, and not at
					// all when there are no rows. The first reuses the SinglePoint template; later
					// ones are clones placed 25 units lower per row.
					if (i == 0) {
					foreach (IVirtualProperty VPP in DataCore.GetCore().GetComponents<IVirtualProperty>()) {
						VProp[] VProps = VPP.GetVProperty(Ident.gameObject, Ident.ARDIID);
						foreach (VProp VPS in VProps) {
							GameObject Single = SinglePointTemplate;
							if (NumberHere != 0) {
								Single = GameObject.Instantiate(SinglePointTemplate);
								Single.transform.SetParent(SinglePointTemplate.transform.parent, false);
								RectTransform BTR = Single.GetComponent<RectTransform>();
								BTR.anchoredPosition = BTR.anchoredPosition + new Vector2(0, -25 * NumberHere);
							}
							GameObject Item = FindAssetNamed("PointName", Single);
							string Name = VPS.Name;
							Text ItemText = Item.GetComponent<Text>();
							ItemText.text = Name;

							Item = FindAssetNamed("PointValue", Single);
							ItemText = Item.GetComponent<Text>();
							ItemText.text = VPS.Value;
							VisibleItems.Add(new VisibleItem(Single, true));
							URLButton USR = Item.GetComponent<URLButton>();
							// Removing the URLButton leaves the virtual value as plain text.
							Destroy(USR);
							SinglePointMoved = false;
							Single.SetActive(true);
							NumberHere++;
							NumAdded++;
							yspace += 29;
						}
					}
					}
					// Set inside the loop, so with zero rows the flag stays clear and the next
					// Values switch rebuilds.
					InitialisedValues = true;
					VisibleItem PropVis = new VisibleItem(Rel, true);
					PropVis.Height = Rel.GetComponent<RectTransform>().sizeDelta.y;
					RectTransform PropRectTransform = Rel.GetComponent<RectTransform>();
					RectTransform RTSPT = PropRectTransform;
					float Positions = 0;
					RTSPT.anchoredPosition = new Vector2(Positions, PropRectTransform.anchoredPosition.y);
					VisibleItems.Add(PropVis);
					yspace -= AlarmCount;
					this.RefreshVisible();
				}
				// With no rows, the EMPTY template is placed instead.
				if (Sorter.Count == 0) {
					GameObject Empty = GameObject.Instantiate(this.TemplateSet["EMPTY"]);
					Empty.SetActive(true);
					Empty.transform.SetParent(ScrollRegion.transform, false);
					Empty.transform.localScale = new Vector3(1, 1, 1);
					RectTransform EmptyRect = Empty.GetComponent<RectTransform>();
					EmptyRect.anchoredPosition = new Vector2(0, yPos);
					Manager.AddElement(Empty);
				}
				// Called after every AddElement, once the whole list has been registered.
				Manager.Initialise();
				Values.SetActive(true);
				RelList.SetActive(false);
				Actions.SetActive(false);

				// Pointer overlay data is replaced by this asset's ShowPropertyInMode entries.
				PointerOverlayUI.UnregisterAllData();
				ShowPropertyInMode[] POM = Ident.gameObject.GetComponents<ShowPropertyInMode>();
				foreach (ShowPropertyInMode SPros in POM) {
					PointerOverlayUI.RegisterData(SPros.Obj, SPros.Property.Name, SPros.Property.AsString());
				}
				// When every active child of ScrollRegion is a collapsible header, the first one
				// is toggled so the panel does not open fully collapsed. Example: only "Alerts"
				// and "Electrical" active means "Alerts" is toggled.
				GameObject FirstSection = null;
				bool SwitchOff = true;
				for (int Child = 0; Child < ScrollRegion.transform.childCount; Child++) {
					if (ScrollRegion.transform.GetChild(Child).gameObject.activeSelf) {
						if (ScrollRegion.transform.GetChild(Child).GetComponent<CollapsibleSet>() == null) {
							SwitchOff = false;
							break;
						} else {
							if (FirstSection == null) {
								FirstSection = ScrollRegion.transform.GetChild(Child).gameObject;
							}
						}
					}
				}
				if (SwitchOff) {
					if (FirstSection != null) {
						FirstSection.GetComponent<CollapsibleSet>().Toggle();
					}
				}
			}
		}
		// Builds the walker list once: height is 5 plus 29 per line, capped at 150 with the
		// scrollbar shown. Example: the single "Close Relationship Walker" line gives 34, no
		// scrollbar and a 200 by 34 background.
		if (S == "Relationships") {
			this.VisibleItems.Clear();
			if (!InitialisedRels) {
				float yspace = 0;
				GameObject SinglePoint = FindAssetNamed("SinglePoint", RelList);
				ARDIServer Server = DataCore.GetCore().GetComponent<ARDIServer>();
				List<string> Rels = new List<string>();
				Rels.Add("Close Relationship Walker");
				for (int i = 0; i < Rels.Count; i++) {
					GameObject Single = SinglePoint;
					if (i != 0) {
						Single = GameObject.Instantiate(SinglePoint);
						Single.transform.SetParent(SinglePoint.transform.parent, false);
						Single.transform.Translate(new Vector3(0, 0, 0));
						RectTransform Single2 = Single.GetComponent<RectTransform>();
						Single2.anchoredPosition = Single2.anchoredPosition + new Vector2(0, -25 * i);
					}
					GameObject Item = FindAssetNamed("PointName", Single);
					Text ItemText = Item.GetComponent<Text>();
					ItemText.text = Rels[i];
				}
				yspace = 5 + Rels.Count * 29;
				InitialisedRels = true;
				float Newheight = yspace;
				if (yspace > 150) {
					Newheight = 150;
					FindAssetNamed("Scrollbar", this.RelList).SetActive(true);
				} else {
					FindAssetNamed("Scrollbar", this.RelList).SetActive(false);
				}
				RectTransform RT2 = FindAssetNamed("Background", this.RelList).GetComponent<RectTransform>();
				RT2.sizeDelta = new Vector2(200, Newheight);
				RT2 = FindAssetNamed("ScrollRegion", this.RelList).GetComponent<RectTransform>();
				RT2.sizeDelta = new Vector2(RT2.sizeDelta.x, yspace);
			}
			RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
			RD.Target = this.Ident.gameObject;
			RD.LoadDetail();
			VEMouseUI.Instance.CurrentMode = VEMouseUI.SpecialModes.walker;
			RelList.SetActive(true);
			Values.SetActive(false);
			Actions.SetActive(false);
		} else if (S != "Close") {
			VEMouseUI.Instance.CurrentMode = VEMouseUI.SpecialModes.none;
		}
		// Destroys every sibling of the SinglePoint template except the template, so the Actions
		// list is rebuilt on each switch.
		if (S == "Actions") {
			VisibleItems.Clear();
			RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
			RD.Close(true);
			GameObject SinglePoint = FindAssetNamed("SinglePoint", Actions);
			foreach (Transform T in SinglePoint.transform.parent) {
				if (SinglePoint.transform != T) {
					Destroy(T.gameObject);
				}
			}
			InitialisedActions = false;
			if (!InitialisedActions) {
				float yspace = 0;
				// One row per interaction: the first reuses the template and the rest are clones
				// 25 units lower per row, each linking to "#" plus the interaction name.
				Interactor Acts = new Interactor(this.Ident.gameObject);
				ARDIServer Server = DataCore.GetCore().GetComponent<ARDIServer>();
				int ActionRows = 0;
				for (int i = 0; i < Acts.IList.Count; i++) {
					GameObject Single = SinglePoint;
					if (ActionRows != 0) {
						Single = GameObject.Instantiate(SinglePoint);
						Single.transform.SetParent(SinglePoint.transform.parent, false);
						Single.transform.Translate(new Vector3(0, 0, 0));
						RectTransform Single2 = Single.GetComponent<RectTransform>();
						Single2.anchoredPosition = Single2.anchoredPosition + new Vector2(0, -25 * ActionRows);
					}
					ActionRows++;
					GameObject Item = FindAssetNamed("PointName", Single);
					Text ItemText = Item.GetComponent<Text>();
					ItemText.text = Acts.IList[i].Name;
					URLButton Urb = Item.GetComponent<URLButton>();
					Urb.Origin = this.Ident.gameObject;
					Urb.URL = "#" + Acts.IList[i].Name;
				}
				// With no interactions the template is hidden; the filter rows below are clones
				// that activate themselves.
				if (Acts.IList.Count == 0) {
					SinglePoint.SetActive(false);
				}

				// Each filter row is a clone placed after the existing rows. Its button listeners
				// are replaced and its URL cleared, so only the filter opener runs.
				Tagged Tagg = Ident.GetComponent<Tagged>();
				if (Tagg != null) {
					GameObject Single = SinglePoint;
					Single = GameObject.Instantiate(SinglePoint);
					Single.SetActive(true);
					Single.transform.SetParent(SinglePoint.transform.parent, false);
					Single.transform.Translate(new Vector3(0, 0, 0));
					RectTransform Single2 = Single.GetComponent<RectTransform>();
					Single2.anchoredPosition = Single2.anchoredPosition + new Vector2(0, -25 * ActionRows);
					ActionRows++;
					GameObject Item = FindAssetNamed("PointName", Single);
					Text ItemText = Item.GetComponent<Text>();
					ItemText.text = "Filter By Type";
					Button b = Item.GetComponent<Button>();
					b.onClick.RemoveAllListeners();
					b.onClick.AddListener(this.FilterByTag);
					this.TagPopup = Single;
					URLButton Urb = Item.GetComponent<URLButton>();
					Urb.Origin = this.Ident.gameObject;
					Urb.URL = string.Empty;
				}
				RelatedTo[] Rels = Ident.GetComponents<RelatedTo>();
				List<string> Rule = new List<string>();
				bool HasUpRel = false;
				bool HasDownRel = false;
				// Stops scanning once both directions have been seen.
				foreach (RelatedTo R in Rels) {
					if (R.Forwards) {
						HasDownRel = true;
					} else {
						HasUpRel = true;
					}
					if (HasUpRel && HasDownRel) {
						break;
					}
				}
				// "Connected Via..." appears when any link exists; the up and down variants appear
				// only for their own direction.
				if (HasUpRel || HasDownRel) {
					GameObject Single = SinglePoint;
					Single = GameObject.Instantiate(SinglePoint);
					Single.SetActive(true);
					Single.transform.SetParent(SinglePoint.transform.parent, false);
					Single.transform.Translate(new Vector3(0, 0, 0));
					RectTransform Single2 = Single.GetComponent<RectTransform>();
					Single2.anchoredPosition = Single2.anchoredPosition + new Vector2(0, -25 * ActionRows);
					ActionRows++;
					GameObject Item = FindAssetNamed("PointName", Single);
					Text ItemText = Item.GetComponent<Text>();
					ItemText.text = "Connected Via...";
					Button b = Item.GetComponent<Button>();
					b.onClick.RemoveAllListeners();
					b.onClick.AddListener(this.FilterByRelationship);
					this.TagPopup = Single;
					URLButton Urb = Item.GetComponent<URLButton>();
					Urb.Origin = this.Ident.gameObject;
					Urb.URL = string.Empty;
				}
				if (HasUpRel) {
					GameObject Single = SinglePoint;
					Single = GameObject.Instantiate(SinglePoint);
					Single.SetActive(true);
					Single.transform.SetParent(SinglePoint.transform.parent, false);
					Single.transform.Translate(new Vector3(0, 0, 0));
					RectTransform Single2 = Single.GetComponent<RectTransform>();
					Single2.anchoredPosition = Single2.anchoredPosition + new Vector2(0, -25 * ActionRows);
					ActionRows++;
					GameObject Item = FindAssetNamed("PointName", Single);
					Text ItemText = Item.GetComponent<Text>();
					ItemText.text = "Upstream Via...";
					Button b = Item.GetComponent<Button>();
					b.onClick.RemoveAllListeners();
					b.onClick.AddListener(this.FilterByRelationshipUp);
					this.TagPopup = Single;
					URLButton Urb = Item.GetComponent<URLButton>();
					Urb.Origin = this.Ident.gameObject;
					Urb.URL = string.Empty;
				}
				if (HasDownRel) {
					GameObject Single = SinglePoint;
					Single = GameObject.Instantiate(SinglePoint);
					Single.SetActive(true);
					Single.transform.SetParent(SinglePoint.transform.parent, false);
					Single.transform.Translate(new Vector3(0, 0, 0));
					RectTransform Single2 = Single.GetComponent<RectTransform>();
					Single2.anchoredPosition = Single2.anchoredPosition + new Vector2(0, -25 * ActionRows);
					ActionRows++;
					GameObject Item = FindAssetNamed("PointName", Single);
					Text ItemText = Item.GetComponent<Text>();
					ItemText.text = "Downstream Via...";
					Button b = Item.GetComponent<Button>();
					b.onClick.RemoveAllListeners();
					b.onClick.AddListener(this.FilterByRelationshipDown);
					this.TagPopup = Single;
					URLButton Urb = Item.GetComponent<URLButton>();
					Urb.Origin = this.Ident.gameObject;
					Urb.URL = string.Empty;
				}
				// With no rows at all the template shows a message and the height is 35; otherwise
				// it is 5 plus 29 per row. Example: 3 rows give 92.
				if (ActionRows == 0) {
					GameObject Item = FindAssetNamed("PointName", SinglePoint);
					Text ItemText = Item.GetComponent<Text>();
					ItemText.text = "This Asset Has No Actions";
					SinglePoint.SetActive(true);
					yspace = 25 + 10;
				} else {
					yspace = 5 + ActionRows * 29;
				}
				InitialisedActions = true;
				float Newheight = yspace;
				// Heights over 150 are capped and switch the scrollbar on.
				if (yspace > 150) {
					Newheight = 150;
					FindAssetNamed("Scrollbar", this.Actions).SetActive(true);
				}
				RectTransform RT2 = FindAssetNamed("Background", this.Actions).GetComponent<RectTransform>();
				RT2.sizeDelta = new Vector2(200, Newheight);
				RT2 = FindAssetNamed("ScrollRegion", this.Actions).GetComponent<RectTransform>();
				RT2.sizeDelta = new Vector2(RT2.sizeDelta.x, yspace);
			}
			RelList.SetActive(false);
			Values.SetActive(false);
			Actions.SetActive(true);
		}
	}
	/// <summary>
	/// Moves the text after the last " - " to the front. Example: "Temperature - Inlet" becomes
	/// "Inlet Temperature", and "A - B - C" becomes "C A - B"; without " - " the name is returned
	/// unchanged.
	/// </summary>
	private string CleanPropName(string s) {
		int Loc = s.LastIndexOf(" - ");
		if (Loc != -1) {
			string L = s.Substring(Loc + 3);
			string R = s.Substring(0, Loc);
			return L + " " + R;
		}
		return s;
	}

	/// <summary>
	/// Searches direct children only and returns the first match's InnerText, or an empty string
	/// when none matches.
	/// </summary>
	string GetXml(XmlNode Nd, string Name) {
		foreach (XmlNode Ndo in Nd) {
			if (Ndo.Name == Name) {
				return Ndo.InnerText;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Shortcut that opens the Values mode.
	/// </summary>
	public void Clicked() {
		this.ChangeUIMode("Values");
	}

	/// <summary>
	/// Searches direct children only and returns the first node whose name matches, or null.
	/// </summary>
	XmlNode GetXmlNode(XmlNode Nd, string Name) {
		foreach (XmlNode Ndo in Nd) {
			if (Ndo.Name == Name) {
				return Ndo;
			}
		}
		return null;
	}

}
