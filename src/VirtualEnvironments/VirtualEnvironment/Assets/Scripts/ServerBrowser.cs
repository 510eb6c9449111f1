/*
 * Keeps a list of recent servers in PlayerPrefs and shows it as a sorted, scrollable column of
 * connect and delete buttons. The list is stored as a count under "ServerNameCount" and one entry
 * per index under "AddressList" plus the index, each entry "URL|Name" with the name optional.
 * RefreshList reads the stored entries, drops duplicates and writes the list back if it shrank,
 * then rebuilds the buttons by cloning two hidden template buttons. NameServer and RemoveServer
 * edit the stored list directly and do not rebuild the buttons, so the list on screen changes only
 * on the next RefreshList.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class ServerBrowser : UITransition
{
    public GameObject AddServerUI;
    public ConnectionDetails StatusUI;
    public GameObject ServerList;
    public GameObject ServerButton;
    public GameObject DeleteButton;
    string[] RecentAddresses;
    public OptionsPage ConfigWindow;

    /// <summary>
    /// Pairs the label shown on a button with its URL so rows can be sorted by label while each
    /// button keeps its own URL.
    /// </summary>
    class SortedAddress : IComparable<SortedAddress>
    {
        public string Name;
        public int Index;
        public string URL;

        /// <summary>
        /// Orders by label using string.CompareTo; any exception, such as a null Name, makes the
        /// two items compare as equal.
        /// </summary>
        public int CompareTo(SortedAddress other)
        {
            try
            {
                return Name.CompareTo(other.Name);
            }
            catch
            {
                return 0;
            }
        }
    }
    List<SortedAddress> SortedAddresses = new List<SortedAddress>();

    public void QuitApp()
    {
        Application.Quit();
    }

    // Use this for initialization
    void Start()
    {
        // The templates stay hidden so that only their active clones appear as rows.
        ServerButton.SetActive(false);
        DeleteButton.SetActive(false);
        RefreshList();
    }

    public void ToggleConfig()
    {
        if (!ConfigWindow.gameObject.activeSelf)
            ConfigWindow.gameObject.SetActive(true);
        else
            ConfigWindow.gameObject.SetActive(false);
    }

    public void RefreshList()
    {
        Debug.Log("Refreshing List...");
        // Any leftover "Connection Cancelled" status is cleared each time the list is rebuilt.
        if (ConnectionDetails.GetMessage() == "Connection Cancelled")
        {
            ConnectionDetails.SetMessage(string.Empty);
        }

        string Str = PlayerPrefs.GetString("ServerNameCount", "0");
        int Cnt = int.Parse(Str);
        if (Cnt == 0)
            RecentAddresses = null;
        else
            RecentAddresses = new string[Cnt];
        Debug.Log("There are " + Str + " Server Names!");

        int Written = 0;
        for (int i = 0; i < Cnt; i++)
        {
            string AddressString = PlayerPrefs.GetString("AddressList" + i, string.Empty);
            bool IsDupe = false;

            // Slots of RecentAddresses not yet written are null and are skipped, so each entry is
            // checked only against entries kept before it.
            foreach (string S in RecentAddresses)
            {
                if (S == null)
                    continue;

                string[] Copy = S.Split('|');
                string Addr = Copy[0];

                //Check For Already Present
                if (AddressString == Addr)
                {
                    IsDupe = true;
                    break;
                }

                // Also counts the entry as a duplicate when it equals a kept URL with ":80"
                // removed.
                if (Addr.Replace(":80", string.Empty) == AddressString)
                {
                    IsDupe = true;
                    break;
                }
            }
            if (IsDupe)
                continue;

            RecentAddresses[Written] = AddressString;
            Written++;
        }

        // If any duplicate was dropped, the kept entries are rewritten to indices 0 to Written-1
        // and the count is lowered. Keys at higher indices stay in PlayerPrefs but are not read,
        // because every read stops at the count.
        if (Written != Cnt)
        {
            PlayerPrefs.SetString("ServerNameCount", Written.ToString());
            for (int i = 0; i < Written; i++)
            {
                PlayerPrefs.SetString("AddressList" + i, RecentAddresses[i]);
            }
            Array.Resize(ref RecentAddresses, Written);
        }

        // Runs backwards so that destroying a child does not shift the indices still to be
        // visited, and skips the two templates.
        for (int c = ServerList.transform.childCount - 1; c >= 0; c--)
        {
            GameObject Gameobj = ServerList.transform.GetChild(c).gameObject;
            if (Gameobj != ServerButton)
                if (Gameobj != DeleteButton)
                    Destroy(Gameobj);
        }

        RectTransform Rect = ServerButton.GetComponent<RectTransform>();
        RectTransform Rect2 = DeleteButton.GetComponent<RectTransform>();
        float SecondYPos = 0;
        if (RecentAddresses != null)
        {
            SortedAddresses.Clear();
            int Index = -1;
            foreach (string S in RecentAddresses)
            {
                Index++;
                string[] Addr = S.Split('|');
                string AddrOut = Addr[0];
                // A named entry is labelled "Name ( host )", where host is the URL up to "/s/".
                // For example, "example.org:8080/s/abc|Lab" shows as "Lab ( example.org:8080 )".
                // An unnamed entry shows its bare URL.
                if ((Addr.Length > 1) && (Addr[1] != string.Empty))
                {
                    AddrOut = Addr[1];
                    string FullAddr = Addr[0];
                    int Idx2 = FullAddr.IndexOf("/s/");
                    if (Idx2 != -1)
                    {
                        FullAddr = FullAddr.Substring(0, Idx2);
                    }
                    AddrOut = AddrOut + " ( " + FullAddr + " )";

                }
                SortedAddress Srt = new SortedAddress();
                Srt.Index = Index;
                Srt.Name = AddrOut;
                Srt.URL = Addr[0];
                SortedAddresses.Add(Srt);
            }
            // Sorting reorders the rows only. Buttons carry the URL, not the index, so the stored
            // order is unchanged.
            SortedAddresses.Sort();

            foreach (SortedAddress Srt in SortedAddresses)
            {
                string AddrOut = Srt.Name;
                string AddrURL = Srt.URL;

                //Create The Button
                GameObject Gameobj = Instantiate(ServerButton);
                GameObject Gameobj2 = Instantiate(DeleteButton);
                Gameobj.transform.SetParent(ServerList.transform, false);
                Gameobj2.transform.SetParent(ServerList.transform, false);

                RectTransform Child = Gameobj.GetComponent<RectTransform>();
                Child.transform.GetChild(0).gameObject.GetComponent<Text>().text = AddrOut;
                UIServerButton SB = Gameobj.GetComponent<UIServerButton>();
                SB.ServerURL = AddrURL;
                Gameobj.SetActive(true);

                Child = Gameobj2.GetComponent<RectTransform>();
                SB = Gameobj2.GetComponent<UIServerButton>();
                SB.ServerURL = AddrURL;
                Gameobj2.SetActive(true);

                // SecondYPos counts rows placed so far. The first row keeps the template's
                // position, and row n is moved down n * 46 units; for example, the third row moves
                // down 92.
                if (SecondYPos != 0)
                {
                    Gameobj.transform.localPosition = new Vector3(0, -SecondYPos * 46, 0) + Gameobj.transform.localPosition;
                    Gameobj2.transform.localPosition = new Vector3(0, -SecondYPos * 46, 0) + Gameobj2.transform.localPosition;
                }
                SecondYPos++;
            }
        }

        // The container only grows past four rows. For example, six rows give a height of (6 - 4)
        // * 46 = 92, and the view is scrolled back to the top.
        if (SecondYPos > 4)
        {
            RectTransform ULayout = ServerList.GetComponent<RectTransform>();
            ULayout.sizeDelta = new Vector2(0, ((SecondYPos - 4) * 46));
            ScrollRect Sr = ServerList.transform.parent.GetComponent<ScrollRect>();
            Sr.verticalNormalizedPosition = 1f;
        }

    }

    /// <summary>
    /// Stores Name for Address: every entry whose URL or name equals the address is renamed, and
    /// only if none matches is a new entry appended.
    /// </summary>
    public void NameServer(string Address, string Name)
    {
        string Str = PlayerPrefs.GetString("ServerNameCount", "0");
        int Cnt = int.Parse(Str);
        Debug.Log("There are " + Str + " Server Names!");

        // Removes ":80" only where it ends the host part. For example, "host:80/s/x" becomes
        // "host/s/x", while "host:8080" is left unchanged.
        string CopyAddr = System.Text.RegularExpressions.Regex.Replace(Address, ":80(?=/|$)", string.Empty);

        bool Handled = false;
        int NewCnt = 0;
        for (int i = 0; i < Cnt; i++)
        {
            string TestAddr = PlayerPrefs.GetString("AddressList" + i, string.Empty);
            string[] Copy = TestAddr.Split('|');
            if (Copy[0] == CopyAddr)
            {
                PlayerPrefs.SetString("AddressList" + i, Copy[0] + "|" + Name);
                Handled = true;
            }
            if (Copy.Length > 1)
                if (Copy[1] == CopyAddr)
                {
                    PlayerPrefs.SetString("AddressList" + i, Copy[0] + "|" + Name);
                    Handled = true;
                }
        }
        if (!Handled)
        {
            // Appending copies the stored entries, adds the new one at index Cnt and rewrites all
            // of them with the count raised by one.
            string[] New = new string[Cnt + 1];
            for (int i = 0; i < Cnt; i++)
            {
                New[i] = PlayerPrefs.GetString("AddressList" + i, string.Empty);
            }
            New[Cnt] = CopyAddr + "|" + Name;

            RecentAddresses = New;
            PlayerPrefs.SetString("ServerNameCount", (RecentAddresses.Length).ToString());
            for (int i = 0; i < RecentAddresses.Length; i++)
            {
                PlayerPrefs.SetString("AddressList" + i, RecentAddresses[i]);
            }
        }
    }

    protected override void UIIn()
    {
        // The list is rebuilt before the base transition runs, so it reflects any edits made since
        // it was last shown.
        RefreshList();
        base.UIIn();
    }

    protected override void UIRestore()
    {
        Debug.Log("Restoring!");
        RefreshList();
        base.UIRestore();
    }

    public void CloseBrowser()
    {
        CloseUI();
    }

    /// <summary>
    /// Removes every entry whose label or URL equals SName. The label here is the name, or the URL
    /// when the name is empty. The rows on screen are left as they are.
    /// </summary>
    public void RemoveServer(string SName)
    {
        string Str = PlayerPrefs.GetString("ServerNameCount", "0");
        int Cnt = int.Parse(Str);
        if (Cnt == 0)
            RecentAddresses = null;
        else
            RecentAddresses = new string[Cnt];
        for (int i = 0; i < Cnt; i++)
        {
            RecentAddresses[i] = PlayerPrefs.GetString("AddressList" + i, string.Empty);
        }

        List<string> New = new List<string>();
        for (int i = 0; i < RecentAddresses.Length; i++)
        {
            string Rc = RecentAddresses[i];
            string[] Copy = Rc.Split('|');
            Rc = Copy[0];
            if ((Copy.Length > 1) && (Copy[1] != string.Empty))
            {
                Rc = Copy[1];
            }

            //If We Find The Name..
            if (Rc == SName)
            {
                continue;
            }

            //Or The URL
            if (SName == Copy[0])
                continue;

            New.Add(RecentAddresses[i]);
        }
        RecentAddresses = New.ToArray();

        // The kept entries are packed to the front, and the count is set to how many remain.
        PlayerPrefs.SetString("ServerNameCount", (RecentAddresses.Length).ToString());
        for (int i = 0; i < RecentAddresses.Length; i++)
        {
            PlayerPrefs.SetString("AddressList" + i, RecentAddresses[i]);
        }
    }

    /// <summary>
    /// Hands control to the add-server panel's own transition and then opens it.
    /// </summary>
    public void AddServer()
    {
        UITransition Trans = AddServerUI.GetComponent<UITransition>();
        OverrideUI(Trans);
        Trans.OpenUI();
    }

}
