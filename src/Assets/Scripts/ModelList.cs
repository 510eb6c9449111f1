/*
 * Builds a clickable tree of buttons for a GameObject hierarchy and uses those buttons to
 * highlight one object in the scene at a time. The tree shows either the active scene's root
 * objects, minus Exceptions, or the subtree under baseObject. Start leads to updateButtons, which
 * clears the old rows and flattens the hierarchy depth-first into Objects. It then clones one row
 * per item and lays out the rows with RecalculatePositions. Expand and Toggle take the ModelButton
 * that was pressed: Expand changes the Visible status of a branch, and Toggle moves the highlight
 * and switches the LanguageTree context between "world" and "object".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ModelList : MonoBehaviour
{
    /// <summary>
    /// Template row that is cloned for every item; ClearAll never destroys it, and clones are
    /// parented to its parent, so that parent should be Content for ClearAll to remove old rows.
    /// </summary>
    public GameObject ToInstance;
    public GameObject Content;
    /// <summary>
    /// When not empty, updateButtons puts an extra first row with no object, labelled with this
    /// text.
    /// </summary>
    public string NullItemName = string.Empty;
    /// <summary>
    /// Scene root objects in this list, and everything under them, get no rows; the list only
    /// applies when baseObject is null.
    /// </summary>
    public List<GameObject> Exceptions = new List<GameObject>();


    List<GameObject> listedObjects;
    List<GameObject> objectButtons = new List<GameObject>();
    /// <summary>
    /// Overwritten with the template's Image colour each time a row is cloned, and used to clear a
    /// row's highlight.
    /// </summary>
    Color defaultColor = Color.black;

    /// <summary>
    /// When null the whole active scene is listed collapsed; when set only this object's subtree is
    /// listed, fully expanded.
    /// </summary>
    public GameObject baseObject;
    public Color HighlightButtonColour = Color.yellow;

    class ObjectButton
    {
        public GameObject obj;
        public ObjectItem itm;
    }
    List<ObjectButton> buttons;

    class ObjectItem
    {
        /// <summary>
        /// Only hidden is treated differently, by RecalculatePositions; visible is 0, so a new item
        /// starts visible unless AddToList hides it.
        /// </summary>
        public enum VisibilityStatus { visible = 0, hidden = 1, appearing = 2, dissapearing = 3 };

        /// <summary>
        /// A child's Depth is one more than its parent's, and creating a child marks the parent as
        /// having children, so HasChildren stays false for leaves.
        /// </summary>
        public ObjectItem( GameObject A, ObjectItem B = null )
        {
            Obj = A;
            if (B!=null)
            {
                Parent = B;
                Depth = Parent.Depth + 1;
                Parent.HasChildren = true;
            } else
            {
                Depth = 0;
            }
        }

        public GameObject Obj;
        public int Depth;
        public ObjectItem Parent = null;
        public bool HasChildren = false;
        /// <summary>
        /// True by default, so with baseObject set every branch starts open.
        /// </summary>
        public bool Expanded = true;
        public GameObject Button;
        public VisibilityStatus Visible;
    }

    /// <summary>
    /// Depth-first pre-order list (parent before its children), which is also the order rows are
    /// laid out from top to bottom.
    /// </summary>
    List<ObjectItem> Objects = new List<ObjectItem>();

    /// <summary>
    /// Per-depth horizontal offset handed to each row's ModelButton; depth 2 gives 10.
    /// </summary>
    float xmultiplier = 5.0f;

    // Start is called before the first frame update
    void Start()
    {
        listedObjects = new List<GameObject>();
        objectButtons = new List<GameObject>();
        buttons = new List<ObjectButton>();

        Initialise();
    }

    /// <summary>
    /// Leaves Objects empty so updateButtons can rebuild it. Row objects passed to Destroy are
    /// removed at the end of the frame, not at once.
    /// </summary>
    void ClearAll()
    {
        objectButtons.Clear();
        Objects.Clear();
        foreach (Transform T in Content.transform)
        {
            //don't remove our original btn!
            if (T.gameObject != ToInstance)
            {
                GameObject.Destroy(T.gameObject);
            }
        }
    }

    /// <summary>
    /// Recursion follows the transform tree, so a root with two children, each with one child, adds
    /// 5 items in pre-order. Without baseObject every item is collapsed and every non-root item is
    /// hidden, so only the roots show at first.
    /// </summary>
    void AddToList(GameObject GO, ObjectItem Parent = null)
    {
        ObjectItem O = new ObjectItem(GO, Parent);
        if (baseObject==null)
        {
            O.Expanded = false;
            if (Parent!=null)
            {
                O.Visible = ObjectItem.VisibilityStatus.hidden;
            }
        }

        //add us
        Objects.Add(O);

        //add our children
        foreach (Transform t in GO.transform)
        {
            AddToList(t.gameObject, O);
        }
    }

    void Initialise()
    {
        updateButtons();
    }

    /// <summary>
    /// Clones the template under the same parent, places it at yOffset and moves yOffset down by
    /// the row height. It indents the row's children and wires the ModelButtons back to this list.
    /// </summary>
    GameObject addButton(ObjectItem objBtn, ref float yOffset)
    {
        GameObject L1 = Instantiate<GameObject>(ToInstance);
        L1.transform.SetParent(ToInstance.transform.parent, false);

        RectTransform rL1 = L1.GetComponent<RectTransform>();
        rL1.anchoredPosition = new Vector3(0, yOffset);
        yOffset -= rL1.sizeDelta.y;

        defaultColor = L1.GetComponent<Image>().color;

        // Indent is 30 per level, and leaves lose 20 because they have no icon; depth 2 gives 60
        // with children and 40 as a leaf.
        float depthoffset = objBtn.Depth * 30;
        if (!objBtn.HasChildren)
        {
            depthoffset -= 20;
        }

        //process our children...
        foreach (Transform T in L1.transform)
        {
            if (T.gameObject.name == "Title")
            {
                Text t = T.gameObject.GetComponent<Text>();
                if (objBtn.Obj != null)
                {
                    t.text = objBtn.Obj.name;
                }
                else
                {
                    t.text = NullItemName;
                }
            }
            // Only rows with children keep the Icon. It is turned to -90 degrees when baseObject
            // is set, matching the expanded state, and its ModelButton is pointed at this list and
            // object so it can be used for expanding.
            if (T.gameObject.name == "Icon")
            {
                if (objBtn.HasChildren)
                {
                    //expanded?
                    if (baseObject != null)
                    {
                        Image I = T.gameObject.GetComponent<Image>();
                        I.transform.rotation = Quaternion.Euler(0, 0, -90);
                    }

                    ModelButton MB = T.gameObject.GetComponent<ModelButton>();
                    MB.List = this;
                    MB.G = objBtn.Obj;

                }
                else
                {
                    T.gameObject.SetActive(false);
                }
            }
            // Every direct child of the row, Title and Icon included, is shifted by the same
            // indent.
            RectTransform rT = T.gameObject.GetComponent<RectTransform>();
            rT.anchoredPosition = rT.anchoredPosition + new Vector2(depthoffset, 0);
        }

        ModelButton L1MB = L1.GetComponent<ModelButton>();
        L1MB.List = this;
        L1MB.G = objBtn.Obj;
        L1MB.xOffset = objBtn.Depth * xmultiplier;

        objectButtons.Add(L1);
        // Starting state only; RecalculatePositions later sets active state again from Visible.
        // This is why the depth-1 null item still shows.
        if (baseObject == null && objBtn.Depth>0)
        {
            L1.SetActive(false);
        } else
        {
            L1.SetActive(true);
        }

        return L1;
    }

    /// <summary>
    /// Rebuilds every row from scratch. It must run after Start has made the lists, because Objects
    /// and the buttons are recreated in a fixed order: clear, null item, hierarchy, rows,
    /// highlight, content size, layout.
    /// </summary>
    public void updateButtons()
    {
        ClearAll();
        float offset = 0;

        //slot one in there is there's a null item
        if (NullItemName != string.Empty)
        {
            ObjectItem NullItem = new ObjectItem(null);
            // Depth 1 indents the null row one level, as if it were a child, although it has no
            // parent.
            NullItem.Depth = 1;
            NullItem.HasChildren = false;
            NullItem.Visible = ObjectItem.VisibilityStatus.visible;
            Objects.Insert(0, NullItem);
        }

        if (baseObject == null)
        {
            Scene StartScene = SceneManager.GetActiveScene();
            GameObject[] rootobjects = StartScene.GetRootGameObjects();
            foreach (GameObject GO in rootobjects)
            {
                if (Exceptions.Contains(GO))
                {
                    continue;
                }

                AddToList(GO);
            }
        } else
        {
            AddToList(baseObject);
        }

        //create the relevant buttons
        GameObject last = null;
        foreach (ObjectItem Itm in Objects)
        {
            GameObject Btn = addButton(Itm, ref offset);
            Itm.Button = Btn;
            last = Btn;
        }

        RectTransform r = last.GetComponent<RectTransform>();

        // With nothing selected, the null row shows as highlighted so the selection defaults to
        // it.
        if (NullItemName != string.Empty && CurrentlyLit == null)
        {
            CurrentlyLitButton = Objects[0].Button;
            Image I = CurrentlyLitButton.GetComponent<Image>();
            I.color = HighlightButtonColour;
        }

        RectTransform content = Content.GetComponent<RectTransform>();
        // Content height is the sum of all row heights, hidden rows included; three 30-high rows
        // give 90.
        content.sizeDelta = new Vector2(content.sizeDelta.x, -offset);

        RecalculatePositions();
    }

    /// <summary>
    /// Finds the item whose row is the parent of the pressed ModelButton, which is the Icon's
    /// button, and flips its branch open or closed. Nothing happens if no row matches.
    /// </summary>
    public void Expand(GameObject Obj, ModelButton B)
    {
        ObjectItem found = null;
        foreach (ObjectItem O in Objects)
        {
            if (O.Button == B.transform.parent.gameObject)
            {
                found = O;
                break;
            }
        }

        if (found==null)
        {
            return;
        }

        if (found.Expanded)
        {
            //closed it
            //not visible, not expanded
            CollapseTreeSection(found);
        }
        else
        {
            //expanded it
            ExpandTreeSection(found);
        }
    }

    //recursively set the status on an entire hierarchy
    void SetStatusOnAll(ObjectItem O, ObjectItem.VisibilityStatus Stat )
    {
        // When showing, the recursion stops under any item that is not expanded, so a collapsed
        // branch keeps its descendants hidden; when hiding, every descendant is hidden. Each level
        // scans all of Objects to find its children.
        O.Visible = Stat;
        //don't do children if we're visible but not expanded
        if (Stat==ObjectItem.VisibilityStatus.visible && !O.Expanded)
        {
            return;
        }

        foreach (ObjectItem child in Objects)
        {
            if (child.Parent==O)
            {
                SetStatusOnAll(child, Stat);
            }
        }
    }
    
    /// <summary>
    /// Only Visible changes below this item and Expanded flags are left as they are, so expanding
    /// again later restores grandchildren as they were.
    /// </summary>
    void CollapseTreeSection(ObjectItem OI)
    {
        OI.Expanded = false;

        //sort out icon
        foreach (Transform T in OI.Button.transform)
        {
            if (T.name == "Icon")
            {
                // Zero rotation is the closed icon; -90 marks an open one, as in addButton and
                // ExpandTreeSection.
                T.rotation = Quaternion.Euler(0, 0, 0);
            }
        }

        //set all children to hidden - mind we may have grandchildren etc
        foreach (ObjectItem Itm in Objects)
        {
            if (Itm.Parent==OI)
            {
                SetStatusOnAll(Itm, ObjectItem.VisibilityStatus.hidden);
            }
        }

        RecalculatePositions();
    }

    void ExpandTreeSection(ObjectItem OI)
    {
        OI.Expanded = true;

        //sort out icon
        foreach (Transform T in OI.Button.transform)
        {
            if (T.name == "Icon")
            {
                T.rotation = Quaternion.Euler(0, 0, -90);
            }
        }

        //set all children to visible
        foreach (ObjectItem Itm in Objects)
        {
            if (Itm.Parent == OI)
            {
                SetStatusOnAll(Itm, ObjectItem.VisibilityStatus.visible);
            }
        }

        RecalculatePositions();
    }

    /// <summary>
    /// Stacks rows from 0 downwards. A hidden row is moved to the current offset but deactivated
    /// and takes no space; for example, rows of height 30 that are visible, hidden, visible end at
    /// 0, 30 (inactive) and -30.
    /// </summary>
    void RecalculatePositions()
    {
        float offset = 0;
        foreach (ObjectItem itm in Objects)
        {
            RectTransform r = itm.Button.GetComponent<RectTransform>();
            r.anchoredPosition = new Vector3(0, offset);

            if (itm.Visible == ObjectItem.VisibilityStatus.hidden)
            {
                itm.Button.SetActive(false);
            }
            else
            {
                offset -= r.sizeDelta.y;
                itm.Button.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Moves the single highlight: pressing a new object lights it and unlights the old one, and
    /// pressing the lit object turns the highlight off. The pressed button's colour and the
    /// language context follow the result.
    /// </summary>
    public void Toggle(GameObject Obj, ModelButton B)
    {
        ObjectButton found = null;
        int index = 0;
        foreach (ObjectButton check in buttons)
        {
            if (check.obj == Obj)
            {
                found = check;
                index = buttons.IndexOf(check);
                break;
            }
        }

        GameObject foundbutton = null;
        foreach (GameObject check in objectButtons)
        {
            ModelButton MB = check.GetComponent<ModelButton>();
            if (MB.G== Obj)
            {
                foundbutton = check;
                break;
            }
        }

        // The same object pressed again, which the code below treats as switching the highlight
        // off.
        bool pressedLit = CurrentlyLit != null && CurrentlyLit == Obj;
        Color newColor = defaultColor;
        //was anything lit? remove highlight
        if (CurrentlyLit != null && CurrentlyLit != Obj)
        {
            // Another object was lit: its row colour is reset, and RemoveHighlight returns null,
            // which clears CurrentlyLit.
            Image I = CurrentlyLitButton.GetComponent<Image>();
            I.color = defaultColor;
            CurrentlyLit = RemoveHighlight(CurrentlyLit);
        }
        else
        {
            //even if the main item isn't highlit the text might be
            if (CurrentlyLit == null && CurrentlyLitButton != null)
            {
                // Covers the null row lit by updateButtons, which has a lit button but no lit
                // object.
                Image I = CurrentlyLitButton.GetComponent<Image>();
                I.color = defaultColor;
            }
            //pressing the lit one toggles it off
            if (pressedLit)
            {
                CurrentlyLit = RemoveHighlight(CurrentlyLit);
            }
        }

        //in any case as long as we're not pressing the lit one, change highlight state of object
        if (!pressedLit && CurrentlyLit != Obj)
        {
            // AddHighlight returns Obj, so CurrentlyLit becomes the pressed object. Pressing the
            // null row while nothing is lit skips this, since both are null, and that row ends at
            // defaultColor.
            CurrentlyLit = AddHighlight(Obj);
            newColor = HighlightButtonColour;
        }
        // The pressed button always becomes the tracked one, even when it is now shown unlit.
        CurrentlyLitButton = B.gameObject;
        Image button = B.gameObject.GetComponent<Image>();
        button.color = newColor;

        // No lit object selects the "world" context; otherwise the lit object becomes the "object"
        // context target.
        if (CurrentlyLit==null)
        {
            Language.ChangeContext("world", null);
        } else
        {
            Language.ChangeContext("object", CurrentlyLit);
        }
    }

    public LanguageTree Language;
    public Material HighlightMaterial;
    public GameObject IndicatorObject;

    /// <summary>
    /// The highlighted object, any indicator clone made for it, and the row button last pressed.
    /// </summary>
    GameObject CurrentlyLit;
    GameObject TempIndicator;
    GameObject CurrentlyLitButton;

    /// <summary>
    /// Puts an InteractionBeacon on each active mesh under Obj, skipping objects tagged "Waypoint".
    /// Only when Obj has no MeshFilter at all does it place an IndicatorObject clone at Obj and
    /// parent it there.
    /// </summary>
    public GameObject AddHighlight(GameObject Obj)
    {
        MeshFilter[] filters = Obj.GetComponentsInChildren<MeshFilter>();
        if (filters.Length>0)
        {
            foreach (MeshFilter filter in filters)
            {
                if (filter.gameObject.activeSelf && !filter.gameObject.tag.Equals("Waypoint"))
                {
                    InteractionBeacon IB = filter.gameObject.AddComponent<InteractionBeacon>();
                    IB.Highlight = HighlightMaterial;
                    IB.Active = true;
                    IB.SetColor(new Color(255, 185, 0));
                }
            }
        } else
        {
            // Only one indicator is tracked; RemoveHighlight destroys it.
            TempIndicator = Instantiate(IndicatorObject);
            TempIndicator.transform.position = Obj.transform.position;
            TempIndicator.transform.parent = Obj.transform;
        }
        return Obj;
    }

    /// <summary>
    /// Removes the indicator and every beacon under Obj. It returns null so callers can clear
    /// CurrentlyLit in the same assignment.
    /// </summary>
    public GameObject RemoveHighlight(GameObject Obj)
    {
        if (TempIndicator!=null)
        {
            Destroy(TempIndicator);
        }
        InteractionBeacon[] beacons = Obj.GetComponentsInChildren<InteractionBeacon>();
        foreach (InteractionBeacon beacon in beacons)
        {
            Destroy(beacon);
        }
        return null;
    }

    /// <summary>
    /// Takes the highlight off the scene objects when the list is disabled; CurrentlyLit itself is
    /// left set.
    /// </summary>
    private void OnDisable()
    {
        if (CurrentlyLit!=null)
        {
            RemoveHighlight(CurrentlyLit);
        }
    }


}
