/*
 * Keeps a vertical list of pinned property rows cloned from the ToDuplicate template, plus a
 * static list of scans ordered by recency. Start records the template's position and size and sets
 * the single Instance, so AddPin and RemovePin only work after it has run. Those two stack rows 55
 * units apart by moving ybase and then resize Interior to match. Each row's Value text is fed by a
 * SharedVariable registered with the DynamicServerSource. RegisterScan, GetLastScan and
 * GetLastName treat Scans as most-recent-last, and RefreshList rebuilds buttons from it at 30-unit
 * spacing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PinList : UITransition
{
    /// <summary>
    /// Set in Start; every static method dereferences it, so a started PinList must exist in the
    /// scene.
    /// </summary>
    static PinList Instance = null;
    
    private class PinData
    {
        public GameObject Base;
        public string Name;
        public string Code;
    }
    static List<PinData> Pins = new List<PinData>();
    public class ScanDetail
    {
        public string Name;
        public int AssetID;
    }
    /// <summary>
    /// Ordered least to most recently registered, so the last entry is the latest scan.
    /// </summary>
    static public List<ScanDetail> Scans = new List<ScanDetail>();

    bool Showing = true;
    float ShowTimer = -1.0f;

    public GameObject ToDuplicate = null;
    Vector2 OriginalSize;

    /// <summary>
    /// Local y for the next row; it drops 55 per added pin and rises 55 per removed one, and -ybase
    /// sets the Interior height.
    /// </summary>
    float ybase;
    float xbase;
    float OffsetX;

    public ToggleSet Toggles;

    /// <summary>
    /// Checks every direct child by name before descending into each child in turn, so a shallow
    /// match wins over a deeper one; returns null when nothing matches.
    /// </summary>
    public static GameObject GetTemplateObject(GameObject Base, string Name)
    {
        for(int i=0; i<Base.transform.childCount; i++)
        {
            GameObject Control = Base.transform.GetChild(i).gameObject;
            if(Control.name == Name)
            {
                return Control;
            }
        }
        for(int i=0; i<Base.transform.childCount; i++)
        {
            GameObject Control = Base.transform.GetChild(i).gameObject;
            GameObject Result = GetTemplateObject(Control, Name);
            if(Result != null)
            {
                return Result;
            }
        }
        return null;
    }
    // Use this for initialization
    void Start () 
    {
        OriginalSize = Vector2.zero;
        RectTransform RT = ToDuplicate.GetComponent<RectTransform>();
        OriginalSize = RT.sizeDelta;

        Instance = this;
        ToDuplicate.SetActive(false);

        ybase = ToDuplicate.transform.localPosition.y;
        xbase = ToDuplicate.transform.localPosition.x;

    }
    public static void AddPin(string Name, string Prop, string Format, string AssetID)
    {
        // Duplicates are detected by display name, not property code, so a second property with
        // the same name adds no row.
        for(int i=0; i<Pins.Count; i++)
        {
            if(Pins[i].Name == Name)
            {
                return;
            }
        }


        PinData PD = new PinData();
        PD.Name = Name;
        PD.Code = Prop;
        PD.Base = GameObject.Instantiate(Instance.ToDuplicate);
        GameObject Base = PD.Base;
        Base.transform.SetParent(Instance.ToDuplicate.transform.parent);
        // Each clone goes at the current ybase; a template at y = -20 puts the first pin at -20
        // and the second at -75.
        Base.transform.localPosition = new Vector3(Instance.xbase, Instance.ybase, 0.0f);
        Base.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        RectTransform RT = Base.GetComponent<RectTransform>();
        RT.sizeDelta = Instance.OriginalSize;

        GameObject FieldName = GetTemplateObject(Base,"FieldName");
        Text Txt = FieldName.GetComponent<Text>();
        Txt.text = PD.Name;

        GameObject Value = GetTemplateObject(Base,"Value");
        // Binds the Value label to the property through a SharedVariable on the server source, so
        // it shows "Waiting..." until data arrives.
        SharedVariable SV = Value.AddComponent<SharedVariable>();
        SV.Name = "Value";
        SV.Value = "Waiting...";
        SV.Format = Format;
        DynamicDataUser DDU = Value.AddComponent<DynamicDataUser>();
        DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        DSS.AddData(SV, Prop, true);
        
        Base.SetActive(true);

        Instance.ybase -= 55.0f;

        Pins.Add(PD);

        InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
        IS.UpdateListUnder(Base);

        // Giving the row's button this code lets its UnpinProperty remove exactly this row through
        // RemovePin.
        GameObject PinHolder = GetTemplateObject(Base, "InfoButton");
        PinThis PT = PinHolder.GetComponent<PinThis>();
        PT.Code = Prop;

        if(Instance.IsOpen == false)
        {
            Instance.Toggles.ToggleTo("Pins");
        }
        Value = GetTemplateObject(Base, "RescanButton");

        GameObject ScrollList = GetTemplateObject(Instance.gameObject, "ScrollList");
        RectTransform RV = ScrollList.GetComponent<RectTransform>();
        RV.offsetMin = new Vector2(10.0f, 0.0f);

        ScrollList = GetTemplateObject(Instance.gameObject, "Interior");
        RV = ScrollList.GetComponent<RectTransform>();
        // Content height follows the stacked rows: after two pins from -20, ybase is -130 and
        // Interior becomes 130 tall.
        RV.sizeDelta = new Vector2(0.0f, -Instance.ybase);
    }
    public static void RemovePin(string Prop)
    {
        // Walks from the last pin upward, lifting each pin below the match by 55 before reaching
        // it; removing A from A, B, C lifts C and B, closing the gap.
        for(int i=Pins.Count-1; i>=0; i--)
        {
            PinData PD = Pins[i];
            if(PD.Code == Prop)
            {
                GameObject.Destroy(PD.Base);
                Pins.RemoveAt(i);
                Instance.ybase += 55.0f;
                break;
            }

            PD.Base.transform.localPosition += new Vector3(0.0f,55.0f,0.0f);
        }
        GameObject ScrollList = GetTemplateObject(Instance.gameObject, "ScrollList");
        RectTransform RV = ScrollList.GetComponent<RectTransform>();
        RV.offsetMin = new Vector2(10.0f, 0.0f);

        ScrollList = GetTemplateObject(Instance.gameObject, "Interior");
        RV = ScrollList.GetComponent<RectTransform>();
        RV.sizeDelta = new Vector2(0.0f, -Instance.ybase);
    }
    /// <summary>
    /// Destroys every sibling of the template, then adds one row per scan starting at the current
    /// ybase, leaving ybase below the last row.
    /// </summary>
    void RefreshList()
    {
        ToDuplicate.SetActive(false);

        float xbase = ToDuplicate.transform.localPosition.x;
        Vector2 OriginalSize = Vector2.zero;
        RectTransform RT = ToDuplicate.GetComponent<RectTransform>();
        OriginalSize = RT.sizeDelta;

        Transform Parent = ToDuplicate.transform.parent;

        for(int k=0; k<Parent.childCount; k++)
        {
            if(Parent.GetChild(k).gameObject == ToDuplicate)
            {
                continue;
            }

            GameObject.Destroy(Parent.GetChild(k).gameObject);
        }

        foreach(ScanDetail SD in Scans)
        {
            GameObject NewButton = GameObject.Instantiate(ToDuplicate);
            NewButton.transform.SetParent(ToDuplicate.transform.parent);
            NewButton.transform.localPosition = new Vector3(xbase, ybase,0.0f);
            NewButton.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            RectTransform RTX = NewButton.GetComponent<RectTransform>();
            RTX.sizeDelta = OriginalSize;
            // The scan name goes into the first child's Text, so the template's first child must
            // carry one.
            Text T1 = NewButton.transform.GetChild(0).gameObject.GetComponent<Text>();

            T1.text = SD.Name;
            
            NewButton.SetActive(true);
            ybase -= 30.0f;
        }
    }
    protected override void UIIn()
    {
        base.UIIn();
    }
    protected override void UIRestore()
    {
        base.UIRestore();
    }
    public void CloseBrowser()
    {
        CloseUI();
    }
    /// <summary>
    /// A known AssetID is moved to the end, keeping its stored name; a new ID is appended.
    /// </summary>
    public static void RegisterScan(string Name, int AssetID)
    {
        for(int i=0; i<Scans.Count; i++)
        {
            if(Scans[i].AssetID == AssetID)
            {
                ScanDetail SD = Scans[i];
                Scans.RemoveAt(i);
                Scans.Add(SD);
                return;
            }
        }

        ScanDetail NewSD = new ScanDetail();
        NewSD.AssetID = AssetID;
        NewSD.Name = Name;
        Scans.Add(NewSD);
    }
    /// <summary>
    /// Returns -1 when no scan is registered, otherwise the most recent AssetID.
    /// </summary>
    public int GetLastScan()
    {
        if(Scans.Count==0)
        {
            return -1;
        }
        return Scans[Scans.Count-1].AssetID;
    }
    public string GetLastName()
    {
        if(Scans.Count==0)
        {
            return string.Empty;
        }
        return Scans[Scans.Count-1].Name;
    }
    /// <summary>
    /// Same recency update as RegisterScan, reachable only from the instance.
    /// </summary>
    void Register(string Name, int AssetID)
    {
        for(int i=0; i<Scans.Count; i++)
        {
            if(Scans[i].AssetID == AssetID)
            {
                ScanDetail SD = Scans[i];
                Scans.RemoveAt(i);
                Scans.Add(SD);
                return;
            }
        }

        ScanDetail NewSD = new ScanDetail();
        NewSD.AssetID = AssetID;
        NewSD.Name = Name;
        Scans.Add(NewSD);
    }
}
