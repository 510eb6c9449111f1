/*
 * Builds the list of subsites on the current ARDI server as buttons cloned from a hidden template.
 * The list is rebuilt on Start and whenever the panel opens or is restored.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SiteBrowser : UITransition
{
    public ConnectionDetails StatusUI;
    public GameObject ServerList;
    public GameObject ServerButton;
    string[] RecentAddresses;

    // Use this for initialization
    void Start()
    {
        ServerButton.SetActive(false);
        RefreshList();
    }

    public void RefreshList()
    {
        Debug.Log("Refreshing List...");
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();

        // Iterates backwards while destroying the old buttons, keeping only the template.
        for (int c = ServerList.transform.childCount - 1; c >= 0; c--)
        {
            GameObject Gameobj = ServerList.transform.GetChild(c).gameObject;
            if (Gameobj != ServerButton)
                Destroy(Gameobj);
        }

        RectTransform Rect = ServerButton.GetComponent<RectTransform>();
        float SecondYPos = 0;
        if (Srv.SubSites != null)
        {
            foreach (ARDIServer.Subsite S in Srv.SubSites)
            {
                //Create The Button
                GameObject Gameobj = Instantiate(ServerButton);
                Gameobj.transform.SetParent(ServerList.transform, false);

                RectTransform Child = Gameobj.GetComponent<RectTransform>();
                Child.transform.GetChild(0).gameObject.GetComponent<Text>().text = S.Name;
                UISiteButton SB = Gameobj.GetComponent<UISiteButton>();
                // The link is the server's web URL plus "/s/" and the subsite URL. When a username
                // is set, "user:password@" is prefixed.
                SB.ServerURL = Srv.WebServerURL + "/s/" + S.URL;
                if (Srv.Username != string.Empty)
                {
                    SB.ServerURL = Srv.Username + ":" + Srv.Password + "@" + SB.ServerURL;
                }
                Gameobj.SetActive(true);

                // Each button after the first is shifted 46 units below the template. For example,
                // the third button lands 92 units lower.
                if (SecondYPos != 0)
                {
                    Gameobj.transform.localPosition = new Vector3(0, -SecondYPos * 46, 0) + Gameobj.transform.localPosition;
                }
                SecondYPos++;
            }
        }

        // Only more than four buttons need scrolling. Six subsites give a content height of (6 -
        // 4) * 46 = 92, and the view scrolls to the top.
        if (SecondYPos > 4)
        {
            RectTransform ULayout = ServerList.GetComponent<RectTransform>();
            ULayout.sizeDelta = new Vector2(0, ((SecondYPos - 4) * 46));
            ScrollRect Sr = ServerList.transform.parent.GetComponent<ScrollRect>();
            Sr.verticalNormalizedPosition = 1f;
        }
    }

    protected override void UIIn()
    {
        RefreshList();
        base.UIIn();
    }

    protected override void UIRestore()
    {
        RefreshList();
        base.UIRestore();
    }

    public void CloseBrowser()
    {
        CloseUI();
    }
}
