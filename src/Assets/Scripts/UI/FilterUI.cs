/*
 * Lists the top-level filters of the FilterSystem on DataCore's core object as rows cloned from
 * ToDuplicate. Each row is labelled by its filter style and given its FilterDef through
 * UIFilterButton. UpdateList closes the panel and all toggles when no filters remain, and
 * otherwise rebuilds the list. Rows stack 38 units apart, and the scroll content height follows
 * the stack's total depth.
 */
using UnityEngine;
using UnityEngine.UI;

public class FilterUI : UITransition
{
    public GameObject ToDuplicate;
    bool SearchComplete = false;
    public ToggleSet Toggler;
    float STimer = -1f;

	void Start ()
    {
        ToDuplicate.SetActive(false);
	}

    public void UpdateList()
    {
        FilterSystem FS = DataCore.GetCore().GetComponent<FilterSystem>();
        if (FS.Filters.Count == 0)
        {
            // The Animator's "In" flag is cleared directly as well as through CloseUI.
            Animator A = gameObject.GetComponent<Animator>();
            A.SetBool("In", false);
            Toggler.CloseAll();
            CloseUI();
            return;
        }

        RefreshList();
    }

    void RefreshList()
    {
        // The template stays hidden, and its position and size are captured so every clone starts
        // from them.
        ToDuplicate.SetActive(false);
        Vector2 CurrentPos = ToDuplicate.GetComponent<RectTransform>().anchoredPosition;
        Vector2 CurrentDims = Vector2.zero;
        RectTransform RCT = ToDuplicate.GetComponent<RectTransform>();
        CurrentDims = RCT.sizeDelta;
        Transform P = ToDuplicate.transform.parent;
        // Destroy is deferred, so the index loop still reaches every row from the previous build.
        for (int i = 0; i < P.childCount; i++)
        {
            if (P.GetChild(i).gameObject == ToDuplicate)
            {
                continue;
            }
            Destroy(P.GetChild(i).gameObject);
        }
        FilterSystem FS = DataCore.GetCore().GetComponent<FilterSystem>();
        foreach (FilterSystem.FilterDef FD in FS.Filters)
        {
            // Filters that have a Parent get no row of their own.
            if (FD.Parent != null) continue;

            GameObject New = GameObject.Instantiate(ToDuplicate);
            RectTransform RCT2 = New.GetComponent<RectTransform>();
            New.transform.SetParent(ToDuplicate.transform.parent, false);
            New.transform.localScale = new Vector3(1, 1, 1);
            RCT2.anchoredPosition = new Vector2(CurrentPos.x, CurrentPos.y);
            RCT2.sizeDelta = CurrentDims;

            // The child named FullName gets the main label. On relationship rows, every other
            // child receives the "Based On" line.
            for (int i = 0; i < New.transform.childCount; i++)
            {
                if (New.transform.GetChild(i).gameObject.name == "FullName")
                {
                    string FName = string.Empty;
                    // A tag filter on key X reads "Tag: X". A relationship filter starts as "Part
                    // Of " and switches to "Upstream From " or "Downstream From " by direction.
                    // Both relationship styles also shrink the row height to 25.
                    if (FD.Style == FilterSystem.FilterDef.FilterStyle.tag)
                    {
                        FName = "Tag: " + FD.Key;
                    }
                    if (FD.Style == FilterSystem.FilterDef.FilterStyle.relationship)
                    {
                        FName = "Part Of ";
                        if (FD._dir == FilterSystem.FilterDef.FilterRelDir.up) FName = "Upstream From ";
                        if (FD._dir == FilterSystem.FilterDef.FilterRelDir.down) FName = "Downstream From ";
                        FName += FD._relationship;
                        RectTransform RT = New.GetComponent<RectTransform>();
                        RT.sizeDelta = new Vector2(RT.sizeDelta.x, 25);
                    }
                    if (FD.Style == FilterSystem.FilterDef.FilterStyle.localrelationship)
                    {
                        FName = "Items Near ";
                        FName += FD._asset.name;
                        RectTransform RT = New.GetComponent<RectTransform>();
                        RT.sizeDelta = new Vector2(RT.sizeDelta.x, 25);
                    }

                    New.transform.GetChild(i).gameObject.GetComponent<Text>().text = FName;

                    // Labels on non-relationship rows move down 6 units; relationship labels stay
                    // in place.
                    if (FD.Style != FilterSystem.FilterDef.FilterStyle.relationship)
                    {
                        New.transform.GetChild(i).gameObject.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, -6);
                    }
                }
                else
                {
                    if (FD.Style == FilterSystem.FilterDef.FilterStyle.relationship)
                    {
                        string FName = "Based On ";
                        FName += FD._asset.name;

                        New.transform.GetChild(i).gameObject.GetComponent<Text>().text = FName;
                    }
                }
            }

            UIFilterButton UFB = New.GetComponent<UIFilterButton>();
            UFB.FD = FD;
            New.SetActive(true);
            // Each row moves the next one 38 units down, so with the template at y = 0 and three
            // filters, CurrentPos.y ends at -114.
            CurrentPos.y -= 38f;
        }

        GameObject SRect = GetTemplateObject(gameObject, "ScrollRect");
        RectTransform RCT3 = SRect.GetComponent<RectTransform>();
        // The left inset of the first object found named "ScrollRect" is set to 10, with the
        // bottom at 0.
        RCT3.offsetMin = new Vector2(10f, 0f);

        SRect = GetTemplateObject(gameObject, "Content");
        RCT3 = SRect.GetComponent<RectTransform>();
        // The content height becomes the stack depth, so the example above gives 114. The scroll
        // view then returns to the top.
        RCT3.sizeDelta = new Vector2(0, -CurrentPos.y);
        ScrollRect SR = ToDuplicate.transform.parent.parent.GetComponent<ScrollRect>();
        SR.verticalNormalizedPosition = 1;
    }

    protected override void UIIn()
    {
        RefreshList();
        base.UIIn();
    }

    /// <summary>
    /// Checks the direct children first, then searches depth-first into each child in order. It
    /// returns the first match, or null when the name is not found.
    /// </summary>
    GameObject GetTemplateObject(GameObject Base, string Name)
    {
        for (int i = 0; i < Base.transform.childCount; i++)
        {
            GameObject Obj = Base.transform.GetChild(i).gameObject;
            if (Obj.name == Name)
            {
                return Obj;
            }
        }

        for (int i = 0; i < Base.transform.childCount; i++)
        {
            GameObject Obj = Base.transform.GetChild(i).gameObject;
            GameObject T = GetTemplateObject(Obj, Name);
            if (T != null)
            {
                return T;
            }
        }

        return null;
    }

    protected override void UIRestore()
    {
        base.UIRestore();
    }

    public void CloseBrowser()
    {
        CloseUI();
    }
}
