/*
 * Shows connection progress and construction messages on a blocking overlay. It exposes static
 * SetMessage, SetPercentage and GetMessage calls through the instance stored in Master at Start.
 * Each frame, Update turns the server's ConnectionStatus into status text and opens the site list
 * when the status enters selecting. On the first connected frame, it either closes itself and
 * opens the server button, or starts a five-second wait when settings contain license_error. Any
 * other status re-arms NewConnection, so this handoff runs once per connection. HideConstruction
 * performs the same handoff when an empty message is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectionDetails : UITransition
{
    public UITransition ServerList;
    public UITransition ServerButton;
    public UITransition SiteList;
    public Text Status;
    public string ConstructionMessage = string.Empty;
    public GameObject BlockoutObject;
    /// <summary>
    /// Assigned in Start. Before that, or with no instance at all, the static calls do nothing, and
    /// GetMessage returns an empty string.
    /// </summary>
    static ConnectionDetails Master;
    public RectTransform PercPanel;
    float CurrentPercentage = 0;
    ARDIServer Srv;
    public GameObject ServerListButton;

    public static void SetMessage(string Msg)
    {
        if (Master != null)
        {
            // Setting any message also resets the progress bar to zero.
            Master.HideConstruction(Msg);
            SetPercentage(0);
        }
    }

    public static void SetPercentage(float Perc)
    {
        if (Master != null)
        {
            Master.SetPerc(Perc);
        }
    }

    public void SetPerc(float Perc)
    {
        CurrentPercentage = Perc;
        // The bar is 840 units wide at 1, so a Perc of 0.25 gives 210; the height is left
        // unchanged.
        PercPanel.sizeDelta = new Vector2(840 * Perc, PercPanel.sizeDelta.y);
    }

    public static string GetMessage()
    {
        if (Master != null) return Master.ConstructionMessage;
        return string.Empty;
    }

    public void HideConstruction(string Msg)
    {
        ConstructionMessage = Msg;

        // An empty message hides the overlay only while connected. If it is the first connected
        // moment, it first performs the same handoff as Update, including the license wait.
        if (Msg == string.Empty)
        {
           
            if (Srv.Connection == ARDIServer.ConnectionStatus.connected)
            {
                if (NewConnection)
                {
                    if (Srv.Settings.ContainsKey("license_error"))
                    {
                        ConstructionMessage = "License Exceeded - Please Wait";
                        Status.text = "License Exceeded - Please Wait";
                        WarningTimer = Time.time;
                    }
                    else
                    {
                        Status.text = "Connected";
                        ServerBrowser SB = ServerList.GetComponent<ServerBrowser>();
                        SB.RefreshList();
                        ServerButton.OpenUI();
                        Debug.Log("Closing UI!");
                        CloseUI();
                        NewConnection = false;
                    }
                }

                CloseUI();
            }
        }
        else
        {
            // The UI opens only when the blockout was inactive, so repeated messages just change
            // the text.
            bool WasHere = true;

            if (!BlockoutObject.activeInHierarchy) WasHere = false;
            BlockoutObject.SetActive(true);
            Status.text = ConstructionMessage;

            if (!WasHere) OpenUI();
        }
    }

	void Start ()
    {
        Master = this;
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        Status.text = "Searching For ARDI Servers";

        if (ConstructionMessage != string.Empty)
        {
            BlockoutObject.SetActive(true);
        }
	}

    protected override bool Restore()
    {
        Debug.Log("Checking To See If I Should Restore This!");
        // Returning false while connected keeps the overlay from being restored over a live
        // connection.
        if (Srv.Connection == ARDIServer.ConnectionStatus.connected)
        {
            Status.text = "Connected!";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Starting at failed means a selecting status on the very first frame still counts as a change
    /// and opens the site list.
    /// </summary>
    ARDIServer.ConnectionStatus m_LastStatus = ARDIServer.ConnectionStatus.failed;
    /// <summary>
    /// -1 means no license countdown is running.
    /// </summary>
    float WarningTimer = -1f;
    bool NewConnection = true;

	void Update ()
    {
        if (WarningTimer > -1f)
        {
            // After 2.3 seconds the text reads "Wait 2", because (int)2.7 is 2. While the
            // countdown runs, Update returns early, which skips the status checks and UIUpdate.
            string secs = ((int) (5f - (Time.time - WarningTimer))).ToString();
            Status.text = "License Exceeded - Wait " + secs + " Seconds";
            float tt = Time.time - WarningTimer;
            if (tt > 5f)
            {
                ConstructionMessage = string.Empty;
                Status.text = "Connected";
                ServerBrowser SB = ServerList.GetComponent<ServerBrowser>();
                SB.RefreshList();
                ServerButton.OpenUI();
                Debug.LogError("Closing UI!");
                CloseUI();
                NewConnection = false;
                WarningTimer = -1f;
            }
            return;
        }

        if (Srv.Connection == ARDIServer.ConnectionStatus.disconnected) { Status.text = "No ARDI Connection Available"; NewConnection = true; }
        if (Srv.Connection == ARDIServer.ConnectionStatus.searching) { Status.text = "Searching for Local ARDI Servers"; NewConnection = true; }
        if (Srv.Connection == ARDIServer.ConnectionStatus.connecting) { Status.text = "Connecting To " + Srv.WebURL; NewConnection = true; }
        if (Srv.Connection == ARDIServer.ConnectionStatus.failed) { Status.text = "Failed To Connect To " + Srv.WebURL; NewConnection = true; }
        if (Srv.Connection == ARDIServer.ConnectionStatus.badversion) { Status.text = "Your ARDI server requires an upgrade"; NewConnection = true; }
        // Selecting leaves NewConnection untouched, and the site list opens only on the frame the
        // status changes to selecting.
        if (Srv.Connection == ARDIServer.ConnectionStatus.selecting) 
        {
            Status.text = "You need to choose a site";
            if (m_LastStatus != Srv.Connection)
            {
                SiteBrowser SB = SiteList.GetComponent<SiteBrowser>();
                SB.RefreshList();
                SiteList.OpenUI();
                OverrideUI(SiteList);
            }
        }

        if (Srv.Connection == ARDIServer.ConnectionStatus.authrequired) { Status.text = "This Server Requires Authentication"; NewConnection = true; }
        if (Srv.Connection == ARDIServer.ConnectionStatus.connected && NewConnection)
        {
            if (ConstructionMessage == string.Empty)
            {
                if (Srv.Settings.ContainsKey("license_error"))
                {
                    Status.text = "License Exceeded - Please Wait";
                    WarningTimer = Time.time;
                }
                else
                {
                    Status.text = "Connected";
                    ServerBrowser SB = ServerList.GetComponent<ServerBrowser>();
                    SB.RefreshList();
                    ServerButton.OpenUI();
                    Debug.LogError("Closing UI!");
                    CloseUI();
                    NewConnection = false;
                }
            }
            else
            {
                // A pending message is handled only when no countdown is running. "Asset Required"
                // closes the overlay because AssetBrowser opens its own list alongside that
                // message; any other message reopens the overlay.
                if (WarningTimer == -1f)
                {
                    Status.text = ConstructionMessage;
                    if (ConstructionMessage == "Asset Required")
					    CloseUI();
                    else if (ConstructionMessage != string.Empty) OpenUI();
                }
            }
        }
        m_LastStatus = Srv.Connection;
        // Runs the base transition update every frame in which no countdown is active.
        UIUpdate();
	}

    public void OpenList()
    {
        // Hands control to the server list before opening it.
        OverrideUI(ServerList);
        ServerList.OpenUI();
    }

    public void Cancel()
    {
        CloseUI();
    }
}
