/*
 * Builds a colour-key legend by cloning the LegendBase template row beside it, one row per entry,
 * and resizes the enclosing panel to fit. Refresh picks one layout in this order: summary fields
 * as clickable grey rows, a two-row changed/unchanged key, grey rows from Vs, or one column per
 * colour table. Assigning Tables, enabling the object or turning summary mode on each rebuild the
 * rows. Clicking a summary row selects, or first creates, a display mode on the DisplayModeBase
 * held by DataCore.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

using System.Collections.Generic;

public class DisplayModeLegend : MonoBehaviour
{
    /// <summary>
    /// Backing store for Tables; assign through the property so the legend is rebuilt.
    /// </summary>
    ColourLookupTable[] m_Table;
    /// <summary>
    /// Template row that Refresh never destroys; clones become its siblings and copy its height and
    /// x anchor.
    /// </summary>
    public GameObject LegendBase;
    /// <summary>
    /// When set and there is data to show, Refresh draws only the "No Change" and "Changed" rows.
    /// </summary>
    public bool Differential;
    public bool MultiSelect;
    bool mSummary;
    /// <summary>
    /// A non-empty array takes precedence over every other layout in Refresh.
    /// </summary>
    public string[] SummaryFields;
    public GameObject[] NotifyWhenUpdated;

    /// <summary>
    /// Row labels used only when no tables are assigned.
    /// </summary>
    public List<string> Vs = new List<string>(  );

    public ColourLookupTable [] Tables
    {
        get
        {
            return m_Table;
        }
        set
        {
            m_Table = value;
            Refresh();
        }
    }

    public bool SummaryMode
    {
        get
        {
            return mSummary;
        }
        set
        {
            mSummary = value;
            // Only a true value triggers a rebuild; assigning false just stores the flag.
            if (mSummary)
                EnableSummaryMode();
        }
    }

    void EnableSummaryMode()
    {
        // Activating an inactive object also fires OnEnable, which calls Refresh as well.
        gameObject.SetActive(true);
        Refresh();
    }

    void RefreshSummary()
    {
        RectTransform Base = LegendBase.GetComponent<RectTransform>();
        int ct = SummaryFields.Length;
        Transform parentbox = LegendBase.transform.parent;
        RectTransform prect = parentbox.parent.gameObject.GetComponent<RectTransform>();
        // Sizes the grandparent panel to rows × (row height + 2) + 6, so 3 fields with 20-high
        // rows give 3 × 22 + 6 = 72.
        prect.sizeDelta = new Vector3(prect.sizeDelta.x, ct * (Base.sizeDelta.y + 2) + 6);

        // Rows start 3 units up and step by row height plus a 2-unit gap; xpos stays 0, so all
        // summary rows share one column.
        float ypos = 3;
        int xpos = 0;
        foreach (string w in SummaryFields)
        {
            GameObject item = Instantiate(LegendBase);
            item.transform.SetParent(Base.parent, false);

            prect = item.GetComponent<RectTransform>();
            prect.anchoredPosition = new Vector3(Base.anchoredPosition.x + xpos, ypos);
            ypos += Base.sizeDelta.y + 2;

            Image img = item.GetComponent<Image>();
            img.color = Color.grey;
            Text text = item.GetComponentInChildren<Text>();
            text.text = w;

            item.SetActive(true);

            Button bt = item.GetComponentInChildren<Button>();
            // A per-iteration copy so each click listener captures its own field name.
            string Tmp = w;
            if (bt == null)
                bt = item.AddComponent<Button>();
            bt.interactable = true;
            bt.onClick.AddListener(
                () => { LegendClick(Tmp); }
        );

            // The image must be a raycast target or the button receives no clicks.
            item.GetComponentInChildren<Image>().raycastTarget = true;
        }
    }

    public void Refresh()
    {
        mSummary = false;

        Transform parentbox = LegendBase.transform.parent;
        // Destroy is deferred until the end of the frame, so childCount and the indices stay
        // stable while this loop runs.
        for (int i = 0; i < parentbox.childCount; i++)
        {
            GameObject go = parentbox.GetChild(i).gameObject;
            if (go != LegendBase)
                Destroy(go);
        }

        if (SummaryFields != null && SummaryFields.Length > 0)
        {
            RefreshSummary();
            return;
        }


        // Nothing to draw: no tables and no strings, an empty table array, or a single null table.
        if (m_Table == null && Vs.Count == 0)
            return;

        if (m_Table != null && m_Table.Length == 0)
            return;
        else if (m_Table != null && m_Table.Length == 1)
        {
            if (m_Table[0] == null)
                return;
        }
        bool items = m_Table == null;
        if (m_Table != null)
        {
            foreach (ColourLookupTable table in m_Table)
            {
                if (m_Table != null)
                    items = true;
            }
        }
        if (!items)
            return;
        RectTransform Base = LegendBase.GetComponent<RectTransform>();
        // The panel is sized to the tallest column, e.g. tables with 4 and 6 names give kct = 6;
        // without tables it is the string count.
        int kct = 0;
        if (m_Table != null)
        {
            for (int i = 0; i < m_Table.Length; i++)
            {
                if (m_Table[i] == null)
                    continue;

                if (m_Table[i].m_Names.Keys.Count > kct)
                    kct = m_Table[i].m_Names.Keys.Count;
            }
        }
        else
        {
            kct = Vs.Count;
        }
        RectTransform prect = parentbox.parent.gameObject.GetComponent<RectTransform>();
        // In differential mode the panel still gets this kct-based height although only two rows
        // are drawn.
        prect.sizeDelta = new Vector3(prect.sizeDelta.x, kct * (Base.sizeDelta.y + 2) + 6);

        float ypos = 3;

        // Each table column restarts at this top offset.
        float TopY = 3;
        if (Differential)
        {
            GameObject item = Instantiate(LegendBase);
            item.transform.SetParent(Base.parent, false);
            prect = item.GetComponent<RectTransform>();
            prect.anchoredPosition = new Vector3(Base.anchoredPosition.x, ypos);
            ypos += Base.sizeDelta.y + 2;
            Image img = item.GetComponent<Image>();
            img.color = Color.green;
            Text text = item.GetComponentInChildren<Text>();
            text.text = "No Change";
            item.SetActive(true);

            item = Instantiate(LegendBase);
            item.transform.SetParent(Base.parent, false);
            prect = item.GetComponent<RectTransform>();
            prect.anchoredPosition = new Vector3(Base.anchoredPosition.x, ypos);
            ypos += Base.sizeDelta.y + 2;
            img = item.GetComponent<Image>();
            img.color = Color.red;
            text = item.GetComponentInChildren<Text>();
            text.text = "Changed";
            item.SetActive(true);
            return;
        }

        if (m_Table == null)
        {
            if (Vs.Count > 0)
            {
                DisplayModeBase dmb = DataCore.GetCore().GetComponent<DisplayModeBase>();
                foreach (string K in Vs)
                {
                    GameObject item = Instantiate(LegendBase);
                    item.transform.SetParent(Base.parent, false);
                    prect = item.GetComponent<RectTransform>();
                    prect.anchoredPosition = new Vector3(Base.anchoredPosition.x, ypos);
                    ypos += Base.sizeDelta.y + 2;
                    Image img = item.GetComponent<Image>();
                    img.color = Color.gray;
                    Text text = item.GetComponentInChildren<Text>();
                    text.text = K;
                    // Color.gray sums to 1.5, above the 0.8 threshold, so these labels always get
                    // black text.
                    if (img.color.r + img.color.g + img.color.b < 0.8f)
                        text.color = Color.white;
                    else
                        text.color = Color.black;
                    item.SetActive(true);
                }
            }
            return;
        }

        // Each table gets its own column, shifted 255 units right of the previous one.
        float moveright = 0;
        for (int i = 0; i < m_Table.Length; i++)
        {
            if (m_Table[i] == null)
                continue;
            ypos = TopY;
            foreach (KeyValuePair<Color, string> K in m_Table[i].m_Names)
            {
                GameObject item = Instantiate(LegendBase);
                item.transform.SetParent(Base.parent, false);
                prect = item.GetComponent<RectTransform>();
                prect.anchoredPosition = new Vector3(Base.anchoredPosition.x + moveright, ypos);
                ypos += Base.sizeDelta.y + 2;
                Image img = item.GetComponent<Image>();
                // The key colour is kept but drawn at 0.65 alpha so the swatch is partly
                // transparent.
                img.color = new Color(K.Key.r, K.Key.g, K.Key.b, 0.65f);
                Text text = item.GetComponentInChildren<Text>();
                text.text = K.Value;
                // Dark keys get white text: pure blue (0, 0, 1) sums to 1.0 and gets black, while
                // (0, 0, 0.6) sums to 0.6 and gets white.
                if (K.Key.r + K.Key.g + K.Key.b < 0.8f)
                    text.color = Color.white;
                else
                    text.color = Color.black;
                item.SetActive(true);

                if (mSummary)
                {
                    Button bt = item.GetComponentInChildren<Button>();
                    string Tmp = K.Value;
                    if (bt == null)
                        bt = item.AddComponent<Button>();
                    bt.interactable = true;
                    bt.onClick.AddListener(
                    () => { LegendClick(Tmp); }
                );

                    item.GetComponentInChildren<Image>().raycastTarget = true;
                }
            }
            moveright += 255;
        }
    }

    /// <summary>
    /// The legend is rebuilt every time the object becomes active.
    /// </summary>
    private void OnEnable()
    {
        Refresh();
    }

    public void LegendClick(string name)
    {
        // A "Stacked" entry never changes the display mode.
        if (name == "Stacked")
        {
            return;
        }

        DisplayModeBase dmb = DataCore.GetCore().GetComponent<DisplayModeBase>();
        string Display = name;
        // The first mode whose Name equals the clicked text becomes current, and no new mode is
        // made.
        foreach (DisplayModeInfo dmi in dmb.DisplayModes)
        {
            if (dmi.Name == Display)
            {
                dmb.ModeName = Display;
                return;
            }
        }

        //Make new mode
        DisplayModeInfo n = new DisplayModeInfo();
        // The new mode's name and title are the clicked text, with a 0–100 floating range and the
        // base's default scale image and material.
        n.Name = Display;
        n.ReplaceOthers = true;
        n.Style = DisplayModeInfo.ViewStyle.plain;
        n.RangeStyle = DisplayModeInfo.RangeType.floating;
        n.DefaultRange = new Vector2(0, 100);
        n.ScaleImage = dmb.DefaultScale;
        n.VariableMaterial = dmb.DefaultVariableMaterial;
        n.Overlay = DisplayModeInfo.OverlayMode.scale;
        n.Title = Display;
        n.Special = DisplayModeInfo.SpecialMode.discretefocus;

        // The mode array is copied into a list, the new mode is appended last, and the array is
        // replaced.
        List<DisplayModeInfo> modes = new List<DisplayModeInfo>();
        foreach (DisplayModeInfo m in dmb.DisplayModes)
            modes.Add(m);
        modes.Add(n);
        dmb.DisplayModes = modes.ToArray();
        dmb.ModeName = n.Name;
        // Clears any sub-mode left over from the previous mode.
        dmb.SubModeName = string.Empty;
    }
}
