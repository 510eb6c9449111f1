/*
 * Finds an ARDI server, checks it over HTTP, optionally logs in, and then holds what the server
 * reports: its services, settings, subsites, and its property and relationship configuration.
 * Start returns at once if WebServerURL is already set. Otherwise it takes inter-scene details
 * first, then a server name saved in PlayerPrefs, and if neither exists and Passive is off it
 * starts an auto-discovery thread. ConnectNamedServer splits a "user:pass@host:port/path" string
 * into fields, and Connect or ConnectSite then restart the ConnectToServer coroutine on those
 * fields. A successful login stores an auth code, and Sign and FetchAPI add that code to later API
 * requests.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Threading;
using System.Xml;

public class ARDIServer : MonoBehaviour
{
    //
    // ARDI Server Object
    // This object manages the basics that are shared universally by all clients 
    //
    public enum ConnectionStatus { disconnected, searching, connecting, selecting, authenticating, failed, authrequired, badversion, connected };
    /// <summary>
    /// Pairs a subsite URL with its display name. ConnectToServer fills these from the children of
    /// the "sites" element in the /api/connect reply, using the url attribute and the inner text.
    /// </summary>
    public class Subsite
    {
        public string URL;
        public string Name;
        public Subsite(string U, string N)
        {
            URL = U;
            Name = N;
        }
    }

    /// <summary>
    /// May hold a host with a path, as ConnectNamedServer leaves it. After a verified connect it is
    /// overwritten with the "host:port[/path]" form, so the colon test in WebURL then returns it
    /// unchanged.
    /// </summary>
    public string WebServerURL = string.Empty;
    [HideInInspector]
    public int WebPortNumber = 80;
    public int EnvironmentAsset = 5;                 // AssetID 5 is the default Environment (a Skysphere) - because that's the original one

    public string Username;
    public string Password;
    public Animator ButtonAnimator;                     // A Reference To An Animator (Used For Controls To Tell If We're Connected)

    public bool ConnectionRequired = true;

    [HideInInspector]
    public string ServerName;
    private bool m_CanEdit = false;                 // Whether the player can edit the current server database or not
    private bool m_Admin = false;                   // Whether the player is an admin or not
    private string m_AuthCode = string.Empty;            // The authorisation code associated with the current user (acquired through a login and used in API requests)
    private string m_Persistent = string.Empty;          // Persistent User Data Acquired through rerieval of /api/getuserpersistent

    private Thread MonitorThread;                   // A thread that monitors searching

    //
    // Public Accessors
    // Read-Only Access For Outside Systems
    //
    public bool IsEditor { get { return m_CanEdit; } }  // Returns whether the current user has edit status or not
    public bool IsAdmin { get { return m_Admin; } }     // Returns whether the current user has admin status or not

    public ConnectionStatus Connection { get { return m_ConStatus; } } // What's the connection status?
    public bool Connected { get { return m_Connected; } }                   // Whether the current connection is completed or not
    public bool LoggedIn { get { return m_Authenticated; } }                // Whether the current connection is authenticated or not

    /// <summary>
    /// Clears only the connection and login flags and the auth code. It does not stop the
    /// connection coroutine, reset m_ConStatus or Services, or change the button animator.
    /// </summary>
    public void Disconnect()
    {
        m_Connected = false;
        m_Authenticated = false;
        m_AuthCode = string.Empty;
    }
    public string AuthCode { get { return m_AuthCode; } }
    //
    //
    //

    ConnectionStatus m_ConStatus;    // Used To Hold Current Connection Process Status
    public bool Passive = false;    // Used To Turn Off Auto-Connection (For External Search & Connection Process)
    private bool m_Connected = false;       // Used To Hold Connection Connected Information
    private bool m_Authenticated = false;   // Used To Represent Authentication Status
    [HideInInspector]
    public List<Subsite> SubSites;

    /// <summary>
    /// Appends the port only when it is not 80 and the host has no colon yet. For example, "plant"
    /// with 8080 gives "plant:8080", "plant" with 80 gives "plant", and "plant:9000" is returned as
    /// it is whatever the port.
    /// </summary>
    public string WebURL
    {
        get
        {
            if (WebPortNumber == 80 || WebServerURL.IndexOf(':') != -1)
                return WebServerURL;
            return WebServerURL + ":" + WebPortNumber;
        }
    }

    /// <summary>
    /// Computes the same value as WebURL.
    /// </summary>
    public string HostName
    {
        get
        {
            if (WebPortNumber == 80 || WebServerURL.IndexOf(':') != -1)
                return WebServerURL;
            return WebServerURL + ":" + WebPortNumber;
        }
    }

    /// <summary>
    /// Falls back to WebServerURL while SubscriptionHost is empty. The setter writes
    /// SubscriptionHost directly.
    /// </summary>
    public string SubscriptionHostName
    {
        get
        {
            if (SubscriptionHost == string.Empty)
                return WebServerURL;
            return SubscriptionHost;
        }
        set
        {
            SubscriptionHost = value;
        }
    }
    //
    // Server Connection Parameters
    // Normally Auto-Connects To Locally Running ARDI Server, However Can Connect To Others
    //
    private string TmpServerName = "demo-server.example";
    private float MessageTimer = -1;
    private string Message = string.Empty;
    private string TmpUsername = string.Empty;
    private string TmpPassword = string.Empty;
    /// <summary>
    /// Keeps the trimmed string as given to ConnectNamedServer, credentials included. After a
    /// verified, non-quiet connect it is saved as "ServerName", and Start reads that key on the
    /// next run.
    /// </summary>
    private string FullServerName = string.Empty;

    private int ConnectionProcess = -1;
    bool ShowUI;

    public string FriendlyName = string.Empty;                  // A friendly name that can be used to display the server being connected to. 

    /// <summary>
    /// Rebuilt from the "service" elements of each /api/connect reply. Connect clears it first;
    /// ConnectSite does not.
    /// </summary>
    public List<Service> Services = new List<Service>();

    public Texture2D StatusBackground;
    public Texture2D StatusForeground;
    public Texture2D StatusWaiting;
    public Texture2D StatusUpdates;
    float UpdateRot, WaitingRot;

    /// <summary>
    /// Not used by ClientThread, which declares its own local of the same name.
    /// </summary>
    DynamicServerSource DSS;

    bool AddServerMode;
    string[] RecentAddresses;

    bool ShowAddServerPage;

    /// <summary>
    /// Holds the address after ConnectNamedServer has removed any credentials, with the port and
    /// path still attached.
    /// </summary>
    string CompleteURL; // Used To Record The Full URL Passed From The Server Browser

    public ServerBrowser Browser;

    void Start()
    {
        if (WebServerURL != string.Empty)
            return; // Already Set

        // The count is stored as a string and read back with int.Parse, so a value that is not a
        // number throws here.
        int ServerAddressCount = int.Parse(PlayerPrefs.GetString("ServerNameCount", "0"));

        // A count of zero leaves RecentAddresses null, and AddToServerList treats null as an empty
        // list.
        if (ServerAddressCount == 0)
            RecentAddresses = null;
        else
            RecentAddresses = new string[ServerAddressCount];

        for (int i = 0; i < ServerAddressCount; i++)
        {
            RecentAddresses[i] = PlayerPrefs.GetString("AddressList" + i, string.Empty);
        }

        // Inter-scene details take priority. Credentials are folded back into the URL as
        // user:pass@host so that ConnectNamedServer can split them out again. The port is appended
        // only if it is not 80 and the host has no colon. Example: host "plant", port 8080, user
        // "op", password "x" gives "op:x@plant:8080". The auth key copied here is kept, because
        // ConnectNamedServer does not clear m_AuthCode.
        InterScene IS = InterScene.Get();
        if (IS.ServerURL.Trim() != string.Empty)
        {
            Debug.Log("Inter-Scene ARDI Server Details Specified - '" + IS.ServerURL + "'");
            Username = IS.Username;
            Password = IS.Password;
            WebPortNumber = IS.Port;
            m_AuthCode = IS.AuthKey;
            string URL = IS.ServerURL;
            if (Username != string.Empty && Password != string.Empty)
                URL = Username + ":" + Password + "@" + IS.ServerURL;
            if (WebPortNumber != 80 && IS.ServerURL.IndexOf(':') == -1)
                URL += ":" + WebPortNumber;
            // ConnectNamedServer empties IS.ServerURL, so these inter-scene details are used for
            // this start only. Connect() with no argument then skips a second parse and just
            // starts the coroutine.
            ConnectNamedServer(URL);
            Connect();
            return;
        }

        string ServerName = PlayerPrefs.GetString("ServerName");

        if (ServerName != null && ServerName != string.Empty)
        {
            // Logs only the text after the last '@', so any credentials in the saved name stay out
            // of the log.
            Debug.LogWarning("Connecting to ARDI Server: " + ServerName.Substring(ServerName.LastIndexOf('@') + 1));
            ConnectNamedServer(ServerName);
            Connect();
            return;
        }

        Debug.Log("Hmmm...no stored preferences. We've got to try something simpler!");

        if( WebServerURL != string.Empty)
        {
            Debug.Log("Got a URL here that I might be able to play with...");
            ConnectNamedServer(WebServerURL);
            Connect();
            return;
        }
           

        // ClientThread runs off the Unity main thread and only sets WebServerURL and
        // WebPortNumber. Nothing in Start waits for it.
        if (!Passive)
        {

            MonitorThread = new Thread(ClientThread);
            MonitorThread.Start();
        }
    }

    /// <summary>
    /// Restores the default web and subscription ports and empties the host. It does not touch the
    /// connection flags or a running coroutine.
    /// </summary>
    public void Close()
    {
        WebPortNumber = 80;
        WebServerURL = string.Empty;
        SubscriptionPortNumber = 8079;
        ShowUI = true;
    }

    /// <summary>
    /// Asks the auto-discovery client for a running server named "ARDI". WebPortNumber takes the
    /// reported port before the zero check, and the host is filled only when that port is nonzero.
    /// Any exception is swallowed, which leaves the fields as they were at that point.
    /// </summary>
    void ClientThread()
    {
        //
        // The well-known-server connection process
        // A well-known-server is one who is already known to the application to be present on the network
        // One way of making a server become well-known is via an auto-discovery process.
        //
        if (WebServerURL == string.Empty)
        {
            //
            // Find the local ARDI server via the auto-discovery service
            //
            ARDI.AutoDiscoveryClient DSS = new ARDI.AutoDiscoveryClient();
            DSS.ServerName = "ARDI";
            ARDI.AutoDiscoveryClient.ServerDetails T = DSS.GetRunningServer();
            if (T != null)
            {
                try
                {
                    WebPortNumber = T.WebServerPort;
                    if (WebPortNumber != 0)
                    {
                        WebServerURL = T.Endpoint.Address.ToString();
                        ShowMessage("Connecting To " + WebServerURL);
                    }
                }
                catch
                {

                }
            }
        }
    }

    void ShowMessage(string Msg)
    {

    }

    /// <summary>
    /// Rebuilds the array one shorter, skipping index x, then rewrites the count and every entry.
    /// Example: ["a","b","c"] with x=1 gives ["a","c"] and a count of "2". The old "AddressList2"
    /// key stays in PlayerPrefs, but Start reads only up to the saved count. Needs a non-null array
    /// and x in range.
    /// </summary>
    void RemoveServer(int x)
    {
        string[] Copy = new string[RecentAddresses.Length - 1];
        int c = 0;
        for (int i = 0; i < RecentAddresses.Length; i++)
        {
            if (i == x)
                continue;
            Copy[c] = RecentAddresses[i];
            c++;
        }
        RecentAddresses = Copy;
        Debug.Log("Removed Server - There Are Now " + RecentAddresses.Length);
        PlayerPrefs.SetString("ServerNameCount", RecentAddresses.Length.ToString());
        for (int i = 0; i < RecentAddresses.Length; i++)
        {

            PlayerPrefs.SetString("AddressList" + i, RecentAddresses[i]);
        }
    }

    /// <summary>
    /// Resets the connection flags, the animator flags, the subscription host and the credentials
    /// before parsing, so nothing from the previous server remains. It also clears the inter-scene
    /// URL so Start will not reuse it.
    /// </summary>
    void ConnectNamedServer(string S)
    {
        InterScene IS = InterScene.Get();
        IS.ServerURL = string.Empty;
        SubscriptionHost = string.Empty;
        m_Connected = false;
        if (ButtonAnimator != null)
            ButtonAnimator.SetBool("Connected", false);
        if (ButtonAnimator != null)
        {
            ButtonAnimator.SetBool("WantSubscription", false);
            ButtonAnimator.SetBool("Subscribed", false);
        }
        FullServerName = S.Trim();
        Username = String.Empty;
        Password = String.Empty;
        // Splits at the last '@', so a password may itself contain '@' or ':'. The user part is
        // cut at its first ':'. If that part has no ':', both Username and Password stay empty.
        int aat = S.LastIndexOf('@');
        if (aat > -1)
        {
            string UN = S.Substring(0, aat);
            S = S.Substring(aat + 1);
            aat = UN.IndexOf(":");
            if (aat != -1)
            {
                Password = UN.Substring(aat + 1);
                Username = UN.Substring(0, aat);
            }
        }
        // Example: "plant:8080/s/site1" splits into ["plant","8080/s/site1"]. The path "/s/site1"
        // moves to Remains, the port becomes 8080, and WebServerURL ends as "plant/s/site1". Any
        // text after a second ':' is ignored.
        string[] PT = S.Split(':');
        if (PT.Length == 1)
        {
            WebServerURL = PT[0];
            WebPortNumber = 80;
            ShowMessage("Connecting To " + WebServerURL);
            Debug.Log("Connecting To: " + WebServerURL);
            ShowUI = false;
        }
        else
        {
            WebServerURL = PT[0];
            string Remains = string.Empty;

            int pos = PT[1].IndexOf('/');
            if (pos != -1)
            {
                Remains = PT[1].Substring(pos);
                PT[1] = PT[1].Substring(0, pos);
            }

            try
            {
                // A port that is not a number falls back to 80 instead of failing the parse.
                WebPortNumber = int.Parse(PT[1]);
            }
            catch
            {
                WebPortNumber = 80;
            }
            ShowMessage("Connecting To " + WebServerURL + ":" + WebPortNumber + Remains);
            Debug.Log("Connecting To: " + WebServerURL + ":" + WebPortNumber + Remains);
            ShowUI = false;
            WebServerURL += Remains;
        }
        CompleteURL = S;
    }

    /// <summary>
    /// Keeps up to ten recent addresses, newest first, and persists them under "ServerNameCount"
    /// and "AddressList{i}". A duplicate is left where it already is. Quiet connects skip the whole
    /// update.
    /// </summary>
    void AddToServerList(string S)
    {
        if (Quiet)
            return;
        //
        // Append Connected Server To Address List
        //
        bool Exists = false;
        if (RecentAddresses != null)
            foreach (string P in RecentAddresses)
            {
                if (S == P)
                {
                    Debug.Log("This server is already in the list!");
                    Exists = true;
                }
            }
        if (!Exists)
        {
            if (RecentAddresses == null)
            {
                RecentAddresses = new string[1];
                RecentAddresses[0] = S;
            }
            else
            {
                // When the list is full, every entry shifts down one place and the oldest is
                // dropped. Example: with ten entries, a new X goes to index 0, old 0–8 move to
                // 1–9, and old 9 is lost.
                if (RecentAddresses.Length == 10)
                {
                    for (int i = RecentAddresses.Length - 2; i >= 0; i--)
                        RecentAddresses[i + 1] = RecentAddresses[i];
                    RecentAddresses[0] = S;
                }
                else
                {
                    string[] NA = new string[RecentAddresses.Length + 1];
                    for (int i = 0; i < RecentAddresses.Length; i++)
                        NA[i + 1] = RecentAddresses[i];
                    NA[0] = S;
                    RecentAddresses = NA;
                }
            }

        }

        Debug.Log("Saving Server Address to List: " + RecentAddresses.Length);

        PlayerPrefs.SetString("ServerNameCount", RecentAddresses.Length.ToString());
        for (int i = 0; i < RecentAddresses.Length; i++)
        {
            PlayerPrefs.SetString("AddressList" + i, RecentAddresses[i]);
        }
    }

    /// <summary>
    /// Set by ConnectSite and cleared by Connect. While set, neither the recent-address list nor
    /// the "ServerName" preference is written.
    /// </summary>
    private bool Quiet = false;

    /// <summary>
    /// Flags ConnectionChanged whenever the argument differs from WebServerURL. The default empty
    /// argument therefore flags it whenever a host is set. Nothing here resets the flag.
    /// </summary>
    public void Reconnect( string Server = "" )
    {
        if (Server != WebServerURL)
            ConnectionChanged = true;
        Connect(Server);
    }

    /// <summary>
    /// Holds the running connection coroutine, so that Connect and ConnectSite can stop it and at
    /// most one of them runs at a time.
    /// </summary>
    Coroutine ConnectionCR = null;
    public bool ConnectionChanged = false;

    /// <summary>
    /// Clears Services, so results from the previous server never mix with the new reply. Trims the
    /// argument, and an empty argument reconnects to the current fields.
    /// </summary>
    public void Connect(string Server = "")
    {
        Services.Clear();
        Quiet = false;
        Server = Server.Trim();
        if (Server != string.Empty)
        {
            ConnectNamedServer(Server);
        }
        if (ConnectionCR != null)
            StopCoroutine(ConnectionCR);
        ConnectionCR = null;
        // StartCoroutine runs ConnectToServer only as far as its first yield, the /api/connect
        // request, before returning here.
        ConnectionCR = StartCoroutine(ConnectToServer());
        //
        // Special Case - The Video Server Is Co-Located In The System To Allow Local Usage.
        // 
        bool VideoFeedFound = false;
        // Reads the Services list of the ARDIServer on the DataCore object as it stands at this
        // moment. A "videofeed" service hands its "connect" parameter to CameraSystem and enables
        // it.
        ARDIServer AS = DataCore.GetCore().GetComponent<ARDIServer>();
        foreach (Service S in AS.Services)
            if (S.Name == "videofeed")
            {

                string VideoHost = S.Parameters["connect"];
                Debug.Log("Video Feed Detected: Connecting to " + VideoHost);
                CameraSystem C = DataCore.GetCore().GetComponent<CameraSystem>();
                if (C != null)
                {
                    C.ConnectString = VideoHost;
                    C.Connect(VideoHost);
                    C.enabled = true;
                    VideoFeedFound = true;
                }
            }
        // With no video service, the camera system is emptied and disabled, so cameras from an
        // earlier server do not remain.
        if (!VideoFeedFound)
        {
            Debug.Log("Video Feed Not Detected");
            CameraSystem C = DataCore.GetCore().GetComponent<CameraSystem>();
            C.ConnectString = string.Empty;
            C.Cameras.Clear();
            C.enabled = false;
        }
    }

    /// <summary>
    /// Works like Connect but sets Quiet, so the address is not saved to preferences. It also
    /// leaves Services, trimming and the camera system alone.
    /// </summary>
    public void ConnectSite(string Server = "")
    {
        Quiet = true;
        if (Server != string.Empty)
        {
            ConnectNamedServer(Server);
        }
        if (ConnectionCR != null)
            StopCoroutine(ConnectionCR);
        ConnectionCR = null;
        ConnectionCR = StartCoroutine(ConnectToServer());
    }

    /// <summary>
    /// Aborts the discovery thread so it cannot keep writing fields after this component is gone.
    /// </summary>
    void OnDestroy()
    {
        if (MonitorThread != null)
            MonitorThread.Abort();
    }


    IEnumerator ConnectToServer()
    {
        m_ConStatus = ConnectionStatus.connecting;


        // Works on local copies, so the fields are rewritten only once the reply has parsed.
        string ServerName = WebServerURL;
        int Port = WebPortNumber;

        Debug.Log("Raw Server Name : " + ServerName);
        //
        // More Complex Version Is Used To Allow Subsites To Be Specified As Part Of The Host Name - i.e. ServerName:Port/SubSite
        //
        int ps = ServerName.IndexOf('/');
        // Example: "plant/s/site1/" with port 8080 gives HostPart "plant" and SubSitePath
        // "/s/site1" after the trailing slash is trimmed, so ServerName becomes
        // "plant:8080/s/site1". Without a slash, "plant" becomes "plant:8080". The port is
        // appended here even when it is 80.
        if (ps > -1)
        {
            Debug.Log("Removing Components...");
            string HostPart = ServerName.Substring(0, ps);
            string SubSitePath = ServerName.Substring(ps);
            if (SubSitePath[SubSitePath.Length - 1] == '/')
                SubSitePath = SubSitePath.Substring(0, SubSitePath.Length - 1);
            ServerName = HostPart + ":" + Port + SubSitePath;
            Debug.Log("Final Result: " + ServerName);
        }
        else
            ServerName += ":" + Port;

        Debug.Log("Confirming Settings With http://" + ServerName + "/api/connect");
        WWW Client = new WWW("http://" + ServerName + "/api/connect");
        yield return Client;
        

        if (!string.IsNullOrEmpty(Client.error))
        {
            Debug.LogError("Connection Failed Accessing http://" + ServerName + "/api/connect - " + Client.error);
            m_ConStatus = ConnectionStatus.failed;
            ButtonAnimator.SetBool("Connected", false);
            yield break;
        }
        else
        {
            bool Failed = false;
            bool AuthRequired = false;
            try
            {
                Debug.Log("Response: Connection Response Recieved");
                // Settings are cleared before the parse, so settings from an earlier server are
                // never kept.
                Settings.Clear();

                XmlDocument Doc = new XmlDocument();
                Doc.LoadXml(Client.text);
                XmlNodeList PropertyNodes = Doc.GetElementsByTagName("name");
                if (PropertyNodes.Count > 0)
                    FriendlyName = PropertyNodes[0].InnerText;

                PropertyNodes = Doc.GetElementsByTagName("authrequired");
                // Any value other than "no" counts as requiring a login. A missing element means
                // no login is required.
                if (PropertyNodes.Count > 0 && PropertyNodes[0].InnerText != "no")
                    AuthRequired = true;

                PropertyNodes = Doc.GetElementsByTagName("sites");
                // The subsite list is replaced only when a "sites" element is present; otherwise
                // the previous list stays. A child without a url attribute throws, and the catch
                // below then marks the connection failed.
                if (PropertyNodes.Count > 0)
                {
                    SubSites = new List<Subsite>();
                    foreach (XmlNode p in PropertyNodes[0])
                    {
                        SubSites.Add(new Subsite(p.Attributes["url"].Value, p.InnerText));
                    }
                    Debug.Log("Site List Loaded");
                }

                XmlNodeList Servicenodes = Doc.GetElementsByTagName("service");
                // From here WebServerURL holds the "host:port[/path]" form built above.
                WebServerURL = ServerName;
                WebPortNumber = Port;
                // Each service keeps every attribute except name in Parameters. The names web,
                // data, mumble and collab also set their matching port and host fields. A "port"
                // value that is missing or not a number throws into the catch below.
                foreach(XmlNode n in Servicenodes)
                {
                    Service S = new Service();
                    S.Name = n.Attributes["name"].Value;
                    foreach(XmlAttribute a in n.Attributes)
                    {
                        if (a.Name != "name")
                            S.Parameters.Add(a.Name, a.Value);
                    }
                    Services.Add(S);
                    if(n.Attributes["name"].Value == "web")
                    {
                        WebPortNumber = int.Parse(n.Attributes["port"].Value);
                    }
                    if( n.Attributes["name"].Value == "data")
                    {
                        SubscriptionPortNumber = int.Parse(n.Attributes["port"].Value);
                        XmlAttribute capt = (XmlAttribute)n.Attributes.GetNamedItem("host");
                        if(capt != null)
                        {
                            SubscriptionHost = capt.Value;
                        }
                    }
                    if (n.Attributes["name"].Value == "mumble")
                    {
                        MumblePort = int.Parse(n.Attributes["port"].Value);
                        XmlAttribute capt = (XmlAttribute)n.Attributes.GetNamedItem("host");
                        if (capt != null)
                        {
                            MumbleHost = capt.Value;
                        }
                    }
                    if( n.Attributes["name"].Value == "collab")
                    {
                        CollabPort = int.Parse(n.Attributes["port"].Value);
                        XmlAttribute capt = (XmlAttribute)n.Attributes.GetNamedItem("host");
                        if (capt != null)
                        {
                            CollabHost = capt.Value;
                        }
                        // Passes the default group to the first CollabConnection found in the
                        // scene, if there is one.
                        capt = (XmlAttribute)n.Attributes.GetNamedItem("defaultgroup");
                        if (capt != null)
                        {
                            CollabGroup = capt.Value;
                            Debug.Log("Group Attribute: " + capt.Value);
                            CollabConnection CC = FindObjectOfType<CollabConnection>();
                            if (CC != null)
                                CC.DefaultGroup = CollabGroup;
                        }
                        else
                            Debug.LogError("Error: Group Attribute not found");
                    }
                    
                }

                // Dictionary.Add throws on a repeated setting name, and that also lands in the
                // catch and fails the connection.
                Servicenodes = Doc.GetElementsByTagName("setting");
                foreach (XmlNode n in Servicenodes)
                {
                    Settings.Add(n.Attributes["name"].Value, n.InnerText );
                }

                try
                {
                    ShowMessage("Connected To " + WebServerURL + ":" + WebPortNumber);
                }
                catch { }
            }
            catch (Exception E)
            {
                // Covers XML that fails to load and any missing attribute. Failed stops the rest
                // of the connect sequence.
                Debug.LogError("Connection Failed Due To Exception - " + E.Message);
                m_ConStatus = ConnectionStatus.failed;
                Failed = true;
            }
 
            if (!Failed)
            {
                Debug.Log("ARDI Server '" + ServerName + "' Verified");
                TmpServerName = WebServerURL + ":" + WebPortNumber;
                //
                // Determine whether we need to dig into the Subsite system before passing control back to the user
                // 
                bool SiteNeeded = false;
                // A site must be chosen when more than one subsite is listed and the URL has no
                // "/s/" segment. Example: three sites with "plant:8080" gives selecting, while
                // "plant:8080/s/site1" or a single site carries on.
                if (SubSites != null && SubSites.Count > 1 && WebServerURL.IndexOf("/s/") == -1)
                {
                    SiteNeeded = true;
                }
                if (!Quiet)
                    PlayerPrefs.SetString("ServerName", FullServerName);
                if (!SiteNeeded)
                {
                    m_ConStatus = ConnectionStatus.connected;
                    try
                    {
                        // With no host from the "data" service, the host is cut at whichever of
                        // ':' or '/' comes first. Example: "plant:8080/s/site1" gives "plant", and
                        // "plant/x" gives "plant".
                        if (SubscriptionHost == string.Empty)
                        {
                            SubscriptionHost = WebServerURL;
                            Debug.Log("Initial Host Name: " + WebServerURL);
                            int Pos = SubscriptionHost.IndexOf(':');
                            int PosTwo = SubscriptionHost.IndexOf('/');
                            if (Pos == -1 || (PosTwo != -1 && PosTwo < Pos))
                                Pos = PosTwo;

                            if (Pos >= 0)
                                SubscriptionHost = SubscriptionHost.Substring(0, Pos);
                            Debug.Log("Simplified Subscription Host Name: " + SubscriptionHost);
                        }
                        else
                        {
                            Debug.Log("Subscription Host Name: " + SubscriptionHost);
                        }

                        if (Browser != null)
                            Browser.NameServer(WebServerURL, FriendlyName);
                    }
                    catch
                    {

                        Debug.LogError("WTF?");

                    }
                    // With credentials, the login runs at once. If it fails, the connection still
                    // counts as made when the server did not require a login, but never as
                    // authenticated.
                    if (Username != string.Empty)
                    {
                        Debug.Log("Authenticating With Credentials For " + Username + " @ http://" + ServerName + "/api/auth");

                        WWWForm Frm = new WWWForm();
                        Frm.AddField("username", Username);
                        Frm.AddField("password", Password);
                        Client = new WWW("http://" + WebURL + "/api/auth", Frm);
                        yield return Client;
                        if (!string.IsNullOrEmpty(Client.error))
                        {
                            Debug.LogError("Authentication Query Failed - " + Client.error);
                            if (!AuthRequired)
                            {
                                m_Connected = true;
                                if (ButtonAnimator != null)
                                    ButtonAnimator.SetBool("Connected", true);
                            }
                            m_Authenticated = false;
                        }
                        else
                        {
                            Debug.Log("Authentication Response: " + Client.text);
                            XmlDocument Doc = new XmlDocument();
                            Doc.LoadXml(Client.text);
                            XmlNodeList Nodes = Doc.GetElementsByTagName("error");
                            if (Nodes.Count > 0)
                            {
                                Debug.LogError("Authentication Failed");
                                if (!AuthRequired)
                                {
                                    m_Connected = true;
                                    if (ButtonAnimator != null)
                                        ButtonAnimator.SetBool("Connected", true);
                                }
                                m_Authenticated = false;
                            }
                            else
                            {
                                // Only a reply with an authcode marks the login as successful and
                                // starts ConnectionComplete.
                                Nodes = Doc.GetElementsByTagName("authcode");
                                if (Nodes.Count > 0)
                                {
                                    m_Connected = true;
                                    if (ButtonAnimator != null)
                                        ButtonAnimator.SetBool("Connected", true);
                                    m_Authenticated = true;
                                    m_AuthCode = Nodes[0].InnerText;
                                    //
                                    // Connection Complete
                                    //
                                    ConnectionComplete();
                                }
                                // The level is read even when there is no authcode. "builder"
                                // allows editing, "admin" allows editing and admin, and any other
                                // or missing level allows neither.
                                m_CanEdit = false;
                                m_Admin = false;
                                Nodes = Doc.GetElementsByTagName("level");
                                if (Nodes.Count > 0)
                                {
                                    if (Nodes[0].InnerText == "builder")
                                    {
                                        m_CanEdit = true;
                                        m_Admin = false;
                                    }
                                    if (Nodes[0].InnerText == "admin")
                                    {
                                        m_CanEdit = true;
                                        m_Admin = true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no credentials and a required login, the status becomes
                        // authrequired and Connected stays false until a login through
                        // AuthenticateUser succeeds.
                        if (AuthRequired)
                        {
                            m_ConStatus = ConnectionStatus.authrequired;
                        }
                        else
                        {
                            Debug.Log("Authorisation Not Required - Connection Successful!");
                            m_Connected = true;
                            if (ButtonAnimator != null)
                                ButtonAnimator.SetBool("Connected", true);
                            ConnectionComplete();
                        }
                    }
                }
                else
                {
                    // Here the button animator shows connected, while Connected stays false and
                    // ConnectionComplete is not called.
                    m_ConStatus = ConnectionStatus.selecting;
                    Debug.Log("User needs to select a site before continuing...");
                    if (ButtonAnimator != null)
                        ButtonAnimator.SetBool("Connected", true);
                }
            }
        }
    }

    /// <summary>
    /// Repeats the login steps of ConnectToServer but reports through the stored AR callback: 0 on
    /// an HTTP error or an "error" element, 1 on an authcode. A reply with neither runs no
    /// callback. Only a success stores the credentials. ConnectionComplete is not called here.
    /// </summary>
    IEnumerator AuthInternal(string user, string pass)
    {
        WWWForm Frm = new WWWForm();
        Frm.AddField("username", user);
        Frm.AddField("password", pass);
        WWW Client = new WWW("http://" + WebURL + "/api/auth", Frm);

        yield return Client;
        if (!string.IsNullOrEmpty(Client.error))
        {
            Debug.LogError("Authentication Query Failed - " + Client.error);
            m_Authenticated = false;
            AR(0);
        }
        else
        {
            Debug.Log("Authentication Response: " + Client.text);
            XmlDocument Doc = new XmlDocument();
            Doc.LoadXml(Client.text);
            XmlNodeList Nodes = Doc.GetElementsByTagName("error");
            if (Nodes.Count > 0)
            {
                Debug.LogError("Authentication Failed");
                AR(0);
                m_Authenticated = false;
            }
            else
            {
                Nodes = Doc.GetElementsByTagName("authcode");
                if (Nodes.Count > 0)
                {
                    m_Connected = true;
                    if (ButtonAnimator != null)
                        ButtonAnimator.SetBool("Connected", true);
                    m_Authenticated = true;
                    m_AuthCode = Nodes[0].InnerText;
                    Username = user;
                    Password = pass;
                    AR(1);
                }
                m_CanEdit = false;
                m_Admin = false;
                Nodes = Doc.GetElementsByTagName("level");
                if (Nodes.Count > 0)
                {
                    if (Nodes[0].InnerText == "builder")
                    {
                        m_CanEdit = true;
                        m_Admin = false;
                    }
                    if (Nodes[0].InnerText == "admin")
                    {
                        m_CanEdit = true;
                        m_Admin = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The code is 0 for failure and 1 for success.
    /// </summary>
    public delegate void AuthResponse(int Code);

    /// <summary>
    /// The callback sits in the single field AR, so with overlapping calls the latest callback
    /// receives every result.
    /// </summary>
    public void AuthenticateUser(string Username, string Password, AuthResponse Au)
    {
        AR = Au;
        StartCoroutine(AuthInternal(Username, Password));
    }

    /// <summary>
    /// Starts two independent requests with no order between them. Each stores its result when its
    /// reply arrives.
    /// </summary>
    void ConnectionComplete()
    {
        //
        //
        // This Will Be Called When We Have Made The Previously-Established Connection
        StartCoroutine(RequestSystemConfig());
        StartCoroutine(GetPersistentData());
    }

    public string Sign(string URL)
    {
        if (m_AuthCode != null && m_AuthCode != string.Empty)
        {
            int ps = URL.IndexOf('?');
            if (ps == -1)
                URL += "?apicode=" + m_AuthCode;
            else
                URL += "&apicode=" + m_AuthCode;
        }
        return URL;
    }

    /// <summary>
    /// Receives the response text, or null when the request reported an error.
    /// </summary>
    public delegate void DataCallback(string Content);

    public void CallAPI(string URL, DataCallback CB)
    {
        StartCoroutine(FetchAPI(URL, CB));
    }

    public void CallAPI(string URL, Dictionary<string, string> Parameters, DataCallback CB)
    {
        StartCoroutine(FetchAPI(URL, Parameters, CB));
    }

    IEnumerator FetchAPI(string URL, DataCallback CB)
    {
        string UR = "http://" + WebURL + "/api/" + URL;
        Debug.LogWarning("Requesting API Function - " + UR);
        WWW Client = new WWW(Sign(UR));
        yield return Client;
        if (!string.IsNullOrEmpty(Client.error))
        {
            Debug.LogError("API Request on " + URL + " Failed - " + Client.error);
            CB(null);
        }
        else
        {
            CB(Client.text);
        }
    }

    /// <summary>
    /// Posts the given parameters as form fields. The auth code is sent as an "apicode" field
    /// rather than in the URL.
    /// </summary>
    IEnumerator FetchAPI(string URL, Dictionary<string, string> Params, DataCallback CB)
    {
        string UR = "http://" + WebURL + "/api/" + URL;
        Debug.LogWarning("Requesting API Function - " + UR);
        WWWForm Frm = new WWWForm();
        foreach (KeyValuePair<string, string> P in Params)
        {
            Frm.AddField(P.Key, P.Value);
            
        }

        if(m_AuthCode != null && m_AuthCode != string.Empty)
        {
            Frm.AddField("apicode", m_AuthCode);
        }

        WWW Client = new WWW(UR, Frm);
        yield return Client;
        if (!string.IsNullOrEmpty(Client.error))
        {
            Debug.LogError("API Request on " + URL + " Failed - " + Client.error);
            CB(null);
        }
        else
        {
            CB(Client.text);
        }

    }

    /// <summary>
    /// Stores the reply text in m_Persistent, which UserPersistent exposes. On an error the
    /// previous value is kept.
    /// </summary>
    IEnumerator GetPersistentData()
    {
        string UR = "http://" + WebURL + "/api/getuserpersistent&camera=true";

        Debug.LogWarning("Requesting Persistent Data- " + UR);
        WWW Client = new WWW(Sign(UR));
        yield return Client;
        if (string.IsNullOrEmpty(Client.error))
        {
            m_Persistent = Client.text;
        }
        else
        {
            Debug.LogError("Failed TO Get Persistent Data: " + Client.error);
        }
    }

    public string UserPersistent { get { return m_Persistent; } }

    private ARDIServer.AuthResponse AR = null;

    //
    // Service List - maintains a list of all the services yielded by the server
    // Along with the connection string data. 
    //
    [Serializable]
    public class Service
    {
        /// <summary>
        /// Holds the value of the service's name attribute, such as "web", "data" or "videofeed".
        /// </summary>
        public string Name = string.Empty;
        /// <summary>
        /// Holds every other attribute of the service element, such as "port", "host" or the
        /// "connect" value read for videofeed.
        /// </summary>
        public Dictionary<string, string> Parameters = new Dictionary<string, string>();

        public Service()
        {

        }
    }

    /// <summary>
    /// Maps each setting element's name to its inner text. It is refilled on every /api/connect
    /// reply.
    /// </summary>
    [HideInInspector]
    public Dictionary<string, string> Settings = new Dictionary<string, string>();

    /// <summary>
    /// Keeps this default until a "data" service reports its port. Close restores it.
    /// </summary>
    [HideInInspector]
    public int SubscriptionPortNumber = 8079;
    /// <summary>
    /// Set from the "data" service's host, or derived from WebServerURL once a connect succeeds.
    /// ConnectNamedServer empties it.
    /// </summary>
    [HideInInspector]
    public string SubscriptionHost = string.Empty;

    /// <summary>
    /// Overwritten by the "mumble" service's port and host when the server lists one.
    /// </summary>
    [HideInInspector]
    public int MumblePort = 6632;
    [HideInInspector]
    public string MumbleHost = string.Empty;

    [HideInInspector]
    public string CollabGroup = string.Empty;

    /// <summary>
    /// Overwritten by the "collab" service's port and host when the server lists one.
    /// </summary>
    [HideInInspector]
    public int CollabPort = 8895;
    [HideInInspector]
    public string CollabHost = string.Empty;

    /// <summary>
    /// Passes the reply text on without checking for an error. A reply that is not XML is caught
    /// inside LoadSystemConfig.
    /// </summary>
    IEnumerator RequestSystemConfig()
    {
        WWW Client = new WWW("http://" + WebURL + "/api/getconfiguration");
        yield return Client;
        LoadSystemConfig(Client.text);
        Debug.Log("System Configuration Successfully Loaded.");
    }

    /// <summary>
    /// Energy and AreaOfEffect are true whenever their attribute is present, whatever its value.
    /// Group stays empty when there is no group attribute.
    /// </summary>
    public class Prop
    {
        public string Name;
        public int ID;
        public string Type;
        public bool AreaOfEffect;
        public bool Energy;
        public string Group = string.Empty;

    }

    /// <summary>
    /// Colour stays white unless a colour attribute is given. ShowInWalker turns false whenever a
    /// hideinwalker attribute is present.
    /// </summary>
    public class Rel
    {
        public string Name;
        public int ID;
        public string Upstream;
        public string Downstream;
        public bool ShowInWalker = true;
        public string Style;
        public Color Colour = Color.white;
    }

    public List<Prop> ARDIProperties = new List<Prop>();
    public List<Rel> ARDIRelationships = new List<Rel>();

    /// <summary>
    /// Matches either the name or the decimal ID text and returns the first hit in list order. For
    /// example, "12" returns whichever comes first: a relationship with ID 12 or one named "12".
    /// Returns null when nothing matches.
    /// </summary>
    public Rel GetRelationshipFromName(string S)
    {
        foreach (Rel R in ARDIRelationships)
        {
            if (R.Name == S)
                return R;
            if (R.ID.ToString() == S)
                return R;
        }
        return null;
    }

    /// <summary>
    /// Uses the same name-or-ID matching as GetRelationshipFromName, over the property list.
    /// </summary>
    public Prop GetPropertyFromName(string S)
    {
        foreach (Prop R in ARDIProperties)
        {
            if (R.Name == S)
                return R;
            if (R.ID.ToString() == S)
                return R;
        }
        return null;
    }

    /// <summary>
    /// Both lists are cleared only after the XML loads, so a reply that is not XML leaves the old
    /// configuration in place. A missing attribute or a bad id partway through leaves the lists
    /// partly filled, because the exception stops the loop.
    /// </summary>
    void LoadSystemConfig(string S)
    {
        Debug.Log(S);
        XmlDocument Doc = new XmlDocument();
        try
        {
            Doc.LoadXml(S);
            ARDIProperties.Clear();
            ARDIRelationships.Clear();

            List<DisplayModeInfo> Values = new List<DisplayModeInfo>();

            XmlAttribute GroupAttr = null;
            XmlNodeList PropertyNodes = Doc.GetElementsByTagName("property");
            foreach (XmlNode p in PropertyNodes)
            {
                Prop NP = new Prop();

                NP.Name = p.Attributes["name"].Value;
                NP.Type = p.Attributes["type"].Value;
                NP.ID = int.Parse(p.Attributes["id"].Value);
                GroupAttr = p.Attributes["group"];
                if (GroupAttr != null)
                    NP.Group = GroupAttr.Value;
                XmlNode cap = p.Attributes.GetNamedItem("energy");
                if (cap != null)
                    NP.Energy = true;
                cap = p.Attributes.GetNamedItem("aoe");
                if (cap != null)
                    NP.AreaOfEffect = true;

                ARDIProperties.Add(NP);
            }

            PropertyNodes = Doc.GetElementsByTagName("relationship");
            foreach (XmlNode p in PropertyNodes)
            {
                Rel NR = new Rel();
                NR.ID = int.Parse(p.Attributes["id"].Value);
                NR.Name = p.Attributes["name"].Value;
                NR.Upstream = p.Attributes["upname"].Value;
                NR.Downstream = p.Attributes["downname"].Value;
                NR.Style = p.Attributes["type"].Value;
                XmlNode cap = p.Attributes.GetNamedItem("colour");
                if (cap != null)
                {
                    NR.Colour = HexToRGB(cap.Value);
                }
                cap = p.Attributes.GetNamedItem("hideinwalker");
                if (cap != null)
                {
                    NR.ShowInWalker = false;
                }
                ARDIRelationships.Add(NR);
            }

        }
        catch (Exception Ex)
        {
            Debug.Log("Exception - " + Ex.Message + " / " + Ex.StackTrace);
        }
    }

    /// <summary>
    /// Maps a value from 0 to 15 to an uppercase hex digit. Any other value throws.
    /// </summary>
    string GetHex(int val)
    {
        string HexValue = "0123456789ABCDEF";
        return string.Empty + HexValue[val];
    }
    /// <summary>
    /// Reads either letter case. Any character that is not a hex digit counts as 0.
    /// </summary>
    int HexToInt(char hex)
    {
        switch (hex)
        {
            case '0':
                return 0;
            case '1':
                return 1;
            case '2':
                return 2;
            case '3':
                return 3;
            case '4':
                return 4;
            case '5':
                return 5;
            case '6':
                return 6;
            case '7':
                return 7;
            case '8':
                return 8;
            case '9':
                return 9;
            case 'A':
                return 10;
            case 'a':
                return 10;
            case 'B':
                return 11;
            case 'b':
                return 11;
            case 'C':
                return 12;
            case 'c':
                return 12;
            case 'D':
                return 13;
            case 'd':
                return 13;
            case 'E':
                return 14;
            case 'e':
                return 14;
            case 'F':
                return 15;
            case 'f':
                return 15;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Reads the first six hex digits after an optional '#', and alpha is always 1. Example:
    /// "#FF8000" gives r=255/255=1, g=(8×16+0)/255≈0.502, b=0. An empty string gives white. Fewer
    /// than six digits throws, which LoadSystemConfig catches.
    /// </summary>
    Color HexToRGB(string color)
    {
        if (color == string.Empty)
            color = "FFFFFF";
        if (color[0] == '#')
        {
            color = color.Substring(1);
        }
        float R = (HexToInt(color[1]) + (HexToInt(color[0]) * 16F)) / 255F;
        float G = (HexToInt(color[3]) + (HexToInt(color[2]) * 16F)) / 255F;
        float B = (HexToInt(color[5]) + (HexToInt(color[4]) * 16F)) / 255F;
        return new Color() { r = R, g = G, b = B, a = 1 };
    }
}
