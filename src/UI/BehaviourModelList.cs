/*
 * Builds a UI tree of buttons for either the active scene's root objects or the hierarchy holding
 * baseObject, and lets the user fold branches and highlight one object in the scene. Start calls
 * Initialise and then updateButtons, which clears old rows, fills Objects depth-first through
 * AddToList, clones one row per item in addButton and stacks the rows in RecalculatePositions. The
 * order of Objects is the display order, and Parent links define the tree. Row buttons call back
 * into Expand and Toggle. Expand changes Visible and Expanded, while Toggle moves the scene
 * highlight tracked by CurrentlyLit and CurrentlyLitButton and updates the language context and
 * active asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class BehaviourModelList : MonoBehaviour {

	private class ObjectButton {
		public GameObject obj;
		public ObjectItem itm;
	}


	/// <summary>
	/// One row of the tree; Depth drives indentation, and Parent is the only link, so child lookups
	/// scan the whole Objects list.
	/// </summary>
	private class ObjectItem {
		//Reference to the GameObject -- this can be a blank gameobject
		public GameObject Obj;
		//Each object item can has a recorded 'depth', how many other objects
		//it inherits from
		public int Depth;
		//An object can have other objects branched from it
		public ObjectItem Parent;
		/// <summary>
		/// Set by a child's constructor, not by the item itself, so it is only true once a child
		/// item has been built.
		/// </summary>
		public bool HasChildren;
		public GameObject Button;
		/// <summary>
		/// Whether this item's children are shown; addButton overwrites it for items that have
		/// children.
		/// </summary>
		public bool Expanded = true;

		public enum VisibilityStatus
		{
			visible, hidden, appearing, dissapearing
		};

		/// <summary>
		/// Defaults to visible, the first enum value; RecalculatePositions only tests for hidden,
		/// so appearing and dissapearing behave like visible.
		/// </summary>
		public VisibilityStatus Visible;	
		public Color Col;

		/// <summary>
		/// Depth counts ancestors, so a root is 0, its child 1 and a grandchild 2.
		/// </summary>
		public ObjectItem( GameObject A, ObjectItem B = null )
		{
			Obj = A;
			if( B != null )
			{
				Parent = B;
				Depth = Parent.Depth + 1;
				Parent.HasChildren = true;
			}
			else{
				Depth = 0;
			}
		}
		


	}
	
	/// <summary>
	/// ToInstance is the row template, kept inside Content; clones are parented beside it, and
	/// ClearAll spares it.
	/// </summary>
	public GameObject ToInstance, Content;

	List<GameObject> listedObjects, objectButtons;
	List<ObjectItem> Objects = new List<ObjectItem>();
	/// <summary>
	/// When null, every scene root is listed with all branches folded; when set, it is replaced by
	/// the top of its hierarchy and two levels are shown.
	/// </summary>
	public GameObject baseObject = null;
	/// <summary>
	/// A non-empty value adds a first row that stands for no object.
	/// </summary>
	public string NullItemName = string.Empty;
	private List<ObjectButton> buttons;
	public AssetBindingDetails ABD;
	public Material HighlightMaterial;

	/// <summary>
	/// Scene root objects left out of the list, together with their children.
	/// </summary>
	public List<GameObject> Exceptions = new List<GameObject>();

	public GameObject IndicatorObject;
	private GameObject CurrentlyLit, TempIndicator, CurrentlyLitButton;
	/// <summary>
	/// Overwritten with each new row's Image colour, and used to restore a row after its highlight
	/// is removed.
	/// </summary>
	private Color defaultColor = Color.black;
	public Color HighlightButtonColour = Color.yellow;
	private float xmultiplier = 5f;

	public LanguageTree Language;
			
	// Start is called before the first frame update
	void Start()
	{
		// These lists must exist before Initialise, because ClearAll clears objectButtons.
		listedObjects = new List<GameObject>();
		objectButtons = new List<GameObject>();
        buttons = new List<ObjectButton>();
		Initialise();

		if (baseObject != null)
        {
			Language.ChangeContext("object", baseObject);
		}
	}



	/// <summary>
	/// Destroy only takes effect at the end of the frame, so old rows still exist while the new
	/// ones are built.
	/// </summary>
	private void ClearAll()
	{
		objectButtons.Clear();
		Objects.Clear();

		foreach( Transform t in Content.transform )
		{
			if( t.gameObject != ToInstance )
			{
				Destroy( t.gameObject );
			}
		}
	}

	/// <summary>
	/// Pre-order recursion, parent before children, so a branch's rows follow its own row. Take A
	/// with child B and grandchild C: in scene mode only A starts visible, and every item starts
	/// folded; with baseObject set, A (depth 0) and B (depth 1) are visible and C (depth 2) is
	/// hidden.
	/// </summary>
	private void AddToList( GameObject GO, ObjectItem Parent = null )
	{
		ObjectItem NewItem = new ObjectItem( GO, Parent );
		if( baseObject == null )
		{
			NewItem.Expanded = false;
			if( Parent != null )
			{
				NewItem.Visible = ObjectItem.VisibilityStatus.hidden;
			}
		}
		if( NewItem.Parent != null )
		{
			if( NewItem.Parent.Parent != null )
			{
				NewItem.Visible = ObjectItem.VisibilityStatus.hidden;
			}
		}

		Objects.Add(NewItem); 
		foreach (Transform child in GO.transform)
		{
			AddToList( child.gameObject, NewItem );
		}
	}

    void Initialise()
    {
        updateButtons();
	}

	/// <summary>
	/// Clones the template, places it at yOffset and moves yOffset down by the row height. Every
	/// child element of the row is indented by Depth*30, and leaves are pulled back 20 because they
	/// have no arrow; a leaf at depth 2 is shifted 40.
	/// </summary>
	private GameObject addButton( ObjectItem objBtn, ref float yOffset )
	{
		GameObject InstancedElement = Instantiate( ToInstance );
				
		InstancedElement.transform.SetParent( ToInstance.transform.parent, false );

		RectTransform rect = InstancedElement.GetComponent<RectTransform>();
		rect.anchoredPosition = new Vector3( 0, yOffset );
		yOffset -= rect.sizeDelta.y;
		defaultColor = InstancedElement.GetComponent<Image>().color;
		float depthoffset = objBtn.Depth * 30;
		if( !objBtn.HasChildren ) depthoffset -= 20;

		foreach (Transform child in InstancedElement.transform)
		{
			if (child.gameObject.name == "Title")
			{
				Text T = child.gameObject.GetComponent<Text>();
				if (objBtn.Obj != null)
				{
					T.text = objBtn.Obj.name;
				}
				else
				{
					T.text = NullItemName;
				}
				foreach (KeyValuePair<string, GameObject> K in ABD.AssetLinks)
				{
					if (K.Value == this.gameObject)
					{
						T.text = T.text + " (" + K.Key + ")";
						T.color = Color.green;
						break;
					}
				}
			}

			if (child.gameObject.name == "Icon")
			{

				// Only rows with children keep an arrow. A rotation of -90 marks a branch as
				// expanded; with baseObject set, only depth-0 rows start expanded, which matches
				// the depth-2 items AddToList hid.
				if (objBtn.HasChildren)
				{
					if( baseObject != null && objBtn.Depth <= 0 )
					{
						Image Icon = child.gameObject.GetComponent<Image>();
						Icon.transform.rotation = Quaternion.Euler( 0, 0, -90 );
						objBtn.Expanded = true;
					}
					else{
						objBtn.Expanded = false;
					}
					// The arrow carries its own BehaviourModelButton, whose parent is the row
					// itself; Expand relies on that parent to find the row.
					BehaviourModelButton B = child.gameObject.GetComponent<BehaviourModelButton>();
					B.List = this;
					B.G = objBtn.Obj;
				}
				else{
					child.gameObject.SetActive(false);
				}
			}
			RectTransform r = child.gameObject.GetComponent<RectTransform>();
			r.anchoredPosition += new Vector2(depthoffset, 0);
		}


		BehaviourModelButton ModelButton = InstancedElement.GetComponent<BehaviourModelButton>();
		ModelButton.List = this;
		ModelButton.G = objBtn.Obj;
		ModelButton.xOffset = objBtn.Depth * xmultiplier;
		objectButtons.Add(InstancedElement);

		// This is only the first activation; RecalculatePositions sets activation again from
		// Visible.
		if (baseObject == null && objBtn.Depth > 0) InstancedElement.SetActive(false);
		else InstancedElement.SetActive(true);
		return InstancedElement;
	}

    /// <summary>
    /// Rebuilds every row from scratch, so Expanded and Visible states from before are lost.
    /// </summary>
    public void updateButtons()
    {
		ClearAll();

        //All buttons should be listed at this level
		float yOffset = 0;

		


		//If the item list has a NULL item, put it at the start of the list, parentless
		if (NullItemName != string.Empty)
		{
			// It has no Parent, so a collapse never hides it; Depth 1 only indents it. It is
			// inserted after Objects was cleared, so it stays first.
			ObjectItem NullItem = new ObjectItem(null, null);
			NullItem.Depth = 1;
			NullItem.HasChildren = false;
			NullItem.Visible = ObjectItem.VisibilityStatus.visible;
			Objects.Insert(0, NullItem);
		}

		if ( baseObject == null )
        {
			Scene CurrentScene = SceneManager.GetActiveScene();

			GameObject[] rootObjects = CurrentScene.GetRootGameObjects();

			foreach (GameObject TangibleObject in rootObjects)
			{
				//Don't include exceptions
				if (Exceptions.Contains(TangibleObject))
				{
					continue;
				}
				else
				{
					AddToList(TangibleObject);
				}
			}
            
		}
		else
        {
			//Find the root object this is a child of
			while (baseObject.transform.parent.name != "Dynamic Object Base")
			{
				baseObject = baseObject.transform.parent.gameObject;
			}
			AddToList( baseObject );
		}


		GameObject ObjButton = null;
		foreach (ObjectItem Itm in Objects)
		{
			GameObject SingleObjectButton = addButton( Itm, ref yOffset );
			Itm.Button = SingleObjectButton;

			ObjButton = SingleObjectButton;
		}

		RectTransform listRectangleSizeInEditor = ObjButton.GetComponent<RectTransform>();

		// When nothing is lit yet, the first row, which is the null row if there is one, gets the
		// highlight colour.
		if (NullItemName != null && CurrentlyLit == null)
        {
			CurrentlyLitButton = Objects[0].Button;
			Image NullItemImage = CurrentlyLitButton.GetComponent<Image>();
			NullItemImage.color = HighlightButtonColour;

		}
		//Set the size of the contents 
		RectTransform sizeRectContent = Content.GetComponent<RectTransform>();
		// yOffset is negative after stacking, so its negation is the total height of all rows,
		// counting hidden ones too.
		sizeRectContent.sizeDelta = new Vector2(sizeRectContent.sizeDelta.x, -yOffset );

		RecalculatePositions();
	}

	/// <summary>
	/// The clicked component sits on the arrow, so the row is found by matching its parent against
	/// each item's Button.
	/// </summary>
	public void Expand(GameObject Obj, BehaviourModelButton B )
	{
		ObjectItem FoundObject = null;
		foreach (ObjectItem Itm in Objects)
		{
			if( Itm.Button == B.transform.parent.gameObject )
			{
				FoundObject = Itm;
				break;
			}
		}

		if( FoundObject == null ) return;
		
		if( FoundObject.Expanded )
		{
			CollapseTreeSection( FoundObject );
		}
		else
		{
			ExpandTreeSection( FoundObject );
		}
	}

	/// <summary>
	/// Showing stops at items that are folded, so their branches stay hidden; hiding goes all the
	/// way to the leaves. Each call scans all of Objects to find children.
	/// </summary>
	private void SetStatusOnAll( ObjectItem O, ObjectItem.VisibilityStatus Stat )
	{
		O.Visible = Stat;
		
		if( Stat == ObjectItem.VisibilityStatus.visible && !O.Expanded ) return;

		foreach (ObjectItem Itm in Objects)
		{
			if( Itm.Parent == O )
			{
				SetStatusOnAll( Itm, Stat );
			}
		}		
	}


	private void CollapseTreeSection( ObjectItem OI )
	{
		OI.Expanded = false;
		// A rotation of 0 marks the arrow as folded, and -90 as expanded.
		foreach( Transform t in OI.Button.transform )
		{
			if (t.name == "Icon")
			{
				t.rotation = Quaternion.Euler(0, 0, 0);
			}
		}


		foreach (ObjectItem Itm in Objects)
		{
			if( Itm.Parent == OI )
			{
				SetStatusOnAll( Itm, ObjectItem.VisibilityStatus.hidden );
			}
		}
		RecalculatePositions();
	}

	private void ExpandTreeSection( ObjectItem OI )
	{
		OI.Expanded = true;
		foreach( Transform t in OI.Button.transform )
		{
			if (t.name == "Icon")
			{
				t.rotation = Quaternion.Euler(0, 0, -90);
			}
		}


		foreach (ObjectItem Itm in Objects)
		{
			if( Itm.Parent == OI )
			{
				SetStatusOnAll( Itm, ObjectItem.VisibilityStatus.visible );
			}
		}
		RecalculatePositions();
	}

	/// <summary>
	/// Stacks rows from the top and leaves hidden rows inactive without taking space. With rows 30
	/// high and A visible, B hidden, C visible, A sits at 0, B at -30 (inactive) and C at -30.
	/// </summary>
	private void RecalculatePositions()
	{
		float yPos = 0;
		foreach (ObjectItem Itm in Objects)
		{

			RectTransform R = Itm.Button.GetComponent<RectTransform>();
			R.anchoredPosition = new Vector3( 0, yPos );
			
			if( Itm.Visible == ObjectItem.VisibilityStatus.hidden )
			{
				Itm.Button.SetActive(false);
			}
			else{
				yPos -= R.sizeDelta.y;
				Itm.Button.SetActive(true);
			}
		}		
	}

	/// <summary>
	/// Selecting a new object first removes the old highlight and restores the colour of the old
	/// button. Selecting the null row (Obj null) clears CurrentlyLit and adds no highlight, and in
	/// scene mode the context then switches to "world".
	/// </summary>
	public void Toggle( GameObject Obj, BehaviourModelButton B )
	{
		ObjectButton Btn = null;
		int Index = 0;
		foreach( ObjectButton O in buttons )
		{
			if( O.obj == Obj )
			{
				Btn = O;
				Index = buttons.IndexOf(O);
				break;
			}
		}

		//Go through all the buttons and search for one that uses this object
		GameObject Button = null;
		foreach( GameObject B1 in objectButtons )
		{
			if( B1.GetComponent<BehaviourModelButton>().G == Obj )
			{
				Button = B1;
				break;
			}
		}



		Color defaultCol = defaultColor;

		//If an object is already lit, turn off that colour
		if( CurrentlyLit != null && CurrentlyLit != Obj )
		{								
			Image BtnColor = CurrentlyLitButton.GetComponent<Image>();
			BtnColor.color = defaultColor;
			CurrentlyLit = RemoveHighlight( CurrentlyLit );
		}

		// Covers the start-up case where updateButtons coloured the first row while no object was
		// lit.
		if ( CurrentlyLit == null && CurrentlyLitButton != null )
		{									
			Image BtnColor = CurrentlyLitButton.GetComponent<Image>();
			BtnColor.color = defaultColor;		
		}

		if( CurrentlyLit != Obj )
		{
			CurrentlyLit = AddHighlight( Obj );
			defaultCol = HighlightButtonColour;
		}
		CurrentlyLitButton = B.gameObject;
		Image BtnColor2 = B.gameObject.GetComponent<Image>();		
		BtnColor2.color = defaultCol;
		
        // With baseObject set, the context stays on the base object, and only the active asset
        // follows the selection.
        if (baseObject != null)
        {
			Language.ChangeContext("object", baseObject);
			if (CurrentlyLit != null) ABD.SetActiveAsset(CurrentlyLit);
        }
		else
		{			
			if (CurrentlyLit == null)
			{
				Language.ChangeContext("world", null);
			}
			else
            {
				Language.ChangeContext("object", CurrentlyLit);
				ABD.SetActiveAsset(CurrentlyLit);
			}

		}

	}


	/// <summary>
	/// An object without meshes gets a clone of IndicatorObject parented to it. Otherwise each
	/// active mesh object not tagged "Waypoint" gets an InteractionBeacon. Obj is returned so that
	/// the caller stores it in CurrentlyLit.
	/// </summary>
	public GameObject AddHighlight( GameObject Obj )
	{
		MeshFilter[] Mfs = Obj.GetComponentsInChildren<MeshFilter>();
		if( Mfs.Length <= 0 )
		{
			TempIndicator = Instantiate( IndicatorObject );
			TempIndicator.transform.position = Obj.transform.position;
			TempIndicator.transform.parent = Obj.transform;
		}
		else{
			foreach (MeshFilter M in Mfs)
			{
				if (M.gameObject.activeSelf && M.gameObject.tag != "Waypoint")
				{
					InteractionBeacon INB = M.gameObject.AddComponent<InteractionBeacon>();
					INB.Highlight = HighlightMaterial;
					INB.Active = true;
					INB.SetColor(new Color(255, 185, 0));
				}
			}
		}

		return Obj;
	}

	/// <summary>
	/// Only one TempIndicator is tracked; all beacons under Obj are destroyed, and null is returned
	/// so that the caller clears CurrentlyLit.
	/// </summary>
	public GameObject RemoveHighlight( GameObject Obj )
	{
		if( TempIndicator != null )
		{
			Destroy( TempIndicator );
		}
		InteractionBeacon[] Beacons = Obj.GetComponentsInChildren<InteractionBeacon>();
		foreach (InteractionBeacon B in Beacons)
		{
			Destroy( B );
		}

		return null;
	}





}
