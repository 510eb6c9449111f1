/*
 * Builds a collapsible, scrollable tree of display-mode buttons and turns clicks on them into
 * changes of the active display mode held by DisplayModeBase. RefreshList calls IsPresent to mark
 * which modes the builder reported, groups consecutive submodes under a header, adds the "Special
 * Modes" and "Others" groups, then hands the tree to CreateTreeUI. CreateTreeUI clones one button
 * per visible node, and RecalcTreePositions stacks the rows and hides the children of closed
 * groups. SearchDisplayModes replaces the tree with a flat list of matches. SelectDisplayMode
 * either sets ModeName/SubModeName at once or opens PopupUI, and the choice returns through
 * HandleMe, HandleComparison or HandleFinder, with ChosenMode and PopupCompareMode carrying state
 * between the click and the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UITransition subclass whose UIIn and UIRestore overrides rebuild the whole list each time the
/// panel is shown or restored.
/// </summary>
public class VisionModeUI : UITransition
{
    /// <summary>
    /// Template row: each list button is a clone of it placed under the same parent, its anchored y
    /// is the top from which rows are stacked, and EraseList never destroys it.
    /// </summary>
    public GameObject VMButton;
    /// <summary>
    /// Hidden by SelectDisplayMode when a mode is deselected.
    /// </summary>
    public GameObject StyleSegment;
    public GameObject StyleButton;
    /// <summary>
    /// ModeList and ButtonList are the two tabs switched by ChangeMode, and only one of them is
    /// active at a time.
    /// </summary>
    public GameObject ModeList;
    public GameObject ButtonList;
    /// <summary>
    /// ModeButton and ButtonButton mark the active tab with full alpha and the inactive one with
    /// 0.25 alpha.
    /// </summary>
    public Image ModeButton;
    public Image ButtonButton;
    /// <summary>
    /// Cleared whenever the tab changes or a mode is selected.
    /// </summary>
    public InputField Search;
    /// <summary>
    /// Read by the list-building code; SelectDisplayMode, HandleMe, HandleComparison, HandleFinder
    /// and IsPresent instead fetch a DisplayModeBase from DataCore into a local of the same name.
    /// </summary>
    public DisplayModeBase DMB;
	/// <summary>
	/// Toggle sprite for rows without a Children list; ParentNode is used for rows that have one,
	/// even an empty one.
	/// </summary>
	public Sprite LeafNode;
	public Sprite ParentNode;
	public GameObject CustomModeOptions;
    /// <summary>
    /// Builder.PropertiesPresent holds the mode names that IsPresent tests, and so decides which
    /// ordinary modes appear in the tree.
    /// </summary>
    public OptimisedEnvBuild Builder;
    /// <summary>
    /// Runs parallel to DMB.DisplayModes by index; it stays null until IsPresent first runs, and
    /// IsModePresent and SelectDisplayMode build it on demand.
    /// </summary>
    private bool[] PresentMap;

    private bool OverviewVisible;
    /// <summary>
    /// Lower-cased, trimmed search text; an empty value means the full tree is shown.
    /// </summary>
    private string ModeFilter = string.Empty;
	/// <summary>
	/// One entry per cloned button, in the same order as the flattened list in CreateTreeUI, so a
	/// button's TreeID is its index here.
	/// </summary>
	private List<TreeItem> TreeItems = new List<TreeItem>();
    /// <summary>
    /// Mode name kept between opening a popup and its callback; the comparison branches use it as
    /// the second operand, and it can carry a " - SubType" suffix.
    /// </summary>
    private string ChosenMode = string.Empty;
    /// <summary>
    /// Comparison code chosen for the popup flow: SelectDisplayMode stores its Comparison argument
    /// here, and HandleComparison overwrites it with "AND", "VS", "ADD", "MIN", "MAX" or "AVG".
    /// </summary>
    public string PopupCompareMode = string.Empty;

    public PopupListMenu PopupUI;
    /// <summary>
    /// Green while no tree row is marked as the current mode; CreateTreeUI turns it white when a
    /// row's toggle is highlighted.
    /// </summary>
    public Image NormalToggle;

    /// <summary>
    /// While true, SelectDisplayMode switches DMB.Voxelise off when VR is enabled.
    /// </summary>
    private bool First = true;

	/// <summary>
	/// Logical node built before any button exists: Name is the shown text, VMode is the mode name
	/// passed to the button (empty for pure group headers), and a non-null Children marks a parent
	/// row.
	/// </summary>
	private class TreeListItem {
		public string Name;
		public string VMode;
        public DisplayModeInfo Mode;
		/// <summary>
		/// Zero for top-level rows; CreateTreeUI sets 1 on children, which indents them by 20 units
		/// and narrows them by the same amount.
		/// </summary>
		public int ItemDepth;
		public bool Open;
		public List<TreeListItem> Children;
		public string Parent = string.Empty;
        /// <summary>
        /// When false, CreateTreeUI keeps the row's "Compare" control hidden even while a submode
        /// is displayed.
        /// </summary>
        public bool ShowExtra = true;
	}

	/// <summary>
	/// Layout state for one cloned button, read by RecalcTreePositions and flipped by ToggleItem,
	/// Collapse and Expand.
	/// </summary>
	private class TreeItem {
		public float Offset;
		/// <summary>
		/// Number of rows directly after this one that have a greater ItemDepth; a closed row hides
		/// exactly that many.
		/// </summary>
		public int TotalChildren;
		public RectTransform Trx;
		public bool Open;
	}

    #region SEARCHING
    /// <summary>
    /// Called with the raw search text. It matches mode names by case-insensitive substring against
    /// every entry in DMB.DisplayModes, including special modes and modes not in PresentMap, and
    /// shows them as children of one open "Search Results" header.
    /// </summary>
    public void SearchDisplayModes(string S)
    {
        // For example "  TEMP " becomes "temp", which matches "Temperature - Max" once that name
        // is lower-cased at the comparison below.
        ModeFilter = S.Trim().ToLower();

        // An empty filter restores the normal grouped tree rather than showing an empty results
        // header.
        if (ModeFilter == string.Empty)
        {
            RefreshList();
            return;
        }
        RectTransform t = VMButton.GetComponent<RectTransform>();

        //Erase old buttons
        EraseList();

        List<TreeListItem> Tree = new List<TreeListItem>();
        TreeListItem Hit = new TreeListItem();
        Hit.Children = new List<TreeListItem>();
        Hit.Name = "Search Results";
        // Opened so that the matches are visible at once without expanding the header.
        Hit.Open = true;
        // An empty VMode means the header row selects nothing and is never highlighted as the
        // current mode.
        Hit.VMode = string.Empty;
        Hit.Parent = string.Empty;

        foreach (DisplayModeInfo DMI in DMB.DisplayModes)
        {
            if (!DMI.Name.ToLower().Contains(ModeFilter))
                continue;

            TreeListItem TLI = new TreeListItem();

            TLI.Name = DMI.Name;
            // Matches get no Children list, so each shows the leaf sprite and has no rows to hide.
            TLI.Open = false;
            TLI.VMode = DMI.Name;
            TLI.Parent = string.Empty;

            Hit.Children.Add(TLI);
        }

        Tree.Add(Hit);

        //Display them
        CreateTreeUI(Tree);
    }

    #endregion

    /// <summary>
    /// Any value other than "modes" selects the button tab. The search box is emptied on both
    /// paths.
    /// </summary>
    public void ChangeMode(string s)
    {
        Search.text = string.Empty;
        if (s == "modes")
        {
            ModeList.SetActive(true);
            ButtonList.SetActive(false);
            ModeButton.color = new Color(1, 1, 1, 1);
            ButtonButton.color = new Color(1, 1, 1, 0.25f);
        }
        else
        {
            ModeList.SetActive(false);
            ButtonList.SetActive(true);
            ModeButton.color = new Color(1, 1, 1, 0.25f);
            ButtonButton.color = new Color(1, 1, 1, 1);
        }
    }

    /// <summary>
    /// x must be a valid index into DMB.DisplayModes; the map is built on first use and then reused
    /// until IsPresent runs again.
    /// </summary>
    public bool IsModePresent(int x)
    {
        if (PresentMap == null)
            IsPresent();

        return PresentMap[x];
    }


    /// <summary>
    /// Marks each mode whose name appears in Builder.PropertiesPresent, and also any earlier mode
    /// whose name equals that mode's SubModeOf, so a parent header shows when any of its submodes
    /// does. For example, if "Noise - Day" at index 5 is present and has SubModeOf "Noise", and
    /// "Noise" sits at index 3, then both index 5 and index 3 become true.
    /// </summary>
    public void IsPresent()
    {
        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        // A fresh array on each call, so modes no longer reported by the builder drop back to
        // false.
        PresentMap = new bool[DMB.DisplayModes.Length];

        // Which ones ARE present?
        for (int j = 0; j < DMB.DisplayModes.Length; j++)
        {
            string S = DMB.DisplayModes[j].Name;

            if (Builder.PropertiesPresent.Contains(S))
            {
                string Sub = DMB.DisplayModes[j].SubModeOf;

                // ...and Add it to the list of what's present...
                if (Sub != string.Empty)
                {
                    // Scans only backwards from j-1, so a parent placed after its submode in the
                    // array is not marked; every earlier entry with that name is marked.
                    for (int z = j - 1; z >= 0; z--)
                    {
                        if (DMB.DisplayModes[z].Name == Sub)
                        {
                            PresentMap[z] = true;
                        }
                    }
                }

                PresentMap[j] = true;
            }
        }
    }

    public void RefreshVRList()
    {

    }

    /// <summary>
    /// Rebuilds the full tree in four passes: present non-special modes in array order, grouping of
    /// consecutive siblings, the "Special Modes" group inserted at the top, and the "Others" group
    /// appended at the end, then the buttons.
    /// </summary>
    public void RefreshList()
    {
        // Recomputed on every refresh so the list follows the builder's current property set.
        IsPresent();

		// Sort the submodes into groups...
		List<TreeListItem> Modes = new List<TreeListItem>();
        // Index into DisplayModes for the PresentMap lookup; it is incremented before either
        // continue, so it stays aligned with the loop.
        int j = -1;
		foreach(DisplayModeInfo DMI in DMB.DisplayModes)
		{
            j++;

            // Special modes are left out here and added later under their own header, whether or
            // not they are present.
            if (DMI.Special != DisplayModeInfo.SpecialMode.none)
                continue;

            if (!PresentMap[j])
                continue;

			string N = DMI.Name;
			
			TreeListItem TLI = new TreeListItem();
			TLI.Name = N;
			TLI.VMode = N;
            TLI.Mode = DMI;
            // Holds the SubModeOf string, which the grouping pass uses to recognise siblings.
            TLI.Parent = DMI.SubModeOf;

			Modes.Add(TLI);
		}

        //..and work out what their tree parents should be
		TreeListItem Last = null;
        // Last top-level item seen; when a sibling follows it, this item is turned in place into
        // the group header.
        TreeListItem Parent = null;

		List<TreeListItem> Absorbed = new List<TreeListItem>();
		// SubModeOf of the current run; runs are only recognised between consecutive entries, so a
		// different mode in between starts a new run.
		string ParentItem = string.Empty;

        // Example: "Noise - Day" then "Noise - Night", both with SubModeOf "Noise". The first goes
        // to the else branch and is renamed "Noise". The second matches, so the first becomes
        // header "Noise" holding a copy named "Day", and the second is renamed "Night" and added
        // after it.
        foreach (TreeListItem TLI in Modes)
        {
            // Requiring a non-empty ParentItem keeps modes without a SubModeOf from ever being
            // grouped together.
            if (TLI.Parent == ParentItem && ParentItem != string.Empty)
            {
                //	N is presently a child of M
                if (Last == null)
                {
                    TreeListItem TLI2 = new TreeListItem();

                    try
                    {
                        // Strips "Parent - " from the full mode name; for "Noise - Day" that is
                        // Substring(5 + 3) = "Day". Substring throws ArgumentOutOfRangeException
                        // when the name is too short, and the catch then keeps the full name.
                        TLI2.Name = Parent.VMode.Substring(Parent.Parent.Length + 3);
                    }
                    catch
                    {
                        TLI2.Name = Parent.Name;
                    }

                    TLI2.VMode = Parent.VMode;
                    TLI2.Mode = Parent.Mode;

                    TLI2.Parent = Parent.Parent;
                    // The existing object keeps its place in Modes and becomes the header, while
                    // the copy TLI2 carries its mode as the first child.
                    Last = Parent;

                    Last.Children = new List<TreeListItem>();
                    Last.Children.Add(TLI2);

                    Last.Name = TLI.Parent;
                    // The header loses its mode so that clicking it selects nothing and it is
                    // never highlighted as the current mode.
                    Last.VMode = string.Empty;
                    Last.Mode = null;
                    // Groups start collapsed, and RecalcTreePositions hides their children until
                    // they are opened.
                    Last.Open = false;
                }

                try
                {
                    // Same prefix strip as above; on an exception the child keeps its full name.
                    TLI.Name = TLI.Name.Substring(TLI.Parent.Length + 3);
                }
                catch
                {

                }
                Last.Children.Add(TLI);
                // Children are removed from Modes after the loop, because removing them during the
                // foreach would make the enumerator throw InvalidOperationException.
                Absorbed.Add(TLI);
            }
            else
            {
                // A non-matching entry ends any run and becomes the next candidate header.
                Last = null;
                Parent = TLI;

                ParentItem = TLI.Parent;

                // The display name keeps only the text before the first '-', so an ungrouped
                // "Noise - Day" shows as "Noise"; a name without '-' is kept whole apart from
                // trimming.
                string[] S = TLI.Name.Split('-');
                TLI.Name = S[0].Trim();
            }
        }

        foreach (TreeListItem R in Absorbed)
            Modes.Remove(R);

        //..and other special modes
        {
            // False until the first special mode is met; the header is then created once, and
            // later special modes find it again at Modes[0].
            bool NewModeNext = false;
            TreeListItem SpecialModeParent = null;

            foreach (DisplayModeInfo DMI in DMB.DisplayModes)
            {
                if (DMI.Special == DisplayModeInfo.SpecialMode.none)
                    continue;

                if (!NewModeNext)
                {
                    SpecialModeParent = new TreeListItem();

                    SpecialModeParent.Name = "Special Modes";
                    SpecialModeParent.VMode = "Special Modes";
                    SpecialModeParent.Mode = null;

                    SpecialModeParent.Parent = string.Empty;
                    SpecialModeParent.Open = true;
                    SpecialModeParent.Children = new List<TreeListItem>();

                    // Insert at index 0 places "Special Modes" above every ordinary mode, and Open
                    // true shows its children straight away.
                    Modes.Insert(0, SpecialModeParent);

                    NewModeNext = true;
                }
                else
                {
                    // Relies on nothing else having been inserted at index 0 since the header was
                    // added in this loop.
                    SpecialModeParent = Modes[0];
                }

                //	N is presently a child of M
                string N = DMI.Name;

                TreeListItem TLI = new TreeListItem();
                TLI.Name = N;
                TLI.VMode = N;
                TLI.Mode = DMI;
                TLI.Parent = SpecialModeParent.Name;

                SpecialModeParent.Children.Add(TLI);
            }
			
			//..and other special modes
            foreach (DisplayModeInfo DMI in DMB.DisplayModes)
            {
                // Each entry named "Others" adds a closed group at the end of the list, whose
                // children are all modes with SubModeOf "Others", taken without checking
                // PresentMap.
                if (DMI.Name != "Others")
                    continue;

                //	N is presently a child of M
                string N = DMI.Name;

                TreeListItem TLI = new TreeListItem();
                TLI.Name = N;
                TLI.VMode = N;
                TLI.Mode = DMI;
                TLI.Parent = string.Empty;

                // The header ends with no DisplayModeInfo but keeps VMode "Others", which its
                // button receives.
                TLI.Mode = null;
                TLI.Open = false;
                TLI.Children = new List<TreeListItem>();

                Modes.Add(TLI);

                // The Kids go here
                foreach(DisplayModeInfo DMI2 in DMB.DisplayModes)
                {
                    if (DMI2.SubModeOf != "Others")
                        continue;

                    N = DMI2.Name;
    
                    TreeListItem TLIb = new TreeListItem();
                    TLIb.Name = N;
                    TLIb.VMode = N;
                    TLIb.Mode = DMI;
                    TLIb.Parent = TLI.Name;
                    // These children never show the Compare control.
                    TLIb.ShowExtra = false;

                    TLI.Children.Add(TLIb);
                }
            }



            // Rebuild all our UI
            CreateTreeUI(Modes);
        }
    }

    /// <summary>
    /// Walks TreeItems in order and gives visible rows consecutive slots 32 units apart below
    /// VMButton's y. Skip counts down the rows still to hide after a closed parent. For example, a
    /// closed header in slot 1 with TotalChildren 3 hides the next three rows, and the following
    /// row takes slot 2 at Y - 64.
    /// </summary>
    private void RecalcTreePositions()
    {
		// Starting at 1 puts the first row one slot below the template.
		float j = 1;
		
		float Y;
		Y = VMButton.GetComponent<RectTransform>().anchoredPosition.y;
		int Skip = 0;	
				
		foreach(TreeItem TI in TreeItems)
		{
			// Is this a descendant of something that isn't visible?
			if (Skip > 0)
			{
				Skip--;
				TI.Trx.gameObject.SetActive(false);
				continue;
			}
			
			// Work out if we have children, and what those would be
			if (TI.TotalChildren != 0 && !TI.Open)
				Skip = TI.TotalChildren;
			
			TI.Trx.gameObject.SetActive(true);
			
			// Only y changes; the x indent set in CreateTreeUI is kept.
			TI.Trx.anchoredPosition = new Vector3(TI.Trx.anchoredPosition.x, Y - 32 * j, 0f);
			
			j++;
		}

		// In VR the VR panels are refreshed after every relayout, so expanding or collapsing rows
		// is mirrored there.
		if (VRCameraState.VREnabled)
		{
			VRUI.RefreshDisplayMode();
			VRUIPanel.RefreshDisplayMode();
		}
    }
	
	
	/// <summary>
	/// id is the TreeID given to the row's UIVMButton, which is its index in TreeItems.
	/// </summary>
	public void ToggleItem(int id)
	{
		if (!TreeItems[id].Open)
			TreeItems[id].Open = true;
		else
			TreeItems[id].Open = false;
		
		RecalcTreePositions();		
	}

    /// <summary>
    /// Forces the row closed whatever its state, then lays the rows out again.
    /// </summary>
    public void Collapse(int id)
    {
        TreeItems[id].Open = false;
        RecalcTreePositions();
    }

    /// <summary>
    /// Forces the row open, then lays the rows out again.
    /// </summary>
    public void Expand(int id)
    {
        TreeItems[id].Open = true;
        RecalcTreePositions();
    }

	/// <summary>
	/// Flattens the tree one level deep, adds an optional highlighted row, clones one button per
	/// item, counts each row's descendants, fills its text, Compare control and toggle, indents it,
	/// sizes the container, and finally calls RecalcTreePositions to hide closed groups.
	/// </summary>
	private void CreateTreeUI(List<TreeListItem> Tree)
	{
		// Cleared so that indices restart at 0 and match the new TreeIDs.
		TreeItems.Clear();

        RectTransform t = VMButton.GetComponent<RectTransform>();

        //Erase old buttons
        if (VMButton.transform.parent.childCount > 2)
        {
            EraseList();
        }

        // True when a mode is selected (not empty and not "None") and its submode is neither
        // "Everything" nor "All"; only then are Compare controls shown on rows.
        bool DisplayingSubMode = false;
        if (DMB.ModeName != "None" && DMB.ModeName != string.Empty)
        {
            if (DMB.SubModeName != "Everything" && DMB.SubModeName != "All")
            {
                DisplayingSubMode = true;
            }
        }

        // Reset to green on each rebuild; the toggle loop below turns it white if a row matches
        // the current mode.
        NormalToggle.color = Color.green;
        //	Work out where we're starting from
        float Y;
		Y = VMButton.GetComponent<RectTransform>().anchoredPosition.y;
		
		float j = 1;
		int k = -1;


		List<TreeListItem> Modes = new List<TreeListItem>();

		// Work out whats being fed in and what must be turned out
		// by using the Selection List across all these heirachies
		foreach(TreeListItem TLI in Tree)
		{
			Modes.Add(TLI);
			
			if (TLI.Children == null)
				continue;
			
			foreach(TreeListItem TLI2 in TLI.Children)
			{
				TLI2.ItemDepth = 1;
				Modes.Add(TLI2);
			}
		}

		// Are we currently in a Submode?
		bool Highlighted = false;

		// A ModeName starting with '*' adds a top row showing the name without the '*'. It has an
		// empty VMode and no Compare control, and Highlighted makes its toggle the green one.
		if (DMB.ModeName != string.Empty && DMB.ModeName[0] == '*')
		{
			TreeListItem TLI = new TreeListItem();
			TLI.Children = null;
			TLI.ItemDepth = 0;
			TLI.Name = DMB.ModeName.Substring(1);
			TLI.Parent = string.Empty;
            TLI.ShowExtra = false;
			TLI.VMode = string.Empty;
			Modes.Insert(0, TLI);
			
			Highlighted = true;
		}

		//	Crate all the buttons and name them, etc, and create their tree info data
		k = -1;
		foreach(TreeListItem TLI in Modes)
		{
			k++;
			string S = TLI.Name;
	
			// Create the button.
			GameObject NewObj = GameObject.Instantiate(VMButton);
            // Added in the same order as Modes, so k is both this row's TreeItems index and its
            // TreeID.
            TreeItem N = new TreeItem();
			TreeItems.Add(N);
			
			// Work out the y offset, and work out if we have kids
			N.Offset = j * 32 + Y;
			N.TotalChildren = 0;
			N.Trx = NewObj.GetComponent<RectTransform>();			
			N.Open = TLI.Open;
			
			try
			{
				// Counts the following rows deeper than this one until a row at the same or lower
				// depth is met. For Noise at k=4 with children at 5 and 6 and X at 7, the count is
				// 2. For the last row, Modes[l] is out of range, and the empty catch leaves the
				// count at 0.
				int l = k + 1;
				
				if (k < Modes.Count)
				while (Modes[l].ItemDepth > Modes[k].ItemDepth)
				{
					N.TotalChildren++;
					l++;
					
					if (l >= Modes.Count)
						break;
				}
			}
			catch	{	}
			

            // Create the button object in the right part of the UI
            NewObj.transform.SetParent(VMButton.transform.parent, false);

            RectTransform rt = NewObj.GetComponent<RectTransform>();		
			
			bool NotSubMenu = true;
			
			foreach (Transform T in rt.transform)
			{
				if (T.name == "Name")
				{
					T.gameObject.GetComponent<Text>().text = S;
				}

				if (T.name == "Compare")
				{
					// Hidden by default. When shown, its UIVMButton gets the row's mode and
					// Compare "?", which SelectDisplayMode treats as a request for the comparison
					// popup.
					T.gameObject.SetActive(false);
                    if (DisplayingSubMode && TLI.ShowExtra)
                    {
                        T.gameObject.SetActive(true);
                        UIVMButton UIVM = T.gameObject.GetComponent<UIVMButton>();
                        UIVM.VMName = TLI.VMode;
                        UIVM.Compare = "?";
                        NotSubMenu = false;
                    }

                }
			}

            if (NotSubMenu)
            {
                rt.anchoredPosition = new Vector2(0, rt.anchoredPosition.y);
            }

            // If we have children, present a triangle
            bool HasChildren = false;
			
			if (TLI.Children != null)
				HasChildren = true;
			
			// The sprite is chosen by whether Children is non-null, not by how many children there
			// are.
			Sprite Access = ParentNode;
			if (!HasChildren)
				Access = LeafNode;
			
			foreach (Transform T in NewObj.transform)
			{
				if (T.gameObject.name == "Toggle")
				{
					Image I = T.gameObject.GetComponent<Image>();
					I.sprite = Access;
					I.color = Color.white;
					
					// Green marks the current mode: either the pending '*' row or the row whose
					// VMode equals DMB.ModeName. Clearing Highlighted leaves the '*' case on one
					// row only, and NormalToggle turns white whenever a row is marked.
					if (Highlighted || (DMB.ModeName == TLI.VMode && TLI.VMode != string.Empty))
					{
						I.color = Color.green;		
                        NormalToggle.color = Color.white;
						Highlighted = false;
					}
				}
			}

			// Now set each button up
			UIVMButton UIV = NewObj.GetComponent<UIVMButton>();
			// VMName and VMMode both receive the full mode name, which the button passes on when
			// clicked, and TreeID lets it call ToggleItem with the right index.
			UIV.VMName = TLI.VMode;
			UIV.VMMode = TLI.VMode;
			UIV.TreeID = k;
				
			NewObj.SetActive(true);
			
			// Indent this button if it's part of a branch
			if (j != 0)
			{
				RectTransform RT = NewObj.GetComponent<RectTransform>();
				if (RT != null)
				{
					RT.anchoredPosition = new Vector2(0 + (TLI.ItemDepth * 20), 0 - j * 32 + Y);
					RT.sizeDelta = new Vector3(RT.sizeDelta.x - (TLI.ItemDepth * 20), RT.sizeDelta.y);
				}
			}
			
			// Counts rows, so after the loop j equals the number of items plus one.
			j = j + 1;
		}
		
		// Resize and reposition the container so it fits the buttons perfectly
		if (j > 4)
		{
			RectTransform RT = VMButton.transform.parent.gameObject.GetComponent<RectTransform>();
			RT.sizeDelta = new Vector2(0, j * 32);
			
			ScrollRect SR = VMButton.transform.parent.parent.GetComponent<ScrollRect>();
			SR.verticalNormalizedPosition = 1;
		}
		
		// Needed because rows were placed as if every group were open; this pass hides the
		// children of closed groups and closes the gaps.
		RecalcTreePositions();
	}

    #region Style LIST
    /// <summary>
    /// Destroys every sibling of StyleButton except the template itself and objects named
    /// "StyleButton" or "Style". The child count is read once, and Unity's Destroy takes effect
    /// after the current frame's update, so GetChild indices stay valid throughout the loop.
    /// </summary>
    private void EraseStyleSegment()
    {
        for (int i = StyleButton.transform.parent.childCount, j = 0; j < i; j ++)
        {
            GameObject Go2 = StyleButton.transform.parent.GetChild(j).gameObject;
            if (Go2 == StyleButton)
                continue;

            if (Go2.name == "StyleButton")
                continue;

            if (Go2.name == "Style")
                continue;

            Destroy(Go2);
        }
    }
	
	/// <summary>
	/// Clears cloned rows from the list container while keeping the template and the objects named
	/// "Style", "ModeButton" and "InputField". As in EraseStyleSegment, the count is read once and
	/// the deferred Destroy keeps indices stable.
	/// </summary>
	private void EraseList()
    {
        for (int i = VMButton.transform.parent.childCount, j = 0; j < i; j ++)
        {
            GameObject Go2 = VMButton.transform.parent.GetChild(j).gameObject;
            if (Go2 == VMButton)
                continue;

            if (Go2.name == "Style")
                continue;

            if (Go2.name == "ModeButton")
                continue;

            // "Overview" is kept and shown only while ARDIHistoryPlayback reports Comparing;
            // OverviewVisible records the result.
            if (Go2.name == "Overview")
            {
                if (DataCore.GetCore().GetComponent<ARDIHistoryPlayback>().Comparing)
                {
                    Go2.SetActive(true);
                    OverviewVisible = true;
                    continue;
                }
                else
                {
                    Go2.SetActive(false);
                    OverviewVisible = false;
                    continue;
                }
            }

            if (Go2.name == "InputField")
                continue;

			Destroy(Go2);
        }
    }


    #endregion

    // Change the current display mode...
    public void SelectDisplayMode(string Mode, string SubType, GameObject Gx, string Comparison = "", bool TogglePanel = false)
    {
        // Entry point for a clicked row. An empty Mode deselects, "Overview" is set directly, and
        // Comparison "?" opens the comparison popup. Otherwise the mode is looked up: VS and AND
        // build a combined mode from the current mode and Mode, and ADD, MIN, MAX and AVG use
        // PopupCompareMode with ChosenMode. Failing all of these, ModeName and SubModeName are set
        // and the list is rebuilt. It is stored first so that HandleMe sees the same comparison
        // code after a submode popup.
        PopupCompareMode = Comparison;
        Debug.Log("Switching Mode: '" + Mode + "' / '" + SubType + "'");
        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        Search.text = string.Empty;

        // If we deselected the mode
        if (Mode == string.Empty)
        {
            StyleSegment.SetActive(false);
            DMB.ModeName = string.Empty;
            DMB.SubModeName = string.Empty;

            if (TogglePanel)
            {
                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");
            }
            return;
        }
        
        if (First)
        { 
            if (VRCameraState.VREnabled)
            {
                DMB.Voxelise = false;
            }
        }


        // If we selected something to compare in VR
        if (Mode == "Overview")
        {
            DMB.ModeName = Mode;
            DMB.SubModeName = SubType;

            if (TogglePanel)
            {
                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");
            }
        }
        else if (Comparison == "?")
        {
            PopupUI.gameObject.SetActive(true);
            PopupUI.Items = new List<string>();

            // Can this thing find highest/lowest?
            bool AreDoubleColours = false;
            foreach (DisplayModeInfo DMI in DMB.DisplayModes)
            {
                if (DMI.Name == Mode && DMI.ColourLookup != null)
                {
                    AreDoubleColours = true;
                    break;
                }
            }

            if (DMB.ModeName == Mode)
            {
                PopupUI.Items.Add("Show Highest Value");
                PopupUI.Items.Add("Show Lowest Value");
                PopupUI.ClickHandler = HandleFinder;
            }
            else
            {
                PopupUI.Items.Add("Show Together");

                if (!AreDoubleColours)
                {
                    PopupUI.Items.Add("Maximum");
                    PopupUI.Items.Add("Minimum");
                    PopupUI.Items.Add("Average");

                    PopupUI.Items.Add("Difference");
                    PopupUI.Items.Add("Sum");
                }

                PopupUI.ClickHandler = HandleComparison;
            }
            // For example Mode "Noise" with SubType "Day" gives ChosenMode "Noise - Day", the
            // operand HandleComparison combines with the current mode.
            ChosenMode = Mode;

            if (SubType != string.Empty)
                ChosenMode += " - " + SubType;

            PopupUI.PopupAt(0, 0, PopupListMenu.AppearOnSide.right, Gx, "Select Comparison Type");
			// In VR the same popup object is also handed to the VR panel.
			if (VRCameraState.VREnabled)
				VRUIPanel.Popup(PopupUI.gameObject);
        }
        else
        {

            // Get the current mode's info
            foreach (DisplayModeInfo DMI in DMB.DisplayModes)
            {
                if (DMI.Name == Mode)
                {
                    // If it has more than one submode
                    if (DMI.SubModeOf != string.Empty)
                    {
                        List<string> Options = new List<string>();

                        int z = -1;

                        // See what other submode's exist - and present them as an option to select...
                        foreach (DisplayModeInfo DMI2 in DMB.DisplayModes)
                        {
                            z++;

                            // Builds PresentMap through RefreshList if it has never been filled,
                            // since the loop indexes it by z.
                            if (PresentMap == null)
                                RefreshList();

                            if (!PresentMap[z])
                                continue;

                            if (DMI2.SubModeOf == DMI.SubModeOf)
                            {
                                // Drops the group name and separator: for "Noise - Day" with
                                // SubModeOf "Noise", Substring(7) is " Day", and Trim gives "Day".
                                string N = DMI2.Name.Substring(DMI2.SubModeOf.Length + 2).Trim();

                                // A SubType equal to a sibling's short name redirects Mode to that
                                // sibling's full name.
                                if (SubType == N)
                                    Mode = DMI2.Name;

                                Options.Add(N);
                            }
                        }

                        // A popup is only needed when more than one sibling is present and no
                        // SubType was given; with one option, it is taken directly.
                        if (Options.Count > 1)
                        {
                            // If we haven't picked a submode - pick it...
                            if (SubType == string.Empty)
                            {
                                PopupUI.gameObject.SetActive(true);
                                PopupUI.Items = new List<string>();

                                // "All" is offered only when no comparison is pending, so a
                                // comparison always names a specific submode.
                                if (PopupCompareMode == string.Empty)
                                    PopupUI.Items.Add("All");

                                foreach (string s in Options)
                                    PopupUI.Items.Add(s);

                                // HandleMe later turns ChosenMode plus the clicked short name into
                                // the sibling's full name.
                                PopupUI.ClickHandler = HandleMe;
                                ChosenMode = DMI.Name;
                                PopupUI.PopupAt(0, 0, PopupListMenu.AppearOnSide.right, Gx, "Select A Sub-Type");
                            }
                            else // ..then start displaying it...
                            {
                                if (SubType == "None")
                                    SubType = string.Empty;

                                // Legend comparison lists are emptied before any change, so only
                                // the VS branch leaves them filled.
                                foreach (DisplayModeLegend DML in DMB.Legends)
                                    DML.Vs.Clear();

                                // The difference is built as a three-element list: current mode,
                                // "-", new mode. ReverseName builds the label, so "Noise - Day"
                                // against "Noise - Night" is shown as "Day Noise - Night Noise".
                                if (Comparison == "VS")
                                {
                                    List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                                    CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                                    CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "-"));
                                    CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, Mode));

                                    DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " - " + ReverseName(Mode), CEList.ToArray());

                                    if (TogglePanel)
                                    {
                                        (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");
                                    }

                                    foreach (DisplayModeLegend DML in DMB.Legends)
                                    {
                                        DML.Vs.Clear();
                                        DML.Vs.Add(DMB.ModeName);
                                        DML.Vs.Add(Mode);
                                        DML.Refresh();
                                        DML.gameObject.SetActive(true);
                                    }
                                    return;
                                }
                                else if (Comparison == "?")
                                {
                                    PopupUI.gameObject.SetActive(true);
                                    PopupUI.Items = new List<string>();

                                    // Can this thing find highest/lowest?
                                    if (DMB.ModeName == DMI.Name)
                                    {
                                        PopupUI.Items.Add("Show Highest Value");
                                        PopupUI.Items.Add("Show Lowest Value");
                                        PopupUI.ClickHandler = HandleFinder;
                                    }
                                    else
                                    {
                                        bool AreDoubleColours = false;
                                        foreach (DisplayModeInfo DMI2 in DMB.DisplayModes)
                                        {
                                            if (DMI2.Name == Mode && DMI2.ColourLookup != null)
                                            {
                                                AreDoubleColours = true;
                                                break;
                                            }
                                        }

                                        PopupUI.Items.Add("Show Together");

                                        if (!AreDoubleColours)
                                        {
                                            PopupUI.Items.Add("Maximum");
                                            PopupUI.Items.Add("Minimum");
                                            PopupUI.Items.Add("Average");
                                            PopupUI.Items.Add("Difference");
                                            PopupUI.Items.Add("Sum");
                                        }

                                        PopupUI.ClickHandler = HandleComparison;
                                    }
                                    ChosenMode = DMI.Name;
                                    PopupUI.PopupAt(0, 0, PopupListMenu.AppearOnSide.right, Gx, "Select Comparison Type");
                                    return;
                                }
                                else
                                {
                                    // Plain selection: the names are set and the list rebuilt so
                                    // that the highlighted row follows the new mode.
                                    DMB.ModeName = Mode;
                                    DMB.SubModeName = SubType;

                                    if (TogglePanel)
                                    {
                                        (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");
                                    }

                                    RefreshList();

                                    Debug.Log("Working On Mode: '" + DMB.ModeName + "' / '" + DMB.SubModeName + "'");
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // Pick the only thing to pick
                            if (SubType == "None")
                                SubType = string.Empty;

                            // With one option, VS and AND are keyed on the Comparison argument and
                            // use Mode, while the later branches are keyed on PopupCompareMode and
                            // use ChosenMode from an earlier popup.
                            if (Comparison == "VS")
                            {
                                List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "-"));
                                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, Mode));

                                DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " - " + ReverseName(Mode), CEList.ToArray());

                                if (TogglePanel)
                                {
                                    (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");
                                }

                                return;
                            }
                            else if (Comparison == "AND")
                            {
                                // AND, MIN, MAX and AVG pass the same "|" list; the three
                                // aggregating cases differ only in the AggregatorType argument.
                                List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, Mode));

                                DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " and " + ReverseName(Mode), CEList.ToArray());

                                if (TogglePanel)
                                {
                                    (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");
                                }

                                return;
                            }
                            else if (PopupCompareMode == "ADD")
                            {
                                List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "+"));
                                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));

                                DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " + " + ReverseName(ChosenMode), CEList.ToArray());

                                if (TogglePanel)
                                {
                                    (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");
                                }

                                return;
                            }
                            else if (PopupCompareMode == "MIN")
                            {
                                List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));

                                DMB.CustomDisplayMode("Min. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), CEList.ToArray(), Sampler.AggregatorType.Min);

                                if (TogglePanel)
                                {
                                    (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");
                                }

                                return;
                            }
                            else if (PopupCompareMode == "MAX")
                            {
                                List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));

                                DMB.CustomDisplayMode("Max. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), CEList.ToArray(), Sampler.AggregatorType.Max);

                                if (TogglePanel)
                                {
                                    (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");
                                }

                                return;
                            }
                            else if (PopupCompareMode == "AVG")
                            {
                                List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));

                                DMB.CustomDisplayMode("Avg. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), CEList.ToArray(), Sampler.AggregatorType.Avg);

                                if (TogglePanel)
                                {
                                    (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");
                                }

                                return;
                            }

                            // Reached when no comparison code matched.
                            DMB.ModeName = Mode;
                            DMB.SubModeName = SubType;
                            if (TogglePanel)
                            {
                                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");
                            }

                            RefreshList();
                            return;
                        }
                    }
                    else
                    {
                        // Single option per Mode - so display that...
                        if (Comparison == "VS")
                        {
                            List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                            CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                            CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "-"));
                            CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, Mode));

                            DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " - " + ReverseName(Mode), CEList.ToArray());

                            if (TogglePanel)
                            {
                                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");
                            }

                            return;
                        }
                        else if (Comparison == "AND")
                        {
                            List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                            CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                            CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                            CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, Mode));

                            DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " and " + ReverseName(Mode), CEList.ToArray());

                            if (TogglePanel)
                            {
                                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");
                            }

                            return;
                        }
                        else if (PopupCompareMode == "ADD")
                        {
                            List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                            CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                            CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "+"));
                            CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));

                            DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " + " + ReverseName(ChosenMode), CEList.ToArray());

                            if (TogglePanel)
                            {
                                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");
                            }

                            return;
                        }
                        else if (PopupCompareMode == "MIN")
                        {
                            List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                            CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                            CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                            CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));

                            DMB.CustomDisplayMode("Min. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), CEList.ToArray(), Sampler.AggregatorType.Min);

                            if (TogglePanel)
                            {
                                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");
                            }

                            return;
                        }
                        else if (PopupCompareMode == "MAX")
                        {
                            List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                            CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                            CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                            CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));

                            DMB.CustomDisplayMode("Max. " + ReverseName(DMB.ModeName) + " and " + ReverseName(ChosenMode), CEList.ToArray(), Sampler.AggregatorType.Max);

                            if (TogglePanel)
                            {
                                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");
                            }

                            return;
                        }
                        else if (PopupCompareMode == "AVG")
                        {
                            List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                            CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                            CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                            CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));

                            DMB.CustomDisplayMode("Avg. " + ReverseName(DMB.ModeName) + " and " + ReverseName(ChosenMode), CEList.ToArray(), Sampler.AggregatorType.Avg);

                            if (TogglePanel)
                            {
                                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");
                            }

                            return;
                        }

                        // Reached when no comparison code matched.
                        DMB.ModeName = Mode;
                        DMB.SubModeName = SubType;
                        if (TogglePanel)
                        {
                            (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");
                        }

                        RefreshList();
                        return;
                    }
                }
            }
        }
    }
    
    // A method to handle which submode is picked when asked to pick.  
    public void HandleMe(int i, string code)
    {
        // Callback from the "Select A Sub-Type" popup, where code is the clicked label; "!CANCEL!"
        // and "Cancel" change nothing.
        if (code == "!CANCEL!" || code == "Cancel")
        {
            return;
        }
        else
        {
            DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

            string SubMode = code;

            if (SubMode == "None")
                SubMode = string.Empty;

            // Resolves ChosenMode to the sibling whose short name equals the choice: with
            // ChosenMode "Noise - Day" and code "Night", it becomes "Noise - Night". "All" matches
            // no sibling, so ChosenMode keeps its value.
            foreach (DisplayModeInfo DMI in DMB.DisplayModes)
            {
                if (DMI.Name == ChosenMode && DMI.SubModeOf != string.Empty)
                {
                    foreach (DisplayModeInfo DMI2 in DMB.DisplayModes)
                    {
                        if (DMI2.SubModeOf == DMI.SubModeOf)
                        {
                            string N = DMI2.Name.Substring(DMI2.SubModeOf.Length + 2).Trim();

                            if (SubMode == N)
                                ChosenMode = DMI2.Name;
                        }
                    }
                }
            }

            // Uses the comparison code saved by SelectDisplayMode. Any code other than VS, ADD,
            // MIN, MAX or AVG, including an empty one, falls through to plain selection below.
            if (PopupCompareMode == "VS")
            {
                List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "-"));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));

                // The VS label also carries the chosen submode after a second " - ".
                DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " - " + ReverseName(ChosenMode) + " - " + SubMode, CEList.ToArray());

                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");

                return;
            }
            else if (PopupCompareMode == "ADD")
            {
                List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "+"));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));

                DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " + " + ReverseName(ChosenMode), CEList.ToArray());

                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");

                return;
            }
            else if (PopupCompareMode == "MIN")
            {
                List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));

                DMB.CustomDisplayMode("Min. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), CEList.ToArray(), Sampler.AggregatorType.Min);

                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");

                return;
            }
            else if (PopupCompareMode == "MAX")
            {
                List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));

                DMB.CustomDisplayMode("Max. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), CEList.ToArray(), Sampler.AggregatorType.Max);

                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");

                return;
            }
            else if (PopupCompareMode == "AVG")
            {
                List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));

                DMB.CustomDisplayMode("Avg. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), CEList.ToArray(), Sampler.AggregatorType.Avg);

                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");

                return;
            }

            // Plain selection stores the full resolved mode name and the short submode label.
            DMB.ModeName = ChosenMode;

            DMB.SubModeName = SubMode;

            Debug.Log("Working On Mode: '" + DMB.ModeName + "' / '" + DMB.SubModeName + "'");
            (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");

        }
    }

    /// <summary>
    /// Swaps the two parts around the first " - " for labels: "Noise - Day" becomes "Day Noise". A
    /// name without the separator is returned unchanged.
    /// </summary>
    string ReverseName(string S)
    {
        int Ad = S.IndexOf(" - ");

        if (Ad != -1)
        {
            return S.Substring(Ad + 3).Trim() + " " + S.Substring(0, Ad).Trim();
        }

        return S;
    }

    /// <summary>
    /// Callback from the comparison popup. Any label containing "cancel" in any case stops here,
    /// and in VR also returns to the main VR menu. Other labels are mapped to a comparison code,
    /// and the matching combined mode of DMB.ModeName and ChosenMode is built.
    /// </summary>
    public void HandleComparison(int i, string code)
    {
		if (code.ToLower().Contains("cancel"))
		{
			if (VRCameraState.VREnabled)
				VRUI.ReturnToMain();
			
			return;
		}
		
		// A label not listed leaves PopupCompareMode as it was, so the branch chosen below follows
		// the earlier value.
		switch(code)
        {
            case "!CANCEL!": return;
            case "Show Together": PopupCompareMode = "AND"; break;
            case "Difference": PopupCompareMode = "VS"; break;
            case "Sum": PopupCompareMode = "ADD"; break;
            case "Minimum": PopupCompareMode = "MIN"; break;
            case "Maximum": PopupCompareMode = "MAX"; break;
            case "Average": PopupCompareMode = "AVG"; break;
        }
		if (code != "!CANCEL!")
        {
            DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

            string SubMode = code;

            if (PopupCompareMode == "VS")
            {
                List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "-"));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));

                DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " - " + ReverseName(ChosenMode), CEList.ToArray());

                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");

                return;
            }
            else if (PopupCompareMode == "ADD")
            {
                List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "+"));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));

                DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " + " + ReverseName(ChosenMode), CEList.ToArray());

                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");

                return;
            }
            else if (PopupCompareMode == "MIN")
            {
                List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));

                DMB.CustomDisplayMode("Min. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), CEList.ToArray(), Sampler.AggregatorType.Min);

                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");

                return;
            }
            else if (PopupCompareMode == "MAX")
            {
                List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));

                DMB.CustomDisplayMode("Max. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), CEList.ToArray(), Sampler.AggregatorType.Max);

                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");

                return;

            }
            else if (PopupCompareMode == "AVG")
            {
                List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));

                DMB.CustomDisplayMode("Avg. " + ReverseName(DMB.ModeName) + " or " + ReverseName(ChosenMode), CEList.ToArray(), Sampler.AggregatorType.Avg);

                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");

                return;
            }
            else if (PopupCompareMode == "AND")
            {
                List<Sampler.CalcElement> CEList = new List<Sampler.CalcElement>();
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, DMB.ModeName));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "|"));
                CEList.Add(new Sampler.CalcElement(Sampler.CalcElement.Action.variable, ChosenMode));

                DMB.CustomDisplayMode(ReverseName(DMB.ModeName) + " and " + ReverseName(ChosenMode), CEList.ToArray());

                (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");

                return;
            }
        }

        (transform.parent.gameObject).GetComponent<ToggleSet>().ToggleTo("Display Mode");
    }

    /// <summary>
    /// Callback from the finder popup. Cancel codes return, "Show Highest Value" finds the highest
    /// value, and any other label finds the lowest.
    /// </summary>
    public void HandleFinder(int i, string code)
    {
        switch(code)
        {
            case "!CANCEL!":
            case "Cancel":
				if (VRCameraState.VREnabled)
					VRUI.ReturnToMain();
					
                return;
        }

        if (code == "Show Highest Value")
        {
            DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

            GameObject E = DMB.GetHighestValue();
            // Nothing happens if no object is returned; otherwise it goes to
            // scriptperspective.Standalone with "auto" and is selected in VEMouseUI when an
            // instance exists.
            if (E != null)
            {
                scriptperspective.Standalone(E, "auto");

                if (VEMouseUI.Instance != null)
                {
                    VEMouseUI.Instance.Select(E, "Values", true);
                }
            }
        }
        else
        {
            DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

            GameObject E = DMB.GetLowestValue();
            if (E != null)
            {
                scriptperspective.Standalone(E, "auto");

                if (VEMouseUI.Instance != null)
                {
                    VEMouseUI.Instance.Select(E, "Values", true);
                }
            }

        }
    }

    protected override void UIIn()
    { 
        // The list is rebuilt before the base transition runs, so the panel shows the current mode
        // and present properties.
        RefreshList();
        base.UIIn();
    }

    protected override void UIRestore()
    {
        // Same rebuild on restore, keeping the highlighting in step with any mode change made
        // while the panel was away.
        RefreshList();
        base.UIRestore();
    }
}
