/*
 * Runs the TCP control session: CollabSocket carries MumbleProto messages, and this class tracks
 * handshake state and mirrors server state into the owning CollabClient. The first ready Update
 * sends Version. Later calls retry Authenticate about once a second until a CryptSetup reply marks
 * the session authenticated, and every ready call reads at most one incoming packet. Handlers add
 * and remove entries in the client's Users and Channels lists and call its hooks, while the first
 * ServerSync records the session id, sets Connected and starts the UDP voice link. Once
 * authenticated, a ping goes out every five seconds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ProtoBuf;
using System.Net;

namespace ColabClient
{
    class CollabCx
    {


        //Packet types from the Mumble source
        public enum PacketType : short
        {
            /// <summary>
            /// Members after Version take implicit values in declaration order (UDPTunnel 1,
            /// Authenticate 2, and so on), so reordering or inserting members changes the ids
            /// passed to CollabSocket; Empty stands apart at Int16.MaxValue.
            /// </summary>
            Version = 0,
            UDPTunnel,
            Authenticate,
            Ping,
            Reject,
            ServerSync,
            ChannelRemove,
            ChannelState,
            UserRemove,
            UserState,
            BanList,
            TextMessage,
            PermissionDenied,
            ACL,
            QueryUsers,
            CryptSetup,
            ContextActionModify,
            ContextAction,
            UserList,
            VoiceTarget,
            PermissionQuery,
            CodecVersion,
            UserStats,
            RequestBlob,
            ServerConfig,
            SuggestConfig,
            Empty = Int16.MaxValue,
        };


        CollabSocket m_Socket;
        CollabClient m_Client;

        public string ClientName = "ARDI";
        public string Server = string.Empty;
        public string Username = string.Empty;
        public string Password = string.Empty;

        /// <summary>
        /// Seconds left before the next Authenticate; it starts short for the first try and is
        /// reset to one second after each try.
        /// </summary>
        float AuthDelay = 0.1f;

        /// <summary>
        /// Authenticating is set once Version has gone out; Authenticated is set by the CryptSetup
        /// handler and ends the Authenticate retries.
        /// </summary>
        bool Authenticating;
        bool Authenticated;
        /// <summary>
        /// True from a ServerSync until a disconnect, a reject or a failed ping.
        /// </summary>
        bool connected = false;
        /// <summary>
        /// True until the first ServerSync; while it is set, per-item add and remove hooks are not
        /// called.
        /// </summary>
        bool InitialLoad = true;

        /// <summary>
        /// Starts at DateTime.MinValue, so the first Process after authentication pings at once.
        /// </summary>
        DateTime LastPing;

        /// <summary>
        /// Set from ServerSync; MyChannelID follows user states for this session.
        /// </summary>
        int MySessionID;
        int MyUserID;
        int MyChannelID;

        public CollabCx()
        {
        }

        public void SetClient(CollabClient Cli)
        {
            m_Client = Cli;
        }

        /// <summary>
        /// Uses the first resolved address and throws ArgumentException when there is none, which
        /// Connect catches and reports as failure.
        /// </summary>
        public static IPEndPoint GetIPEndPointFromHostName(string hostName, int port)
        {
            IPAddress[] addresses = Dns.GetHostAddresses(hostName);
            if (addresses.Length == 0)
            {
                throw new ArgumentException(
                    "Unable to retrieve address from specified host name.",
                    "hostName"
                    );
            }
            return new IPEndPoint(addresses[0], port);
        }

        public bool Connected
        {
            get
            {
                return connected;
            }
        }

        /// <summary>
        /// Does nothing until the socket exists and reports IsReady. The countdown uses Unity's
        /// frame time, so the retry interval follows the host's frame timing.
        /// </summary>
        public void Update()
        {
            if (m_Socket != null)
            {
                if (m_Socket.IsReady)
                {
                    if (!Authenticated)
                    {
                        if (!Authenticating)
                        {
                            Handshake();
                        }
                        else
                        {
                            if (AuthDelay <= 0f)
                            {
                                AuthDelay = 1.0f;
                                Authenticate();
                            }
                            else
                            {
                                AuthDelay -= UnityEngine.Time.deltaTime;
                            }
                        }
                    }
                    Process();
                }
            }

        }


        public int SessionID
        {
            get
            {
                return MySessionID;
            }
        }

        public int UserID
        {
            get
            {
                return MyUserID;
            }
        }

        public int ChannelID
        {
            get
            {
                return MyChannelID;
            }
        }

        /// <summary>
        /// A send failure closes the socket and clears connected, which the client sees through
        /// IsConnected.
        /// </summary>
        private void Ping()
        {
            MumbleProto.Ping ping = new MumbleProto.Ping();
            ping.good = 0;
            try
            {
                m_Socket.SendProto<MumbleProto.Ping>(PacketType.Ping, ping);
            }
            catch
            {
                UnityEngine.Debug.Log("Unable To Send Ping. Connection Lost?");
                m_Socket.Close(); //try to close our end
                connected = false;
            }
        }
        /// <summary>
        /// Handles at most one packet per call, so a burst of packets takes several Update calls.
        /// Pinging comes first and happens even when no data waits. LockTarget is held from reading
        /// the type until the body is fetched, so other users of that lock cannot run between the
        /// two reads.
        /// </summary>
        private void Process()
        {
            if (Authenticated)
            {
                if (LastPing.AddSeconds(5) < DateTime.Now)
                {
                    Ping();
                    LastPing = DateTime.Now;
                }
            }

            PacketType Incoming;

            if (!m_Socket.IsDataAvailable)
                return;

            lock (m_Socket.LockTarget)
            {
                try
                {
                    Incoming = m_Socket.GetNextPacketType();
                }
                catch
                {
                    return; //hopefully we have more than just a partial packet....
                }

                UnityEngine.Debug.Log("Incoming Packet: " + Incoming);

                try
                {
                    // Each listed type is fetched into its message and passed to its handler, and
                    // other types go to SkipProto. A handler exception is logged and ends this
                    // call.
                    switch (Incoming)
                    {
                        case PacketType.Version:
                            MumbleProto.Version ver = new MumbleProto.Version();
                            m_Socket.FetchProto<MumbleProto.Version>(out ver);
                            Process_Version(ver);
                            break;

                        case PacketType.Reject:
                            MumbleProto.Reject rej = new MumbleProto.Reject();
                            m_Socket.FetchProto<MumbleProto.Reject>(out rej);
                            Process_Reject(rej);

                            break;

                        case PacketType.Authenticate:
                            MumbleProto.Authenticate auth = new MumbleProto.Authenticate();
                            m_Socket.FetchProto<MumbleProto.Authenticate>(out auth);
                            Process_Auth(auth);
                            break;

                        case PacketType.CryptSetup:
                            MumbleProto.CryptSetup Crypt = new MumbleProto.CryptSetup();
                            m_Socket.FetchProto<MumbleProto.CryptSetup>(out Crypt);
                            Process_Crypt(Crypt);
                            break;

                        case PacketType.ChannelState:
                            MumbleProto.ChannelState Chan = new MumbleProto.ChannelState();
                            m_Socket.FetchProto<MumbleProto.ChannelState>(out Chan);
                            Process_Channel(Chan);
                            break;

                        case PacketType.UserState:
                            MumbleProto.UserState User = new MumbleProto.UserState();
                            m_Socket.FetchProto<MumbleProto.UserState>(out User);
                            Process_User(User);
                            break;

                        case PacketType.ChannelRemove:
                            MumbleProto.ChannelRemove ChR = new MumbleProto.ChannelRemove();
                            m_Socket.FetchProto<MumbleProto.ChannelRemove>(out ChR);
                            Process_ChannelRemove(ChR);
                            break;

                        case PacketType.UserRemove:
                            MumbleProto.UserRemove UR = new MumbleProto.UserRemove();
                            m_Socket.FetchProto<MumbleProto.UserRemove>(out UR);
                            Process_UserRemove(UR);
                            break;

                        case PacketType.ServerSync:
                            MumbleProto.ServerSync Sync = new MumbleProto.ServerSync();
                            m_Socket.FetchProto<MumbleProto.ServerSync>(out Sync);
                            Process_Sync(Sync);
                            break;

                        case PacketType.TextMessage:
                            MumbleProto.TextMessage Message = new MumbleProto.TextMessage();
                            m_Socket.FetchProto<MumbleProto.TextMessage>(out Message);
                            Process_TextMessage(Message);
                            break;

                        case PacketType.UDPTunnel:
                            {
                                MumbleProto.UDPTunnel Tun = new MumbleProto.UDPTunnel();
                                m_Socket.FetchProto<MumbleProto.UDPTunnel>(out Tun);
                 
                                ProcessVoiceData(Tun);
                                break;
                            }
                        default:
                            m_Socket.SkipProto();
                            break;

                    }
                }
                catch (Exception E)
                {
                    UnityEngine.Debug.LogError("Exception While Processing Response - " + E.Message + " / " + E.StackTrace);
                    return;
                }
           }
        }

        private void Process_Version(MumbleProto.Version Ver)
        {
        }

        /// <summary>
        /// Handles voice tunnelled over TCP; only packets whose first byte has bit 64 set are
        /// passed on. The sequence number is read from byte 1, and the count returned by getValue
        /// is added to bytesUsed to give the payload offset; if it returns 1, the client gets
        /// offset 2.
        /// </summary>
        private void ProcessVoiceData(MumbleProto.UDPTunnel Tunnel)
        {
            byte Type = Tunnel.packet[0];

            if ((Type & 64) != 0)
            {


                UnityEngine.Debug.Log("Incoming SPEEX data...");

                ulong sequence = 0;

                int bytesUsed = 1;

                bytesUsed += MumbleNum.getValue(Tunnel.packet, 1, out sequence);

                ulong count = sequence;

                UnityEngine.Debug.Log("Sequence: " + count);


                m_Client.NewSpeexData(Tunnel.packet, bytesUsed, count);
            }
        }


        /// <summary>
        /// Logs the reason when the server sent one, then closes the socket and clears connected.
        /// </summary>
        private void Process_Reject(MumbleProto.Reject Rej)
        {
            string ErrorMessage = "User Rejected";
            if (Rej.reasonSpecified)
            {
                ErrorMessage = ErrorMessage + " - " + Rej.reason;
            }
            System.Console.WriteLine(ErrorMessage);
            m_Socket.Close();
            connected = false;
        }

        private void Process_Auth(MumbleProto.Authenticate Auth)
        {
            int t = 0;
        }

        /// <summary>
        /// Treats CryptSetup as the sign that authentication succeeded. It answers with a
        /// CryptSetup carrying a fixed client nonce and sets Authenticated, which stops the
        /// Authenticate retries and starts pinging.
        /// </summary>
        private void Process_Crypt(MumbleProto.CryptSetup C)
        {
            UnityEngine.Debug.Log("Authentication Packet Received!!!!!-----");
            MumbleProto.CryptSetup nCrypt = new MumbleProto.CryptSetup();
            nCrypt.client_nonce= Encoding.ASCII.GetBytes("12345678");
            m_Socket.SendProto<MumbleProto.CryptSetup>(PacketType.CryptSetup, nCrypt);
            Authenticated = true;
        }

        /// <summary>
        /// Without a session field, MySessionID keeps its previous value (0 at first). The first
        /// sync calls UsersChanged and ChannelsChanged and ignores their exceptions; clearing
        /// InitialLoad afterwards lets later adds and removes fire their own hooks. It ends by
        /// starting the UDP link through the client's VCC, which CollabClient.Connect creates.
        /// </summary>
        private void Process_Sync(MumbleProto.ServerSync Sync)
        {
            if (Sync.sessionSpecified)
            {
                MySessionID = (int)Sync.session;
            }
            m_Client.Connected(MySessionID);
            connected = true;
            if (InitialLoad)
            {
                try
                {
                    m_Client.UsersChanged();
                    m_Client.ChannelsChanged();
                }
                catch
                {
                }
            }
            InitialLoad = false;
            UnityEngine.Debug.LogWarning("Server Sync Arrived!");
            m_Client.VCC.Connect();
        }

        /// <summary>
        /// Requests a temporary channel under parent 0; Channels changes only when the server sends
        /// back a channel state.
        /// </summary>
        public void AddRoom(string Name)
        {
			MumbleProto.ChannelState cs = new MumbleProto.ChannelState();
            cs.description = string.Empty;
            cs.name = Name;
			cs.parent=0;
			cs.temporary = true;
            m_Socket.SendProto<MumbleProto.ChannelState>(PacketType.ChannelState, cs);
        }



        /// <summary>
        /// A known session gets its channel updated (0 when the message names none), followed by
        /// UserStateChanged. An unknown session is appended to Users and announced with UserAdded
        /// after the first sync. In both cases, a message for this client's own session that names
        /// a channel updates MyChannelID.
        /// </summary>
        private void Process_User(MumbleProto.UserState U)
        {

            if (U.sessionSpecified)
            {
                foreach (CollabClient.User u in m_Client.Users)
                {
                    if (u.ID == U.session)
                    {

                        if (U.channel_idSpecified)
                        {
                            u.ChannelID = (int)U.channel_id;
                        }
                        else
                        {
                            u.ChannelID = 0;
                        }
                        m_Client.UserStateChanged(u);

                        if ((int)U.session == MySessionID)
                        {
                            if (U.channel_idSpecified)
                            {
                                MyChannelID = (int)U.channel_id;
                            }
                        }
                        return;
                    }
                }
            }

            if (U.sessionSpecified)
            {
                if (U.session == MySessionID)
                {
                    if (U.channel_idSpecified)
                    {
                        MyChannelID = (int)U.channel_id;
                    }
                }
            }

            CollabClient.User NewUser = new CollabClient.User((int)U.session, U.name, (int)U.channel_id, (int)U.user_id);
            UnityEngine.Debug.LogWarning("Adding User "+U.name+" / "+U.user_id+" "+U.session+"!");

            m_Client.Users.Add(NewUser);

            if (!InitialLoad)
            {
                m_Client.UserAdded(NewUser);
            }
        }


        /// <summary>
        /// Only new channel ids are added; a state message for a known channel leaves its name and
        /// parent unchanged. The first channel ever added becomes RootChannel.
        /// </summary>
        private void Process_Channel(MumbleProto.ChannelState C)
        {
            bool exists = false;

            foreach (CollabClient.Channel c in m_Client.Channels)
            {
                if (c.ID == C.channel_id)
                {
                    exists = true;
                    break;
                }
            }

            if (!exists)
            {
                CollabClient.Channel NewChan = new CollabClient.Channel((int)C.channel_id, C.name,(int)C.parent);
                m_Client.Channels.Add(NewChan);

                if (m_Client.RootChannel==null)
                {
                    m_Client.RootChannel = NewChan;
                }

                if (!InitialLoad)
                {
                    m_Client.ChannelAdded(NewChan);
                }

            }

        }

        /// <summary>
        /// Returns right after Remove so the foreach never resumes over the changed list; the hook
        /// receives an entry that is already out of Users, and an unknown session is ignored.
        /// </summary>
        private void Process_UserRemove(MumbleProto.UserRemove U)
        {
            if (U.sessionSpecified)
            {
                foreach (CollabClient.User u in m_Client.Users)
                {
                    if (u.ID == U.session)
                    {
                        m_Client.Users.Remove(u);
                        if (!InitialLoad)
                        {
                            m_Client.UserRemoved(u);
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as user removal: remove, call the hook after the first sync, then return
        /// before enumeration resumes.
        /// </summary>
        private void Process_ChannelRemove(MumbleProto.ChannelRemove C)
        {
            foreach (CollabClient.Channel c in m_Client.Channels)
            {
                if (c.ID == C.channel_id)
                {
                    m_Client.Channels.Remove(c);
                    if (!InitialLoad)
                    {
                        m_Client.ChannelRemoved(c);
                    }
                    return;
                }
            }
        }

   
        /// <summary>
        /// Marks the message private when it lists any recipient session; actor is the sender's
        /// session id.
        /// </summary>
        void Process_TextMessage(MumbleProto.TextMessage M)
        {
            UnityEngine.Debug.Log("New Incoming Text Message: " + M.message + " from " +M.actor);

            bool Private = false;
            if (M.session.Count > 0)
            {
                Private = true;
            }
            m_Client.NewTextMessage(M.message, M.actor,Private);

        }

		public void StartSpeaking()
		{
		}

        /// <summary>
        /// Wraps the caller's bytes unchanged in a UDPTunnel message; no header is added here.
        /// </summary>
        public void SendAudio(byte[] buf)
        {
            MumbleProto.UDPTunnel tun = new MumbleProto.UDPTunnel();
            tun.packet = buf;
            m_Socket.SendProto<MumbleProto.UDPTunnel>(PacketType.UDPTunnel,tun);

        }


        /// <summary>
        /// Setting Authenticating first makes Update switch to the Authenticate countdown from the
        /// next call. The version packs 1, 2 and 0 into separate bytes: 65536 + 512 + 0 = 66048.
        /// </summary>
        void Handshake()
        {
            Authenticating = true;
            MumbleProto.Version Ver = new MumbleProto.Version();
            Ver.release = "ARDI-VE";
            Ver.version = (1 << 16) | (2 << 8) | ((0 & 0xff));
            Ver.os = System.Environment.OSVersion.ToString();
            Ver.os_version = System.Environment.OSVersion.VersionString;
			
            m_Socket.SendProto<MumbleProto.Version>(PacketType.Version, Ver);
        }   

        /// <summary>
        /// Sent repeatedly by Update until Authenticated is set; each send uses the stored Username
        /// and Password, which Connect may have taken from the server string.
        /// </summary>
        void Authenticate()
        {
            MumbleProto.Authenticate Auth = new MumbleProto.Authenticate();
            Auth.username = Username;
            Auth.password = Password;
			Auth.opus = true;
            Auth.celt_versions.AddRange(new int [] { -2147483637 });
            
            m_Socket.SendProto<MumbleProto.Authenticate>(PacketType.Authenticate, Auth);


        }

        /// <summary>
        /// Parses "user:pw@host:port", where the credentials and the port are optional. For
        /// "name:pw@host:1234" it sets Username "name", Password "pw", Server "host" and port 1234;
        /// without a port, 450 is used. A non-numeric port throws from int.Parse before any socket
        /// is created. Returning true only means the socket opened.
        /// </summary>
        public bool Connect(string ServerName="", string Username="", string Password="")
        {

            if (ServerName == string.Empty)
            {
                ServerName = Server;
            }
            Server = ServerName;

            if (Server == string.Empty)
            {
                return false;
            }

            int port = 450;
            string HostName = Server;

            UnityEngine.Debug.Log("Connecting to Server: " + Server.Substring(Server.LastIndexOf('@') + 1));
            
            string[] parts = HostName.Split('@');

            if (parts.Length > 1)
            {
                Server = parts[1];

                parts = parts[0].Split(':');

                this.Username = parts[0];
                this.Password = parts.Length > 1 ? parts[1] : string.Empty;
            }

            parts = Server.Split(':');
            if (parts.Length > 1)
            {
                port = int.Parse(parts[1]);
                Server = parts[0];
            }
            UnityEngine.Debug.Log("Server: " + Server + " Port: " + port);

            // Cleared so a reconnect repeats the version and authenticate steps.
            Authenticated = false;
            Authenticating = false;
            m_Socket = new CollabSocket();

            try
            {
                m_Socket.Connect(GetIPEndPointFromHostName(Server, port),Server);
            }
            catch (Exception E)
            {
                UnityEngine.Debug.Log("FAILED TO OPEN SOCKET: " + E.Message);
                m_Socket = null;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Clears connected at once, so IsConnected turns false without waiting for the server.
        /// </summary>
        public void Disconnect()
        {
            m_Socket.Close();
            connected = false;
        }

        /// <summary>
        /// Asks the server to move this session; MyChannelID and the local user entry change only
        /// when a user state comes back.
        /// </summary>
        public void MoveUser(int ID)
        {
            MumbleProto.UserState State = new MumbleProto.UserState();
            State.actor = (uint)MySessionID;
            State.channel_id = (uint)ID;
            m_Socket.SendProto<MumbleProto.UserState>(PacketType.UserState, State);
        }

        /// <summary>
        /// Targets one channel through channel_id; SendTextMessageToUser fills the session list
        /// instead, and a message with a session list is marked private on receipt.
        /// </summary>
        public void SendTextMessageToChannel(string Msg,int FromSession,int Channel)
        {
            MumbleProto.TextMessage M = new MumbleProto.TextMessage();
            M.actor = (uint)FromSession;
            M.channel_id.Add((uint)Channel);
            M.message = Msg;
            m_Socket.SendProto<MumbleProto.TextMessage>(PacketType.TextMessage, M);
        }

        public void SendTextMessageToUser(string Msg, int FromSession, int User)
        {
            MumbleProto.TextMessage M = new MumbleProto.TextMessage();
            M.actor = (uint)FromSession;
            M.session.Add((uint)User);
            M.message = Msg;
            m_Socket.SendProto<MumbleProto.TextMessage>(PacketType.TextMessage, M);
        }


    }
}
