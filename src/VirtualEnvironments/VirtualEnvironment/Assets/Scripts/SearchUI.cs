/*
 * Runs an asset search panel that queries the ARDI server as the user types and lists the results
 * as clickable rows. SetSearch (or Updated, after the VR keyboard closes) only stamps the time of
 * the edit. Update waits until the text has been still for 0.35 seconds and then starts
 * SearchForIt, whose XML results RefreshList turns into rows cloned from a hidden template.
 * FindAsset takes a result ID to a matching scene object, or asks the server about it when none
 * exists. A static list keeps recently scanned assets in order of last use.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;

public class SearchUI : UITransition
{
    /// <summary>
    /// Time of the last edit. The value -1 means no search is pending, and Update compares it
    /// against Time.time.
    /// </summary>
    private float STimer = -1f;
    /// <summary>
    /// Asset ID that the confirm popup refers to. It is set by ValidateAssetID and read by
    /// HandlePopupClick.
    /// </summary>
    private string ForAsset = string.Empty;
    private bool Showing = true;
    private float ShowTimer = -1f;
    /// <summary>
    /// Time the panel was shown. The value -1 means idle, and Update re-focuses the input field 0.5
    /// seconds after this time.
    /// </summary>
    private float ShowFieldTimer = -1f;
    public GameObject ToDuplicate;
    public InputField SearchIn;
    public GameObject LightShaftPrefab;
    /// <summary>
    /// The single light shaft used in VR. Each FindAsset replaces it, and Deslect destroys it.
    /// </summary>
    private GameObject HighlightedObject = null;
    /// <summary>
    /// Text of the last query sent, so the same text is not searched twice in a row.
    /// </summary>
    private string LastSearch = string.Empty;
    public GameObject RemoveSelectionButton;
    bool SearchComplete = false;
    bool NewLocationNeeded = false;
    bool NewModelNeeded = false;
    public PopupConfirm POC;
    public OptimisedEnvBuild Builder;
    float OffsetX;

    public class ScanDetail
    {
        public string Name;
        public int AssetID;
    }

    /// <summary>
    /// Static, so every instance shares one list. The last entry is the most recently registered
    /// asset.
    /// </summary>
    public static List<ScanDetail> Scans = new List<ScanDetail>();

    // Use this for initialization
    void Start()
    {
        ToDuplicate.SetActive(false);
        if(RemoveSelectionButton != null)
            if (VRCameraState.VREnabled)
                RemoveSelectionButton.SetActive(true);
    }

    /// <summary>
    /// In VR with the panel open, SearchIn is rebound to the panel's target input field before its
    /// text is read.
    /// </summary>
    public void Updated()    //When the VR Keyboard has been closed...
    {
        if ((VRCameraState.VREnabled) && (VRUIPanel.GetPanelState() == VRUIPanel.PanelState.Open))
            SearchIn = VRUIPanel.GetTargetInputField();
        if (SearchIn != null)        
            SetSearch(SearchIn.text);
    }

    /// <summary>
    /// Only restarts the debounce timer. The query text is read from SearchIn in Update, so each
    /// call within 0.35 seconds postpones the search.
    /// </summary>
    public void SetSearch(string S)
    {
        string Txt = SearchIn.text;

        STimer = Time.time;
    }

    void RefreshList(XmlNodeList Lst)
    {
        // The template stays hidden so it never shows as a row itself. Only its clones are
        // activated.
        ToDuplicate.SetActive(false);

        RectTransform Dchild = ToDuplicate.GetComponent<RectTransform>();
        float YPos = 0;
        float XPos = 10;

        Vector2 Sz = Vector2.zero;
        RectTransform ULayout = ToDuplicate.GetComponent<RectTransform>();
        Sz = ULayout.sizeDelta;

        Transform Par = ToDuplicate.transform.parent;
        // Clears the previous results but keeps the template. Destroy takes effect after the
        // frame, so childCount and the indexes stay stable during this loop.
        for (int c = 0; c < Par.childCount; c++)
        {
            if (Par.GetChild(c).gameObject == ToDuplicate)
                continue;

            Destroy(Par.GetChild(c).gameObject);
        }

        // Each result becomes a clone placed 45 units below the previous one, starting at x 10, y
        // 0.
        foreach (XmlNode Asset in Lst)
        {
            GameObject Obj = Instantiate(ToDuplicate);
            Obj.transform.SetParent(ToDuplicate.transform.parent, false);

            RectTransform Child = Obj.GetComponent<RectTransform>();
            Child.anchoredPosition = new Vector2(XPos, YPos);
            Child.sizeDelta = Sz;

            for (int ch = 0; ch < Obj.transform.childCount; ch++)
            {
                // The "FullName" child gets the asset's own name (the inner text). Every other
                // Text child gets the path prefix.
                if (Obj.transform.GetChild(ch).gameObject.name != "FullName")
                {
                    string NameOut = Asset.Attributes["fullname"].Value;
                    // Strips the inner text off the end of fullname. For example, "Site Area Pump
                    // 1" minus "Pump 1" (16 - 6 = 10 characters) gives "Site Area ". This requires
                    // fullname to be at least as long as the inner text, or Substring throws.
                    NameOut = NameOut.Substring(0, NameOut.Length - Asset.InnerText.Length);
                    // Keeps the longest run of trailing whole words that fits in 60 characters,
                    // adding words backwards from the last one. A single last word over 60
                    // characters is kept whole.
                    if (NameOut.Length > 60)
                    {
                        string[] Sep = NameOut.Split(' ');
                        NameOut = Sep[Sep.Length - 1];
                        for (int i = Sep.Length - 2; i >= 0; i--)
                        {
                            string Next = Sep[i] + " " + NameOut;
                            if (Next.Length > 60)
                                break;
                            NameOut = Next;
                        }
                    }

                    Obj.transform.GetChild(ch).gameObject.GetComponent<Text>().text = NameOut;
                }
                else
                {
                    Obj.transform.GetChild(ch).gameObject.GetComponent<Text>().text = Asset.InnerText;
                }
            }

            UISearchButton SB = Obj.GetComponent<UISearchButton>();
            SB.ID = Asset.Attributes["id"].Value;
            Obj.SetActive(true);

            YPos -= 45;
        }

        RectTransform cRect;
        GameObject BT = GetTemplateObject(this.gameObject, "ScrollRect");
        cRect = BT.GetComponent<RectTransform>();
        ScrollRect Sr = BT.GetComponent<ScrollRect>();

        // Content height is 45 per row, but never less than the viewport height. For example, 3
        // rows give 135, which is raised to 300 if the scroll rect is 300 tall.
        float ContSize = -YPos;
        if (ContSize < cRect.sizeDelta.y)
            ContSize = cRect.sizeDelta.y;
        BT = GetTemplateObject(this.gameObject, "Content");
        cRect = BT.GetComponent<RectTransform>();
        cRect.sizeDelta = new Vector2(0, ContSize);

        // Assumes the template's grandparent holds the ScrollRect. Setting the position to 1
        // scrolls to the top.
        ScrollRect SRect = ToDuplicate.transform.parent.parent.GetComponent<ScrollRect>();
        SRect.verticalNormalizedPosition = 1f;

        // Gives focus back to the input so typing can continue after the results arrive.
        SearchIn.Select();
        SearchIn.ActivateInputField();

        if (VRCameraState.VREnabled)
            if (VRUIPanel.GetPanelState() == VRUIPanel.PanelState.Open)
                VRUIPanel.Refresh();
    }

    /// <summary>
    /// Checks the direct children of Base first, then recurses into each child in order. It returns
    /// the first object with a matching name, or null.
    /// </summary>
    GameObject GetTemplateObject(GameObject Base, string Name)
    {
        for (int i = 0; i < Base.transform.childCount; i++)
        {
            GameObject Gameobj = Base.transform.GetChild(i).gameObject;
            if (Gameobj.name == Name)
                return Gameobj;
        }

        for (int i = 0; i < Base.transform.childCount; i++)
        {
            GameObject Gameobj = Base.transform.GetChild(i).gameObject;
            GameObject Out = GetTemplateObject(Gameobj, Name);
            if (Out != null)
                return Out;
        }
        return null;
    }

    /// <summary>
    /// int.Parse throws on non-numeric IDs. The first Identity whose ARDIID matches is selected and
    /// framed on desktop, or marked with a light shaft in VR. Either way the camera is locked to it
    /// and the parent ToggleSet switches to "Search".
    /// </summary>
    public void FindAsset(string ID)
    {
        int iID = int.Parse(ID);
        Identity[] IDList = FindObjectsOfType<Identity>();
        foreach (Identity ID2 in IDList)
        {
            if (ID2.ARDIID == iID)
            {
                if (!VRCameraState.VREnabled)
                {
                    VEMouseUI Vm = Camera.main.GetComponent<VEMouseUI>();
                    Vm.Select(ID2.gameObject, "Values", true);
                    scriptperspective.Standalone(ID2.gameObject, "auto");
                }
                else
                {
                    if (HighlightedObject != null)
                        Destroy(HighlightedObject);
                    HighlightedObject = Instantiate(LightShaftPrefab);
                    HighlightedObject.transform.position = ID2.transform.position;
                    HighlightedObject.GetComponent<LightShaft>().TargetObject = ID2.gameObject;
                }

                ControlledBy Cont = Camera.main.GetComponent<ControlledBy>();
                PerspectiveUI Pers = Cont.Obj.GetComponent<PerspectiveUI>();
                Pers.LockCameraToAsset(ID2.gameObject);

                gameObject.transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Search");
                return;
            }
        }
        // No scene object carries this ID, so the server is asked what the asset lacks.
        Debug.LogWarning("Unable To Find Asset with ID# " + ID);
        StartCoroutine(ValidateAssetID(ID));
    }

    /// <summary>
    /// On a network error nothing happens. Otherwise the first asset element decides which of
    /// location or model is missing.
    /// </summary>
    IEnumerator ValidateAssetID(string ID)
    {
        ARDIServer Srv = null;
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        string Query = "onlyid=" + ID;

        WWW www = new WWW(Srv.Sign("http://" + Srv.WebURL + "/api/getvedetail?" + Query));
        Debug.Log("Accessing http://" + Srv.WebURL + "/api.getvedetail?" + Query);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            XmlDocument Xml = new XmlDocument();
            try
            {
                Xml.LoadXml(www.text);
                XmlNodeList Lst = Xml.GetElementsByTagName("asset");
                // If the response has no asset element, AssetD is null and the attribute reads
                // below throw a NullReferenceException, which the XmlException handler does not
                // catch.
                XmlNode AssetD = Lst[0];
                NewModelNeeded = false;
                NewLocationNeeded = false;
                Debug.Log("Found Asset With Insufficient Information..." + AssetD.Attributes["name"].Value + " / " + AssetD.Attributes["id"].Value);

                //Now Check if Information is needed...
                if (AssetD.Attributes["position"].Value == string.Empty)
                    NewLocationNeeded = true;

                // Only a missing model attribute counts as a missing model. The position check
                // instead treats an empty value as missing.
                XmlAttribute Mdfn = AssetD.Attributes.GetNamedItem("model") as XmlAttribute;
                if (Mdfn == null)
                    NewModelNeeded = true;

                string POUT = "Would you like to set the";
                // If neither flag is set, the else branch still asks about the 3D model.
                if (NewLocationNeeded && NewModelNeeded)
                    POUT += " location or 3D model";
                else if (NewLocationNeeded)
                    POUT += " location";
                else
                    POUT += " 3D Model";
                POUT += " via the ARDI web interface?";
                POC.PopupAt(20f, 20f, PopupConfirm.AppearOnSide.right, this.transform.GetChild(0).gameObject, POUT);
                // ForAsset is assigned before any click can arrive, so HandlePopupClick opens the
                // right page.
                POC.ClickHandler += HandlePopupClick;
                ForAsset = AssetD.Attributes["id"].Value;
            }
            catch (XmlException e)
            {
                Debug.LogError("XML Parsing Error: " + e.Message);
                Debug.Log(www.text);
            }
        }
    }

    /// <summary>
    /// Yes opens the asset's detail page on the server's web URL in the system browser. Other
    /// results do nothing.
    /// </summary>
    void HandlePopupClick(PopupConfirm.Result Res)
    {
        if (Res == PopupConfirm.Result.yes)
        {
            ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
            Application.OpenURL("http://" + Srv.WebURL + "/detail/" + ForAsset);
        }
    }

    /// <summary>
    /// Unlike FindAsset, it does not stop at the first match. Select is called for every matching
    /// Identity that is not marked Secondary.
    /// </summary>
    public void HighlightAsset(string ID)
    {
        Debug.Log("Trying To Find ARDI ID " + ID);
        int iID = int.Parse(ID);
        Identity[] IDList = FindObjectsOfType<Identity>();
        foreach (Identity ID2 in IDList)
        {
            if (ID2.ARDIID == iID)
            {
                if (ID2.Secondary)
                    continue;

                VEMouseUI Vm = Camera.main.GetComponent<VEMouseUI>();
                Vm.Select(ID2.gameObject, "Values", true);
            }
        }
    }

    /// <summary>
    /// Focus is set both before and after the base transition, and the timer is armed so Update
    /// focuses the field once more 0.5 seconds later.
    /// </summary>
    protected override void UIIn()
    {
        EventSystem.current.SetSelectedGameObject(SearchIn.gameObject, null);
        SearchIn.Select();
        SearchIn.ActivateInputField();
        base.UIIn();
        SearchIn.Select();
        SearchIn.ActivateInputField();
        ShowFieldTimer = Time.time;
    }

    protected override void UIRestore()
    {
        EventSystem.current.SetSelectedGameObject(SearchIn.gameObject, null);
        SearchIn.Select();
        SearchIn.ActivateInputField();
        base.UIRestore();
        SearchIn.Select();
        SearchIn.ActivateInputField();
        ShowFieldTimer = Time.time;
    }

    public void CloseBrowser()
    {
        CloseUI();
    }

    /// <summary>
    /// Keeps the list in order of last use. An existing AssetID moves to the end and keeps its
    /// original name, so [A, B, C] registering B becomes [A, C, B]. A new ID is appended.
    /// </summary>
    public static void RegisterScan(string Name, int AssetID)
    {
        int i;
        for (i = 0; i < Scans.Count; i++)
        {
            if (Scans[i].AssetID == AssetID)
            {
                ScanDetail D = Scans[i];
                Scans.RemoveAt(i);
                Scans.Add(D);
                return;
            }
        }

        ScanDetail Det = new ScanDetail();
        Det.AssetID = AssetID;
        Det.Name = Name;
        Scans.Add(Det);
    }

    /// <summary>
    /// Returns -1 when no scan has been registered.
    /// </summary>
    public int GetLastScan()
    {
        if (Scans.Count == 0)
            return -1;
        return Scans[Scans.Count - 1].AssetID;
    }

    public string GetLastName()
    {
        if (Scans.Count == 0)
            return string.Empty;
        return Scans[Scans.Count - 1].Name;
    }

    /// <summary>
    /// Same reordering as RegisterScan, on the same static list.
    /// </summary>
    void Register(string Name, int AssetID)
    {
        int i;
        for (i = 0; i < Scans.Count; i++)
        {
            if (Scans[i].AssetID == AssetID)
            {
                ScanDetail D = Scans[i];
                Scans.RemoveAt(i);
                Scans.Add(D);
                return;
            }
        }

        ScanDetail Det = new ScanDetail();
        Det.AssetID = AssetID;
        Det.Name = Name;
        Scans.Add(Det);
    }

    IEnumerator SearchForIt(string For)
    {
        ARDIServer Srv = null;
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        // The typed text is concatenated into the query string as it is.
        string Query = "q=" + For;

        WWW www = new WWW(Srv.Sign("http://" + Srv.WebURL + "/api/search?" + Query));
        Debug.Log("Accessing http://" + Srv.WebURL + "/api/search?" + Query);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            XmlDocument Xml = new XmlDocument();
            try
            {
                Xml.LoadXml(www.text);
            }
            catch (XmlException e)
            {
                Debug.LogError("XML Parsing Error: " + e.Message);
                Debug.Log(www.text);
            }

            // If parsing failed, the document is empty, so no results are found and RefreshList
            // just clears the rows.
            XmlNodeList Lst = Xml.GetElementsByTagName("result");
            RefreshList(Lst);
        }
    }


    // Update is called once per frame
    void Update()
    {
        // Typing at 1.0s and 1.2s fires the search on the first frame after 1.55s. If the text
        // equals LastSearch, STimer stays set and the check repeats each frame until the text
        // changes.
        if (STimer != -1f)
        {
            if (Time.time - STimer > 0.35)
            {
                string Txt = SearchIn.text;
                if (Txt != LastSearch)
                {
                    LastSearch = Txt;
                    StartCoroutine(SearchForIt(Txt));
                    STimer = -1f;
                }
            }
        }
        if (ShowFieldTimer != -1)
        {
            // Deactivating and then reactivating forces the input field to take keyboard focus.
            if (ShowFieldTimer + 0.5f < Time.time)   //Hack added for EventSystem failing to focus the UI Properly
            {
                SearchIn.Select();
                SearchIn.DeactivateInputField();
                SearchIn.ActivateInputField();
                ShowFieldTimer = -1f;
            }
        }
    }

    /// <summary>
    /// Only removes the VR light shaft. A desktop selection is left as it is.
    /// </summary>
    public void Deslect()
    {
        if (HighlightedObject != null)
            Destroy(HighlightedObject);
    }
}
