using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

// The program's collaboration session: a Mumble connection (ColabClient.CollabClient) to the ARDI "collab"
// service. Users in the same channel (the group, DefaultGroup) see each other's broadcasts: a text message
// "CMD^args" sent to the channel is run by the IShareHandler whose ShareCommand is CMD. A private "CMD^args"
// (ShareWith) is offered in the text chat for the user to accept; other private text is chat.
public class CollabConnection : MonoBehaviour {

    public static CollabConnection Instance;

    // One share offered to this user, waiting for them to accept it.
    public class ShareQueueItem
    {
        public IShareHandler Handler;
        public string Payload;
        public bool CloseOnAccept;
    }

    // The Mumble client, passing its events back to this component.
    class Client : ColabClient.CollabClient
    {
        public CollabConnection Owner;

        /// <summary>
        /// Every user event rebuilds the whole contact list.
        /// </summary>
        public override void UsersChanged() { Owner.RefreshContacts(); }
        public override void UserAdded(User U) { Owner.RefreshContacts(); }
        public override void UserRemoved(User U) { Owner.RefreshContacts(); }
        public override void UserStateChanged(User U) { Owner.RefreshContacts(); }

        public override void Connected(int Sess)
        {
            base.Connected(Sess);
            Owner.JoinGroup();
        }

        public override void NewTextMessage(string Msg, uint From, bool IsPrivate)
        {
            Owner.Received(Msg, (int)From, IsPrivate);
        }
    }

    public string ARDIServer = string.Empty;    // host:port of the ARDI web server
    public string DefaultGroup = string.Empty;  // channel the group meets in
    public string Username = string.Empty;
    public int BroadcasterID = -1;              // session of the user whose broadcasts we follow

    public TextChatSession TextChatUI;
    public GameObject ContactPrefab;            // holds a CollabContactUI
    public Transform ContactList;
    public float ContactHeight = 30f;
    public GameObject[] Overlays;               // hidden while an OverlayDisabler is enabled

    Client m_Client;
    bool m_Broadcasting;
    List<GameObject> m_Contacts = new List<GameObject>();
    List<GameObject> m_HiddenOverlays = new List<GameObject>();

    public static bool Broadcasting
    {
        // False when no connection component exists.
        get { return Instance != null && Instance.IsBroadcasting; }
    }

    // While set, this user's actions are sent to the group; turning it off tells the group.
    public bool IsBroadcasting
    {
        get { return m_Broadcasting; }
        set
        {
            // Only the on-to-off change sends the cancel, tagged with our own session. It is
            // dropped when not connected.
            if (m_Broadcasting && !value)
                BroadcastToGroup("CANCELBROADCAST^" + SessionID);
            m_Broadcasting = value;
        }
    }

    public int SessionID
    {
        // -1 while there is no client.
        get { return m_Client != null ? m_Client.SessionID : -1; }
    }

    public bool IsConnected
    {
        get { return m_Client != null && m_Client.IsConnected; }
    }

    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {
        Instance = this;
        // Connects only when a web server is set. OnDisable always disconnects.
        if (ARDIServer != string.Empty)
            Connect();
    }

    void OnDisable()
    {
        Disconnect();
    }

    void Update()
    {
        if (m_Client != null)
            m_Client.Update();
    }

    public void UpdateUsername(string Name)
    {
        Username = Name;
        // The saved name is used on the next Connect. It reconnects only when connected, so the
        // new name takes effect at once.
        PlayerPrefs.SetString("ARDICollabUser", Name);
        if (IsConnected)
        {
            Disconnect();
            Connect();
        }
    }

    void Connect()
    {
        if (IsConnected)
            return;

        // The collab service from /api/connect, on the web server's host unless it names its own.
        string Host = ARDIServer.Split(':')[0];
        int Port = 0;
        ARDIServer Server = DataCore.GetCore().GetComponent<ARDIServer>();
        if (Server != null)
        {
            if (Server.CollabHost != string.Empty)
                Host = Server.CollabHost;
            Port = Server.CollabPort;
            // A DefaultGroup set on this component wins over the server's group.
            if (DefaultGroup == string.Empty)
                DefaultGroup = Server.CollabGroup;
        }

        m_Client = new Client();
        m_Client.Owner = this;
        Debug.Log("Connecting to collaboration server " + Host + ":" + Port + " as " + Username);
        // A failed connect leaves m_Client null, so later sends are dropped silently until the
        // next OnEnable.
        if (!m_Client.Connect(Host + ":" + Port, Username, string.Empty))
        {
            Debug.LogWarning("Unable to reach the collaboration server " + Host + ":" + Port);
            m_Client = null;
        }
    }

    void Disconnect()
    {
        if (IsConnected)
            m_Client.Disconnect();
        // Clears the client and the contact list even when not connected.
        m_Client = null;
        RefreshContacts();
    }

    // Moves to the group's channel, creating it if the server has none by that name.
    void JoinGroup()
    {
        if (DefaultGroup == string.Empty)
            return;
        foreach (ColabClient.CollabClient.Channel C in m_Client.Channels)
        {
            // The first channel with exactly this name wins.
            if (C.Name == DefaultGroup)
            {
                m_Client.MoveToChannel(C.ID);
                return;
            }
        }
        m_Client.AddRoom(DefaultGroup);
    }

    public void BroadcastToGroup(string Message)
    {
        if (!IsConnected)
            return;
        m_Client.SendTextMessage(Message);
    }

    // Session of the connected user with this name, -1 if none.
    public static int GetServerUserIDFromName(string Name)
    {
        if (Instance == null || Instance.m_Client == null)
            return -1;
        foreach (ColabClient.CollabClient.User U in Instance.m_Client.Users)
        {
            // The first user with this name wins when names repeat.
            if (U.Name == Name)
                return U.ID;
        }
        return -1;
    }

    string NameOf(int Session)
    {
        if (m_Client != null)
        {
            foreach (ColabClient.CollabClient.User U in m_Client.Users)
            {
                if (U.ID == Session)
                    return U.Name;
            }
        }
        // Unknown sessions show as, for example, "User 7".
        return "User " + Session;
    }

    // Opens the text chat with a user.
    public void MessageWith(int Session)
    {
        if (Session < 0 || TextChatUI == null)
            return;
        TextChatUI.Open(Session, NameOf(Session));
    }

    // Opens the text chat with a user, offering the share commands to send them.
    public void ShareWith(int Session)
    {
        if (Session < 0 || TextChatUI == null)
            return;
        TextChatUI.Open(Session, NameOf(Session));
        TextChatUI.ShowShareOptions(GetHandlers());
    }

    // Sends one share to a user: they see the handler's ActionName and may accept it.
    public void SendShare(int Session, IShareHandler Handler)
    {
        if (!IsConnected)
            return;
        // The receiver splits at the first '^', so the payload itself may contain '^'.
        m_Client.SendTextMessageToUser(Handler.ShareCommand + "^" + Handler.GetPayload(), Session);
    }

    public void SendChat(int Session, string Message)
    {
        if (!IsConnected)
            return;
        m_Client.SendTextMessageToUser(Message, Session);
    }

    public List<IShareHandler> GetHandlers()
    {
        List<IShareHandler> Handlers = new List<IShareHandler>();
        foreach (MonoBehaviour M in FindObjectsOfType<MonoBehaviour>())
        {
            if (M is IShareHandler)
                Handlers.Add((IShareHandler)M);
        }
        return Handlers;
    }

    IShareHandler FindHandler(string Command)
    {
        foreach (IShareHandler H in GetHandlers())
        {
            if (H.ShareCommand == Command)
                return H;
        }
        return null;
    }

    void Received(string Message, int From, bool IsPrivate)
    {
        IShareHandler Handler = null;
        string Payload = string.Empty;
        // A message with no '^', or one starting with '^', names no command. A private message
        // whose command has no handler is shown as plain chat.
        int Split = Message.IndexOf('^');
        if (Split > 0)
        {
            Handler = FindHandler(Message.Substring(0, Split));
            Payload = Message.Substring(Split + 1);
        }

        if (!IsPrivate)
        {
            // Group text without a handler, or whose handler is not a Broadcast type, is ignored.
            if (Handler == null)
                return;
            if (Handler.GetShareType() == IShareType.Broadcast)
            {
                // Every broadcast except a cancel makes its sender the user we follow. A cancel
                // leaves BroadcasterID as it was.
                if (!(Handler is ShareCancelBroadcast))
                    BroadcasterID = From;
                Handler.HandleShare(Payload);
            }
            return;
        }

        if (TextChatUI == null)
            return;
        // Open clears the history when the partner changes, so a message from someone else
        // replaces the current conversation.
        if (TextChatUI.PartnerID != From || !TextChatUI.gameObject.activeSelf)
            TextChatUI.Open(From, NameOf(From));
        if (Handler != null)
        {
            ShareQueueItem Item = new ShareQueueItem();
            Item.Handler = Handler;
            Item.Payload = Payload;
            // Captured when the share arrives, not when it is accepted.
            Item.CloseOnAccept = Handler.CloseOnAccept();
            TextChatUI.AddShare(NameOf(From), Item);
        }
        else
        {
            TextChatUI.AddMessage(NameOf(From), Message);
        }
    }

    // Lists the other users in our channel.
    void RefreshContacts()
    {
        foreach (GameObject G in m_Contacts)
            Destroy(G);
        m_Contacts.Clear();

        if (m_Client == null || ContactPrefab == null || ContactList == null)
            return;

        foreach (ColabClient.CollabClient.User U in m_Client.Users)
        {
            // Skips ourselves and users in other channels.
            if (U.ID == m_Client.SessionID || U.ChannelID != m_Client.ChannelID)
                continue;
            GameObject G = Instantiate(ContactPrefab, ContactList);
            CollabContactUI C = G.GetComponent<CollabContactUI>();
            if (C == null)
                C = G.AddComponent<CollabContactUI>();
            C.SessionID = U.ID;
            C.Name = U.Name;
            C.UserID = U.UserID;
            C.Collab = this;
            Text T = G.GetComponentInChildren<Text>();
            if (T != null)
                T.text = U.Name;
            RectTransform R = G.GetComponent<RectTransform>();
            if (R != null)
                R.anchoredPosition = new Vector2(0, -m_Contacts.Count * ContactHeight);
            m_Contacts.Add(G);
        }
    }

    public void DisableOverlays()
    {
        if (Overlays == null)
            return;
        foreach (GameObject G in Overlays)
        {
            // Records only overlays that are active now, so EnableOverlays restores just those it
            // hid, and repeated calls add no duplicates.
            if (G != null && G.activeSelf)
            {
                G.SetActive(false);
                m_HiddenOverlays.Add(G);
            }
        }
    }

    public void EnableOverlays()
    {
        foreach (GameObject G in m_HiddenOverlays)
        {
            if (G != null)
                G.SetActive(true);
        }
        m_HiddenOverlays.Clear();
    }

    void OnApplicationQuit()
    {
        // Leaves the server on quit.
        Disconnect();
    }
}
