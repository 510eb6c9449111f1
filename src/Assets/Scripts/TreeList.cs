/*
 * Flattens the nested TreeItem list into Objects in depth-first order, so each node comes right
 * after its parent and before its later siblings, and clones the ToInstance template into one row
 * per entry, stacked downward in Content. updateButtons is the entry point: it removes old rows,
 * rebuilds Objects, creates the rows and then lays them out. Expand, reached through a TreeButton,
 * toggles a node; the collapse and expand paths mark descendants hidden or visible, then
 * RecalculatePositions restacks only the visible rows and resizes Content. Activate passes a row's
 * text to ObjectActivated, which by default refreshes ParamPage; subclasses can override
 * TreeUpdated and ObjectActivated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TreeList : MonoBehaviour
{
    public GameObject ToInstance;

    public GameObject Content;
    List<GameObject> listedObjects;
    List<GameObject> objectButtons;

    List<ObjectButton> buttons;

    [System.Serializable]
    public class TreeItem
    {
        public string Text;
        public List<TreeItem> Children = new List<TreeItem>();
    }

    public List<TreeItem> Tree = new List<TreeItem>();

    /// <summary>
    /// Flattened tree in depth-first order, and this order is the vertical order on screen; each
    /// entry's Parent is an earlier entry.
    /// </summary>
    protected List<TreeListItem> Objects = new List<TreeListItem>();

    public class TreeListItem
    {
        public TreeItem Obj;
        public int Depth;
        public TreeListItem Parent;
        public bool HasChildren;
        public GameObject Button;
        /// <summary>
        /// Only visible and hidden are assigned in this class; a new item starts as visible because
        /// that is the enum's first value.
        /// </summary>
        public enum VisibilityStatus { visible, hidden, appearing, dissapearing}
        public VisibilityStatus Visible;
        public bool Expanded = true;

        /// <summary>
        /// Depth is one more than the parent's, so a root is 0 and a grandchild is 2; setting
        /// HasChildren on the parent here means the whole flag is known before any rows are built.
        /// </summary>
        public TreeListItem(TreeItem I, TreeListItem B = null)
        {
            Obj = I;
            if(B != null)
            {
                Parent = B;
                Depth = Parent.Depth +1;
                Parent.HasChildren = true;
            } else {
                Depth = 0;
            }
        }

    }

    float xmultiplier = 5;

    public void SetTreeList(List<TreeItem> Items)
    {
        Tree = Items;
        updateButtons();
    }

    /// <summary>
    /// When true, rows that have children only expand or collapse, so only leaves can be selected.
    /// </summary>
    public bool SelectLeavesOnly;

    public bool InitiallyExpanded = true;

    public StepParameters ParamPage;

    void Start()
    {
        listedObjects = new List<GameObject>();
        objectButtons = new List<GameObject>();
        buttons = new List<ObjectButton>();
        Initialise();
    }

    /// <summary>
    /// Objects must be emptied before AddToList runs again, or every entry would be listed twice;
    /// every child of Content except the template is destroyed.
    /// </summary>
    void ClearAll()
    {
        if(objectButtons != null)
            objectButtons.Clear();
        Objects.Clear();
        foreach (Transform Obj in Content.transform)
            if (Obj.gameObject != ToInstance)
                Destroy(Obj.gameObject);
    }

    /// <summary>
    /// Adds I, then recurses into its children, which gives the depth-first order. When
    /// InitiallyExpanded is false, every non-root entry starts hidden and the roots stay visible.
    /// </summary>
    private void AddToList(TreeItem I, TreeListItem Parent = null)
    {
        TreeListItem C = new TreeListItem(I, Parent);
        Objects.Add(C);
        if (!InitiallyExpanded && Parent != null)
        {
            C.Visible = TreeListItem.VisibilityStatus.hidden;
        }
        C.Expanded = InitiallyExpanded;
        foreach (TreeItem II in I.Children)
        {
            AddToList(II, C);
        }
    }

    private void Initialise()
    {
        updateButtons();
    }

    /// <summary>
    /// Each new row is placed at yOffset, which then drops by the row's height; rows 30 high land
    /// at 0, -30, -60.
    /// </summary>
    private GameObject addButton(TreeListItem objBtn, ref float yOffset)
    {
        GameObject NB = Instantiate(ToInstance);
        NB.transform.SetParent(ToInstance.transform.parent, false);
        RectTransform R = NB.GetComponent<RectTransform>();
        R.anchoredPosition = new Vector3(0, yOffset);
        yOffset -= R.sizeDelta.y;

        defaultColor = NB.GetComponent<Image>().color;

        // Indent is 30 per depth level, less 20 for leaves, which have no icon; a depth-2 leaf
        // moves 40 and a depth-2 parent moves 60.
        float xOff = objBtn.Depth * 30;

        if (!objBtn.HasChildren)
            xOff -= 20;


        foreach (Transform Child in NB.transform)
        {
            if (Child.gameObject.name == "Title")
            {
                Text T = Child.gameObject.GetComponent<Text>();
                T.text = objBtn.Obj.Text;
            }
            if (Child.gameObject.name == "Icon")
            {
                if (objBtn.HasChildren)
                {
                    // A -90 degree icon marks a node as expanded; CollapseTreeSection turns it
                    // back to 0.
                    if(InitiallyExpanded)
                    {
                        Image Im = Child.gameObject.GetComponent<Image>();
                        Im.transform.rotation = Quaternion.Euler(0, 0, -90);
                    }

                    TreeButton TB = Child.gameObject.GetComponent<TreeButton>();
                    TB.List = this;
                } else {
                    Child.gameObject.SetActive(false);
                }
            }
            RectTransform Rt = Child.gameObject.GetComponent<RectTransform>();

            Rt.anchoredPosition += new Vector2(xOff, 0);
        }

        TreeButton Btn = NB.GetComponent<TreeButton>();
        Btn.List = this;
        // The row's text is the object that Activate later passes on to ObjectActivated.
        Btn.Obj = objBtn.Obj.Text;
        if(SelectLeavesOnly && objBtn.HasChildren)
            Btn.Action = TreeButton.ActionType.expandcontract;
        objectButtons.Add(NB);
        NB.SetActive(true);
        return NB;
    }

    public void updateButtons()
    {
        // The old rows and Objects are cleared before the rebuild, so that a call with a new Tree
        // starts from an empty list.
        ClearAll();
        listedObjects = new List<GameObject>();
        objectButtons = new List<GameObject>();
        buttons = new List<ObjectButton>();
        float yOffset = 0;
        foreach (TreeItem I in Tree)
        {
            AddToList(I);
        }
        // Runs before any row is placed and starts at 0, so an override can move the starting
        // height of the first row.
        TreeUpdated(ref yOffset);

        GameObject NB1 = null;

        foreach (TreeListItem B in Objects)
        {           
            GameObject NB = addButton(B, ref yOffset);
            B.Button = NB;
            NB1 = NB;
        }

        // With an empty tree no row was created, so the template is hidden.
        if (NB1 == null)
            ToInstance.SetActive(false);

        RectTransform R = NB1 != null ? NB1.GetComponent<RectTransform>() : null;

        RectTransform R1 = Content.GetComponent<RectTransform>();
        R1.sizeDelta = new Vector2(R1.sizeDelta.x, -yOffset);

        // addButton stacked every row, hidden ones included; this pass hides collapsed rows and
        // closes the gaps they leave.
        RecalculatePositions();
    }

    public virtual void TreeUpdated(ref float ypos)
    {

    }
    public virtual void ItemTouched()
    {

    }


    /// <summary>
    /// Obj is not used. The clicked TreeButton is either the row itself or its Icon child, so both
    /// the button and its parent are matched against each row. An unmatched click does nothing.
    /// </summary>
    public void Expand(System.Object Obj, TreeButton B)
    {
        TreeListItem Obj1 = null;

        foreach (TreeListItem Obj2 in Objects)
        {
            if (Obj2.Button == B.transform.parent.gameObject)
            {
                Obj1 = Obj2;
                break;
            }
            if (Obj2.Button == B.gameObject)
            {
                Obj1 = Obj2;
                break;
            }
        }
        if (Obj1 == null)
            return;

        if (Obj1.Expanded)
        {
            CollapseTreeSection(Obj1);
        } else {
            ExpandTreeSection(Obj1);
        }
    }

    /// <summary>
    /// Hiding walks the whole subtree. Showing stops below a node whose Expanded is false, so its
    /// children stay hidden until that node is expanded. Each level scans all of Objects to find
    /// children.
    /// </summary>
    void SetStatusOnAll(TreeListItem O, TreeListItem.VisibilityStatus Stat)
    {
        O.Visible = Stat;
        if (Stat == TreeListItem.VisibilityStatus.visible)
        {
            if (!O.Expanded)
                return;
        }
        foreach (TreeListItem C in Objects)
        {
            if(C.Parent == O)
            {
                SetStatusOnAll(C, Stat);
            }
        }
    }

    /// <summary>
    /// Only direct children are set here, and SetStatusOnAll recurses from them. Descendants keep
    /// their own Expanded flags, so expanding again restores the earlier layout.
    /// </summary>
    void CollapseTreeSection(TreeListItem OI)
    {
        OI.Expanded = false;
        foreach (Transform Child in OI.Button.gameObject.transform)
        {
            if (Child.gameObject.name == "Icon")
            {
                Child.transform.rotation = Quaternion.Euler(0, 0, 0);
            }
        }

        foreach (TreeListItem B in Objects)
        {
            if (B.Parent == OI)
            {
                SetStatusOnAll(B, TreeListItem.VisibilityStatus.hidden);
            }
        }

        RecalculatePositions();
    }


    void ExpandTreeSection(TreeListItem OI)
    {
        OI.Expanded = true;
        foreach (Transform Child in OI.Button.gameObject.transform)
        {
            if (Child.gameObject.name == "Icon")
            {
                Child.transform.rotation = Quaternion.Euler(0, 0, -90);
            }
        }

        foreach (TreeListItem B in Objects)
        {
            if (B.Parent == OI)
            {
                SetStatusOnAll(B, TreeListItem.VisibilityStatus.visible);
            }
        }

        RecalculatePositions();
    }

    /// <summary>
    /// Hidden rows still get a position, but they are deactivated and take no height. With three
    /// rows 30 high and the middle one hidden, the rows sit at 0, -30 (inactive) and -30, and
    /// Content becomes 60 high.
    /// </summary>
    void RecalculatePositions()
    {
        float yOffsetL = 0;
        foreach (TreeListItem B in Objects)
        {
            RectTransform R = B.Button.GetComponent<RectTransform>();
            R.anchoredPosition = new Vector3(0, yOffsetL);

            if (B.Visible == TreeListItem.VisibilityStatus.hidden)
            {
                B.Button.SetActive(false);
            } else {
                yOffsetL -= R.sizeDelta.y;
                B.Button.SetActive(true);
            }
        }

        RectTransform R1 = Content.GetComponent<RectTransform>();
        R1.sizeDelta = new Vector2(R1.sizeDelta.x, -yOffsetL);
    }

    public void Activate(System.Object Obj, TreeButton B)
    {
        ObjectButton BA = null;

        int I = 0;
        foreach (ObjectButton BB in buttons)
        {
            if (BB.obj == Obj)
            {
                BA = BB;
                I = buttons.IndexOf(BB);
                break;
            }
        }



        // The clicked row's text reaches this call through Btn.Obj.
        ObjectActivated(Obj);
    }
    public virtual void ObjectActivated(object O)
    {
        // Casts to string, so any other non-null object throws. The page is made active only when
        // Refresh reports true.
        if (ParamPage.Refresh((string)O) == true)
        {
            ParamPage.MakeActive();
        }
    }

    GameObject CurrentlyLit;

    GameObject TempIndicator;

    Color defaultColor = Color.black;

    public Color HighlightButtonColour = Color.yellow;

    GameObject CurrentlyLitButton;

    public UnityEngine.UI.Button.ButtonClickedEvent Btn;

    public GameObject AddHighlight(GameObject Obj)
    {
        return null;
    }

    public GameObject RemoveHighlight(GameObject Obj)
    {
        return null;
    }

    class ObjectButton
    {
        public GameObject obj;
        public TreeListItem itm;
    }


}
