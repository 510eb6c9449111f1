/*
 * Once the server reports a connection, fetches the environment asset list over HTTP and parses id
 * and name pairs from it. With exactly one asset, its id goes straight to a builder. With several,
 * this browser opens so the user can choose. With none, a message is posted. Update drives these
 * steps through the WasConnected, LoadComplete and WasLoaded flags. A disconnect clears
 * WasConnected, so the next connection fetches the list again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class AssetBrowser : UITransition
{
    public ConnectionDetails StatusUI;
    public ServerBrowser ServerBrowse;
    public GameObject AssetList;
    public GameObject AssetButton;
    ARDIServer Srv;
    public OptimisedEnvBuild OptimisedBuilder;
    public TrainingEnvBuild TrainingBuilder;   // the builder of a training scene, which has no OptimisedEnvBuild

    /// <summary>
    /// WasConnected marks the moment the connection begins, LoadComplete is set by the fetch
    /// coroutine, and WasLoaded stops further handling once an outcome has been reached.
    /// </summary>
    bool WasConnected = false;
    bool WasLoaded = false;
    bool LoadComplete = false;

    string[] RecentAddresses;

    private class InfoNode
    {
        public string Name;
        public int ID;
    }

    List<InfoNode> NodeList = new List<InfoNode>();

    void Start()
    {
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        AssetButton.SetActive(false);
    }

    void Update()
    {
        if (Srv.Connected)
        {
            if (WasConnected == false)
            {
                WasConnected = true;
                LoadComplete = false;
                StartCoroutine(FetchEnvironmentAssets());
            }

            if (WasLoaded == false)
            {
                if (LoadComplete) 
                {
                    RefreshList();

                    if (NodeList.Count == 1)
                    {
                        // With no OptimisedBuilder assigned, only the training builder's
                        // AroundAsset is set; nothing is enabled here.
                        if (OptimisedBuilder == null)
                        {
                            TrainingBuilder.AroundAsset = NodeList[0].ID;
                        }
                        else
                        {
                            OptimisedBuilder.AroundAsset = NodeList[0].ID;
                            OptimisedBuilder.enabled = true;
                        }
                        WasLoaded = true;
                    }
                    else
                    {
                        // With zero assets WasLoaded stays false, so while connected every frame
                        // rebuilds the empty list and posts the message again.
                        if (NodeList.Count == 0)
                        {
                            ConnectionDetails.SetMessage("No Environments Found");
                        }
                        else
                        {
                            ConnectionDetails.SetMessage("Asset Required");
                            OpenUI();
                            WasLoaded = true;
                        }
                    }
                }
            }
        }
        else
        {
            WasConnected = false;
        }
    }

    IEnumerator FetchEnvironmentAssets()
    {
        // The request goes to Srv.WebURL, and the reply is read as XML whose asset elements carry
        // id and name attributes.
        WWW www = new WWW("http://" + Srv.WebURL + "/api/getenvironments");
        yield return www;
        Debug.Log("Loaded Environment Detail: " + www.text);

        XmlDocument Doc = new XmlDocument();
        // A null resolver keeps the parser from loading external resources that the document
        // refers to.
        Doc.XmlResolver = null;
        try {
            Doc.LoadXml(www.text);
        } catch {
            Debug.LogError("Unable To Load Environment List");
            LoadComplete = false;
            gameObject.SetActive(false);
        }

        NodeList.Clear();
        XmlNodeList Nd = Doc.GetElementsByTagName("asset");

        foreach (XmlNode Nde in Nd)
        {
            // An id that is not an integer makes int.Parse throw, and a missing attribute throws
            // as well. Either one ends the coroutine before LoadComplete is set.
            int A = int.Parse(Nde.Attributes["id"].Value);
            string C = Nde.Attributes["name"].Value;
            
            InfoNode IN = new InfoNode();
            IN.ID = A;
            IN.Name = C;
            NodeList.Add(IN);
        }

        LoadComplete = true;
    }

    public void RefreshList()
    {
        int ObjectsCount = 0;
        int Nodes = 0;

        int ChildCount = AssetList.transform.childCount;
        // Clears every previous clone but keeps the template, which later rows are cloned from.
        for (int i = ChildCount - 1; i >= 0; i--)
        {
            GameObject Obj = AssetList.transform.GetChild(i).gameObject;
            if (Obj != AssetButton)
            {
                Destroy(Obj);
            }
        }

        foreach (InfoNode IN in NodeList)
        {
            GameObject Btn = Instantiate(AssetButton);
            Btn.transform.SetParent(AssetList.transform, false);
            RectTransform BtnRT = Btn.GetComponent<RectTransform>();

            Btn.transform.GetChild(0).gameObject.GetComponent<Text>().text = IN.Name;
            UIAssetButton UAB = Btn.GetComponent<UIAssetButton>();
            
            UAB.ARDIID = IN.ID;
            UAB.Brw = this;
            UAB.Builder = OptimisedBuilder;
            UAB.TrainingBuilder = TrainingBuilder;

            Btn.SetActive(true);

            if (ObjectsCount != 0)
            {
                // The offset is added to the template's local position, so the third button sits
                // 92 units below the first.
                Btn.transform.localPosition = new Vector3(0, -ObjectsCount * 46, 0) + Btn.transform.localPosition;
            }

            ObjectsCount++;
            Nodes++;
        }

        // Beyond four buttons the content grows by 46 per extra one, so seven assets give a height
        // of 138, and the scroll view returns to the top.
        if (Nodes > 4)
        {
            RectTransform ContentPanel = AssetList.GetComponent<RectTransform>();
            ContentPanel.sizeDelta = new Vector2(0, (Nodes - 4) * 46);

            ScrollRect SR = AssetList.transform.parent.GetComponent<ScrollRect>();
            SR.verticalNormalizedPosition = 1;
        }
    }

    protected override void UIIn()
    {
        ConnectionDetails.SetMessage(string.Empty);
        base.UIIn();
    }

    protected override void UIRestore()
    {
        Debug.Log("Restoring!");
        base.UIRestore();
    }

    /// <summary>
    /// Clearing both flags makes the next connection fetch the list and decide again.
    /// </summary>
    public void Cancel()
    {
        CloseUI();
        ConnectionDetails.SetMessage("Connection Cancelled");
        WasLoaded = false;
        WasConnected = false;
        Srv.Disconnect();
    }

    public void CloseBrowser()
    {
        CloseUI();
    }
}
