/*
 * Drives a one-line VR menu and a colour legend for the current display mode. Each frame, Update
 * compares the DisplayModeBase mode name with the last one seen. On a change it clears the
 * generated legend entries and shows or hides the scale panel, and while the scale text is active
 * it keeps the range text current. Up and Down move through MenuOption with wrap-around. Right or
 * Activate acts on the highlighted option according to MenuStage: the main menu (0) opens the
 * display-mode list (1) or the level list (2), and Left goes back to the main menu.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.EventSystems;



public class VRUI : MonoBehaviour
{
    public GameObject BackIndicator;
    public GameObject ActiveIndicator;
    public UnityEngine.UI.Text Heading;
    public UnityEngine.UI.Text Content;
    public UnityEngine.UI.Image ScaleImage;
    public UnityEngine.UI.Text ScaleText;
    public GameObject ScalePanel;
    public LevelUI LUI;

    public DisplayModeBase DMB;

    private int CurrentSelection;

    /// <summary>
    /// Null until Start runs, and ReturnToMain goes through it.
    /// </summary>
    public static VRUI Instance = null;

    /// <summary>
    /// Index into MenuOption that Up and Down keep inside 0..Count-1; SetActiveMenuItem stores any
    /// value and blanks Content when it is out of range.
    /// </summary>
    private int ActiveMenuItem = 0;
    public VisionModeUI VMUI = null;

    private int MenuStage = 0;                          //0-Main Menu 1-Display Mode 2-Floor List

    /// <summary>
    /// Starts empty, so the first Update only reacts if ModeName is already something other than
    /// empty.
    /// </summary>
    private string LastMode = string.Empty;
    private string MainMenu = null;                     // the main menu's options as SetMenuOptions last set them


    /// <summary>
    /// The list currently shown one item at a time; each loader clears and rebuilds it.
    /// </summary>
    public List<string> MenuOption = new List<string>();

    void Start()
    {
        Instance = this;
    }

    public void DisableMenu()
    {

        BackIndicator.SetActive(false);
    }
    public void EnableMenu()
    {
        BackIndicator.SetActive(true);
    }


    // Update is called once per frame
    void Update()
    {
        // Comparing with LastMode makes the erase and panel toggle happen once per mode change,
        // not every frame.
        if (DMB.ModeName != LastMode)
        {
            // Both empty and "None" mean no mode, and "None" is what Activate writes for the
            // Normal entry.
            if (DMB.ModeName != string.Empty && DMB.ModeName != "None")
            {
                EraseLegend();
                ScalePanel.SetActive(true);
                ScaleText.text = DMB.Range;
            }
            else
            {
                EraseLegend();
                ScalePanel.SetActive(false);
            }
            LastMode = DMB.ModeName;
        }

        // Refreshed every frame so range changes within one mode still show.
        if (ScaleText.IsActive())
        {
            ScaleText.text = DMB.Range;
        }
    }

    /// <summary>
    /// Walks children from the end and destroys all except the background, the extra scale and the
    /// "Legend" template that CreateLegend clones. Clones are named "Legend(Clone)", so they never
    /// match the kept names.
    /// </summary>
    private void EraseLegend()
    {
        for (int i = transform.childCount - 1; i >= 0; --i)
        {
            GameObject TempGO = transform.GetChild(i).gameObject;
            switch (TempGO.name)
            {
                case "BGround":
                    break;
                case "AdditionalScale":
                    break;
                case "Legend":
                    break;
                default:
                    Destroy(TempGO);
                    break;
            }
        }
    }

    /// <summary>
    /// Hides the scale panel after building, so the legend replaces the scale display.
    /// </summary>
    public void LegendUpdated()
    {
        CreateLegend(DMB.DisplayLegend);
        ScalePanel.SetActive(false);
    }

    private void CreateLegend(DisplayModeLegend DML)
    {
        GameObject TemplateLegend = null;
        EraseLegend();
        // A null legend leaves the panel just erased.
        if (DML == null)
        {
            return;
        }
        // Finds the template by name; with several matches, the lowest-index child wins because
        // the loop runs backwards.
        for (int i = transform.childCount - 1; i >= 0; --i)
        {
            GameObject TempGO = transform.GetChild(i).gameObject;
            switch (TempGO.name)
            {
                case "Legend":
                    TemplateLegend = TempGO;
                    break;
                default:
                    break;
            }

        }
        RectTransform TemplateRect = TemplateLegend.GetComponent<RectTransform>();
        Transform ParentCanvas = TemplateLegend.transform.parent;
        int CurLegends = DML.Tables[0].m_Names.Keys.Count;
        // Anchored Y of the next entry, which moves by the template height plus 2 per entry.
        float LegendStart = -170.0f;
        // With height 20 the first entry sits at -170 and LegendStart rises to -148, so the second
        // entry is placed above the first.
        if (DML.Differential)
        {
            //show 2 entries, unchanged and changed.
            GameObject g1 = Instantiate(TemplateLegend);
            g1.transform.SetParent(TemplateRect.parent, false);
            RectTransform rect1 = g1.GetComponent<RectTransform>();
            rect1.anchoredPosition = new Vector3(TemplateRect.anchoredPosition.x, LegendStart);
            LegendStart += TemplateRect.sizeDelta.y + 2;

            UnityEngine.UI.Image Block1Color = g1.GetComponent<UnityEngine.UI.Image>();
            Block1Color.color = Color.green;

            UnityEngine.UI.Text Label = g1.GetComponentInChildren<UnityEngine.UI.Text>();
            Label.text = "No Change";
            g1.SetActive(true);

            g1 = Instantiate(TemplateLegend);
            g1.transform.SetParent(TemplateRect.parent, false);
            rect1 = g1.GetComponent<RectTransform>();
            rect1.anchoredPosition = new Vector3(TemplateRect.anchoredPosition.x, LegendStart);
            LegendStart -= TemplateRect.sizeDelta.y + 2;

            Block1Color = g1.GetComponent<UnityEngine.UI.Image>();
            Block1Color.color = Color.red;

            Label = g1.GetComponentInChildren<UnityEngine.UI.Text>();
            Label.text = "Changed";
            g1.SetActive(true);

            return;

        }

        // One entry per colour in the first table, each placed lower; with height 20 the entries
        // sit at -170, -192, -214, in dictionary enumeration order.
        int CurOffset = 0;
        foreach (KeyValuePair<Color, string> entry in DML.Tables[CurOffset].m_Names)
        {
            GameObject g1 = Instantiate(TemplateLegend);
            g1.transform.SetParent(TemplateRect.parent, false);
            RectTransform rect1 = g1.GetComponent<RectTransform>();
            rect1.anchoredPosition = new Vector3(TemplateRect.anchoredPosition.x, LegendStart);
            LegendStart -= TemplateRect.sizeDelta.y + 2;

            UnityEngine.UI.Image Block1Color = g1.GetComponent<UnityEngine.UI.Image>();
            // Alpha is forced to 0.65 whatever the key's own alpha is.
            Block1Color.color = new Color(entry.Key.r, entry.Key.g, entry.Key.b, 0.65f);

            UnityEngine.UI.Text Label = g1.GetComponentInChildren<UnityEngine.UI.Text>();
            Label.text = entry.Value;
            // Dark swatches get white text: (0.2, 0.3, 0.2) sums to 0.7, giving white, while (0.5,
            // 0.5, 0) sums to 1.0, giving black.
            if (entry.Key.r + entry.Key.g + entry.Key.b < 0.8f)
            {
                Label.color = Color.white;
            }
            else
            {
                Label.color = Color.black;
            }

            g1.SetActive(true);
        }

    }

    /// <summary>
    /// Options are separated by '|', and "Display Mode|Levels" gives two entries. The raw string is
    /// kept so that Left can rebuild the same menu.
    /// </summary>
    public void SetMenuOptions(string st)
    {
        string[] menu = st.Split('|');
        MainMenu = st;
        MenuStage = 0;
        Heading.text = "Main Menu";
        MenuOption.Clear();
        foreach (string m in menu)
        {
            MenuOption.Add(m);
        }
        SetActiveMenuItem(0);
    }

    /// <summary>
    /// On the now-empty list, index 0 is out of range, so Content goes blank.
    /// </summary>
    public void ClearMenuOptions()
    {
        MenuOption.Clear();
        MenuStage = 0;
        SetActiveMenuItem(0);
    }
    /// <summary>
    /// Content is not refreshed here; call SetActiveMenuItem after adding to show an item.
    /// </summary>
    public void AddMenuOption(string newMenuOption)
    {
        MenuOption.Add(newMenuOption);
    }

    /// <summary>
    /// Fallback main menu, used by Left when SetMenuOptions has never been called. Activate only
    /// acts on "Display Mode" and "Levels".
    /// </summary>
    private void LoadBaseOptions()
    {
        Heading.text = "Main Menu";
        MenuStage = 0;
        MenuOption.Clear();
        MenuOption.Add("Display Mode");
        MenuOption.Add("Levels");
        MenuOption.Add("Time Control");
        SetActiveMenuItem(0);
    }

    /// <summary>
    /// Lists modes that VMUI reports present, sorted, then inserts "Normal" after sorting so it
    /// stays at index 0, which Activate treats as no mode.
    /// </summary>
    private void LoadDisplayModeNames()
    {
        Heading.text = "Display Modes";
        MenuOption.Clear();
        for (int i = 0; i < DMB.DisplayModes.Length; ++i)
        {
            if (VMUI.IsModePresent(i))
            {
                MenuOption.Add(DMB.DisplayModes[i].Name);
            }
        }
        MenuOption.Sort();
        MenuOption.Insert(0, "Normal");
        SetActiveMenuItem(0);
        MenuStage = 1;
    }

    /// <summary>
    /// Sorting breaks the match between menu index and level index, so Activate looks levels up by
    /// name.
    /// </summary>
    private void LoadLevelNames()
    {
        Heading.text = "Floors/Levels";
        MenuOption.Clear();
        int iCount = LUI.GetLevelCount();

        for (int i = 0; i < iCount; ++i)
        {
            LevelUI.LevelDetail ld = LUI.GetLevel(i);
            MenuOption.Add(ld.Name);
        }
        MenuOption.Sort();
        SetActiveMenuItem(0);
        MenuStage = 2;
    }

    public void SetActiveMenuItem(int i)
    {
        ActiveMenuItem = i;
        if (i >= 0 && i < MenuOption.Count)
        {
            Content.text = MenuOption[i];
        }
        else
        {
            Content.text = string.Empty;
        }
    }

    /// <summary>
    /// Uses the list indexer directly, so it expects a non-empty list and an in-range index.
    /// </summary>
    public string GetActiveMenuItem()
    {
        return MenuOption[ActiveMenuItem];
    }

    public static void ReturnToMain()
    {
        Instance.Left();
    }
    /// <summary>
    /// Does nothing on the main menu; from either submenu it restores the stored menu string or the
    /// built-in options.
    /// </summary>
    public void Left()
    {
        if (MenuStage == 1 || MenuStage == 2)
        {
            if (MainMenu != null) SetMenuOptions(MainMenu);
            else LoadBaseOptions();
        }
    }

    public static void RefreshDisplayMode()
    {

    }

    public void Activate()
    {
        if (MenuStage == 0)//on Main Menu
        {
            if (MenuOption[ActiveMenuItem] == "Display Mode")
            {
                LoadDisplayModeNames();
            }
            if (MenuOption[ActiveMenuItem] == "Levels")
            {
                LoadLevelNames();
            }
            return;
        }
        if (MenuStage == 1)//on display Mode screen
        {
            if (ActiveMenuItem == 0)
            {
                DMB.ModeName = "None";
            }
            else
            {
                // "Heat - Floor" gives SubModeName "Floor", while ModeName keeps the whole "Heat -
                // Floor". A name without " - " gets SubModeName "None".
                string[] submode = MenuOption[ActiveMenuItem].Split(new string[] { " - " }, System.StringSplitOptions.RemoveEmptyEntries);
                DMB.ModeName = MenuOption[ActiveMenuItem];
                if (submode.Length > 1)
                {
                    DMB.SubModeName = submode[1];
                }
                else
                {
                    DMB.SubModeName = "None";
                }
            }
            return;
        }
        if (MenuStage == 2)//on Level Mode screen
        {
            int iCount = LUI.GetLevelCount();

            // Every level whose name equals the selected option is toggled, so duplicate names
            // toggle together.
            for (int i = 0; i < iCount; ++i)
            {
                LevelUI.LevelDetail ld = LUI.GetLevel(i);
                if (ld.Name == MenuOption[ActiveMenuItem])
                {
                    LUI.ToggleLevel(i);
                }
            }
            return;
        }
    }

    public void Right()
    {
        Activate();
    }
    /// <summary>
    /// With 3 options, moving up from 0 wraps to 2; on an empty list it lands on -1, which blanks
    /// Content.
    /// </summary>
    public void Up()
    {
        ActiveMenuItem--;
        if (ActiveMenuItem < 0)
        {
            ActiveMenuItem = MenuOption.Count - 1;
        }
        SetActiveMenuItem(ActiveMenuItem);
    }
    /// <summary>
    /// With 3 options, moving down from 2 wraps to 0; on an empty list it goes to 1 and then back
    /// to 0.
    /// </summary>
    public void Down()
    {
        ActiveMenuItem++;
        if (ActiveMenuItem >= MenuOption.Count)
        {
            ActiveMenuItem = 0;
        }
        SetActiveMenuItem(ActiveMenuItem);
    }

}
