/*
 * Wraps a CollabCx control connection and a UDP voice link in one client object that holds the
 * lists of users and channels and offers overridable hooks. Connect sets up CollabCx. When its
 * socket opens, Connect also creates a VoiceChatConnection, whose UDP threads start later when
 * CollabCx handles the server sync. The host must call Update repeatedly; CollabCx then reads
 * packets, edits the Users and Channels lists in place and calls the virtual methods here.
 * Outgoing voice is cut into whole encoder frames, Speex-encoded and sent as UDP datagrams with a
 * five-byte header, while a listener thread keeps one IncomingVoice per sending session.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using NSpeex;
using System.Threading;


namespace ColabClient
{
    class CollabClient
    {
        /// <summary>
        /// Assigned by CollabCx to the first channel it adds; later channels leave it as it is,
        /// even if that channel is removed.
        /// </summary>
        public Channel RootChannel;
        /// <summary>
        /// Filled and pruned by CollabCx through the Users property; entries are matched by
        /// User.ID, which holds the server session id.
        /// </summary>
        protected List<User> m_Users=  new List<User> ();
        protected List<Channel> m_Channels = new List<Channel>();
        /// <summary>
        /// Copied from the server sync in Connected; pings and voice packets put it in their
        /// header.
        /// </summary>
        public int SessionID;
        private CollabCx m_Connection;
        /// <summary>
        /// Replaced by Connect each time the control socket opens; its threads start only when the
        /// server sync arrives.
        /// </summary>
        public VoiceChatConnection VCC;

        private void Close()
        {
            if (VCC!=null)
            {
                VCC.Disconnect();
            }
        }

        public List<User> Users
        {
            get
            {
                return m_Users;
            }
        }

        public List<Channel> Channels
        {
            get
            {
                return m_Channels;
            }
        }

        /// <summary>
        /// This client's channel as last reported by a user state for its own session.
        /// </summary>
        public int ChannelID
        {
            get
            {
                return m_Connection.ChannelID;
            }
        }

        /// <summary>
        /// Sends a move request only when ID matches a channel already in Channels; the local User
        /// entry changes only when the server answers with a user state.
        /// </summary>
        public void MoveToChannel(int ID)
        {
            foreach (Channel c in Channels)
            {
                if (c.ID == ID)
                {
                    m_Connection.MoveUser(ID);
                }
            }
        }

        public void AddRoom(string Name)
        {
            m_Connection.AddRoom (Name);
        }

        /// <summary>
        /// Looks up this client's own entry by session id and sends to that entry's channel; if the
        /// server has not yet listed this session, nothing is sent.
        /// </summary>
        public void SendTextMessage(string S)
        {
            int Me = m_Connection.SessionID;

            foreach (User U in Users)
            {
                if (U.ID == Me)
                {
                    m_Connection.SendTextMessageToChannel(S, U.ID, U.ChannelID);
                }
            }
        }

        /// <summary>
        /// ID is the target's session id, as stored in User.ID; the message only goes out once this
        /// client's own entry is in Users.
        /// </summary>
        public void SendTextMessageToUser(string S,int ID)
        {

            int Me = m_Connection.SessionID;

            foreach (User U in Users)
            {
                if (U.ID==Me)
                {
                    m_Connection.SendTextMessageToUser(S, U.ID, ID);
                }
            }
        }


        /// <summary>
        /// Overridable hooks called by CollabCx while it processes packets inside Update; the
        /// per-item add and remove hooks are held back until the first server sync, which instead
        /// calls UsersChanged and ChannelsChanged once.
        /// </summary>
        public virtual void ChannelsChanged()
        {
        }

        public virtual void UsersChanged()
        {
        }

        public virtual void UserStateChanged(User U)
        {
        }

        public virtual void UserAdded(User U)
        {
        }

        public virtual void ChannelAdded(Channel C)
        {
        }

        public virtual void ChannelRemoved(Channel C)
        {
        }

        public virtual void UserRemoved(User U)
        {
        }

        /// <summary>
        /// From is the sender's session id; IsPrivate is true when the message named recipient
        /// sessions.
        /// </summary>
        public virtual void NewTextMessage(string Msg,uint From,bool IsPrivate)
        {
        }

        /// <summary>
        /// Factory called on the listener thread for each new sending session; override it to
        /// return a subclass whose hooks play the audio. Decoder and Buffer are assigned after it
        /// returns, so a subclass constructor cannot use them.
        /// </summary>
        public virtual IncomingVoice CreateIVoice()
        {
            return new IncomingVoice();
        }

        /// <summary>
        /// Receives voice tunnelled over the control connection; offset points past the type byte
        /// and the sequence number, so the payload starts at buffer[offset].
        /// </summary>
        public virtual void NewSpeexData(byte[] buffer, int offset, ulong Sequence)
        {
        }

        /// <summary>
        /// ID holds the server session id and UserID the registered user id, as CollabCx fills them
        /// from a user state.
        /// </summary>
        public class User
        {
            public string Name;
            public int ID;
            public int ChannelID;
            public int UserID;
            public User(int id, string Nm,int Chan=0,int UID=0)
            {
                Name = Nm;
                ID = id;
                ChannelID = Chan;
                UserID = UID;

            }
        }

        public class Channel
        {
            public string Name;
            public int ID;
            public int Parent;
            public Channel(int id, string Nm,int Par=0)
            {
                Name = Nm;
                ID = id;
                Parent = Par;
            }
        }



        /// <summary>
        /// Playback state for one sending session, kept by VoiceChatConnection; LastNewData is
        /// counted in ticks since the link's BaseTime and decides when the sender counts as silent.
        /// </summary>
        public class IncomingVoice
        {
            public User UserSpeaking;
            public long LastNewData;

            public NSpeex.SpeexJitterBuffer Buffer;
            public NSpeex.SpeexDecoder Decoder;

			public IncomingVoice()
			{
			}

            /// <summary>
            /// NewVoiceData runs on the listener thread after each packet is queued; StartSpeaking
            /// runs when a sender is first heard; StopSpeaking runs on whichever voice thread finds
            /// the sender idle for over a second.
            /// </summary>
            public virtual void NewVoiceData()
            {
            }

            public virtual void StartSpeaking()
            {
            }

            public virtual void StopSpeaking()
            {
            }

            /// <summary>
            /// Pulls decoded audio from the jitter buffer into a new array sized at two frames of
            /// samples, taken from Decoder.FrameSize.
            /// </summary>
            public short[] GetFrameData(int Amount)
            {
                short[] FrameBuffer = new short[Decoder.FrameSize*2];
                Buffer.Get (FrameBuffer);

                return FrameBuffer;
            }


            /// <summary>
            /// Like GetFrameData but with room for three frames, returned as raw bytes: FrameSize*3
            /// shorts are FrameSize*6 bytes, so a frame size of 160 gives 960 bytes in the
            /// machine's byte order.
            /// </summary>
            public byte[] GetFrameBytes (int Amount)
            {
                short[] FrameBuffer = new short[Decoder.FrameSize*3];
                Buffer.Get(FrameBuffer);

                byte[] ByteBuffer = new byte[Decoder.FrameSize*6];
                System.Buffer.BlockCopy(FrameBuffer,0,ByteBuffer,0, Decoder.FrameSize*6);
                return ByteBuffer;
            }

        }


        /// <summary>
        /// Becomes true only when CollabCx handles the server sync, not when the socket opens.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return m_Connection.Connected;
            }
        }

        /// <summary>
        /// Reuses one CollabCx across calls and drops any live session first. Success only means
        /// the TCP socket opened. Authentication and the sync happen in later Update calls, and
        /// that sync starts the UDP link.
        /// </summary>
        public bool Connect(string server, string username, string password)
        {

            if (m_Connection == null)
            {
                m_Connection = new CollabCx();
            }
            else
            {
                if (m_Connection.Connected)
                {
                    m_Connection.Disconnect();
                }
            }
            m_Connection.Username = username;
            m_Connection.Password = password;
            m_Connection.Server = server;
            m_Connection.SetClient(this);

            bool bConnected = m_Connection.Connect();
            if (bConnected)
            {
                VCC = new VoiceChatConnection(this);
                // Strips any credentials before '@' and any port after ':'; for example
                // "name:pw@host:1234" gives the host "host". The UDP port is set here, not taken
                // from the server string.
                VCC.Host = server.Substring(server.LastIndexOf('@') + 1);
                string[] parts = VCC.Host.Split(':');
                if (parts.Length > 1)
                {
                    VCC.Host = parts[0];
                }

                VCC.Port = 1229; //just default it for now..
            }
            return bConnected;
        }


        public void Disconnect()
        {
            m_Connection.Disconnect();
        }


        /// <summary>
        /// Every CollabClient hook runs inside this call, while IncomingVoice hooks run on the
        /// voice threads.
        /// </summary>
        public void Update()
        {
            if (m_Connection!=null)
            {
                m_Connection.Update();
            }
        }

        /// <summary>
        /// Sends raw bytes as a tunnelled voice packet over the control connection, not over UDP.
        /// </summary>
        public void SendAudio(byte[] buf)
        {
            m_Connection.SendAudio(buf);
        }


        /// <summary>
        /// Called by CollabCx on each server sync; an override should call this base so SessionID
        /// stays set for the voice headers.
        /// </summary>
        public virtual void Connected (int Sess)
        {
            SessionID = Sess;
        }

        /// <summary>
        /// UDP voice link. The calling thread encodes and sends. A listener thread decodes incoming
        /// packets into per-session IncomingVoice objects. A monitor thread pings every five
        /// seconds and drops silent senders.
        /// </summary>
        public class VoiceChatConnection
        {
            /// <summary>
            /// Keyed by sender session id; both background threads use it, and each access is
            /// inside lock(Speakers).
            /// </summary>
            System.Collections.Generic.Dictionary<int,IncomingVoice> Speakers = new System.Collections.Generic.Dictionary<int,IncomingVoice>();

            private SpeexEncoder Encoder;
            private CollabClient Collab;
            /// <summary>
            /// Never assigned, so the encoder and every decoder use the default BandMode value and
            /// match each other.
            /// </summary>
            private BandMode Mode;



            public string Host = "localhost";
            public short Port = 1229;

            private UdpClient Cli;
            /// <summary>
            /// When true, voice packets carry 1 in their first byte instead of 0.
            /// </summary>
            private bool EchoMode = true;

            private System.Threading.Thread Monitor;
            private System.Threading.Thread Listener;

            private IPEndPoint ServerPoint;

            private long pingid;

            /// <summary>
            /// Samples left after the last whole frame of the previous send, carried into the next
            /// send; RemainderSize counts them.
            /// </summary>
            short[] Remainder;
            int RemainderSize;

            /// <summary>
            /// Tick origin for LastNewData, so idle checks compare elapsed ticks.
            /// </summary>
            private long BaseTime;
            public VoiceChatConnection()
            {        
                Encoder = new SpeexEncoder(Mode);                
                Encoder.Quality = 7;
                Encoder.Quality = 7;               
            }

            public VoiceChatConnection(CollabClient C)
            {
                Collab = C;
                Encoder = new SpeexEncoder(Mode);
                Encoder.Quality = 7;
                Encoder.Quality = 7;              
            }
            /// <summary>
            /// Needs Host, Port and the owning client's SessionID. It resolves Host to its first
            /// address and binds an ephemeral local port. It then sends one ping at once instead of
            /// waiting for the monitor's first five-second tick.
            /// </summary>
            public void Connect()
            {
				ServerPoint = new IPEndPoint(Dns.GetHostAddresses(Host)[0], Port);

				Cli = new UdpClient();
				Cli.Client.Bind(new IPEndPoint(IPAddress.Any, 0));
				UnityEngine.Debug.Log("Connected To UDP Voice Server");
				SendPing();

				Monitor = new System.Threading.Thread(KeepPortAlive);
				Listener = new System.Threading.Thread(KeepListening);
				Monitor.IsBackground = true; // don't keep the program alive on exit
				Listener.IsBackground = true;

				Monitor.Start();
				Listener.Start();

				BaseTime = DateTime.Now.Ticks;
            }

            public int SampleRate
            {
                get
                {
                    return Encoder.SampleRate;
                }
            }

            /// <summary>
            /// Frames per second at the encoder's settings; for example 16000 Hz with 320-sample
            /// frames gives 50.
            /// </summary>
            public int IdealBuffer
            {
                get
                {
                    return Encoder.SampleRate/Encoder.FrameSize;
                }
            }

            /// <summary>
            /// Aborts both threads, then closes the socket; any failure from Close, such as when
            /// Connect never ran, is swallowed.
            /// </summary>
            public void Disconnect()
            {
                if (Monitor != null)
                {
                    Monitor.Abort();
                    Monitor = null;
                }
                if (Listener != null)
                {
                    Listener.Abort();
                    Listener = null;
                }
                try
                {
                   Cli.Close();
                }
                catch (Exception E)
                {
                }
            }

           /// <summary>
           /// Five bytes: the marker 32, then the session id in big-endian order, the same layout
           /// voice packets use after their first byte.
           /// </summary>
           public void SendPing()
            {
                byte[] Ping = new byte[5];
                Ping[0] = 32;
                int sessionid = IPAddress.HostToNetworkOrder(Collab.SessionID);
                BitConverter.GetBytes(sessionid).CopyTo(Ping, 1);

                Cli.Send(Ping,Ping.Length, ServerPoint );
            }


            /// <summary>
            /// Scales samples in the range -1 to 1 to 16 bits; for example 0.5 times 32767
            /// truncates to 16383.
            /// </summary>
            public void SendVoiceData(float[] voicepacket)
            {
                short[] ShortData = new short[voicepacket.Length];
                for (int i = 0; i < voicepacket.Length; i++)
                {
                    ShortData[i] = (short)(voicepacket[i] * Int16.MaxValue);
                }
                SendVoiceData(ref ShortData);
            }

            /// <summary>
            /// Encodes only whole frames and keeps the rest for the next call, so callers may pass
            /// any length. With a frame size of 160, 50 samples kept and 300 new ones, the joined
            /// array holds 350 samples: two frames (320 samples) are encoded and sent, and 30 are
            /// kept. The first call only allocates Remainder, so nothing is prepended then.
            /// voicepacket is ref because it is replaced by the joined array.
            /// </summary>
            public void SendVoiceData(ref short[] voicepacket)
            {
                int offset = 0;
                int dataoffset = 0;
                int RemainingSamples;
                short[] NewData;

                if (Remainder == null)
                {
                    Remainder = new short[Encoder.FrameSize]; 
                }
                else
                {
                    if (RemainderSize!=0)
                    {
                        RemainingSamples = Encoder.FrameSize - RemainderSize;


                        NewData = new short[voicepacket.Length + RemainderSize];
                        Buffer.BlockCopy(Remainder,0, NewData, 0, RemainderSize * 2);
                        Buffer.BlockCopy(voicepacket, 0, NewData, RemainderSize * 2, voicepacket.Length * 2);
                       
                        voicepacket = NewData;
                    }
                }

                int FrameAmount = voicepacket.Length / Encoder.FrameSize;
                int SampleAmount = FrameAmount * Encoder.FrameSize;

                // Output space equals the raw byte size of the frames being encoded.
                byte[] EncodedBuffer = new byte[SampleAmount*2];

                int EncodedLength = Encoder.Encode(voicepacket, offset, FrameAmount * Encoder.FrameSize, EncodedBuffer, dataoffset, EncodedBuffer.Length);


                // Header: byte 0 is the echo flag, bytes 1 to 4 the session id in big-endian
                // order, then the encoded data.
                byte[] DataPacket = new byte[EncodedLength+5];


                DataPacket[0] = 0;
                if (EchoMode)
                {
                    DataPacket[0] = 1;
                }

                int sessionid = IPAddress.HostToNetworkOrder(Collab.SessionID);
                BitConverter.GetBytes(sessionid).CopyTo(DataPacket, 1);

                Buffer.BlockCopy(EncodedBuffer, 0, DataPacket, 5, EncodedLength+dataoffset);

                Cli.Send(DataPacket, DataPacket.Length, ServerPoint);

                // Everything after the last whole frame goes into Remainder; that count is always
                // below FrameSize, so it fits.
                offset = FrameAmount * Encoder.FrameSize;

                RemainderSize = voicepacket.Length - offset;

                Buffer.BlockCopy(voicepacket, offset * 2, Remainder, 0, RemainderSize * 2);
            }

            /// <summary>
            /// Reads 16-bit samples in the machine's byte order from byte pairs; an odd trailing
            /// byte is ignored.
            /// </summary>
            public void SendVoiceData(ref byte[] voicepacket)
            {
                short[] ShortData = new short[voicepacket.Length/2];
                for (int i=0;i< voicepacket.Length/2;i++)
                {
                    ShortData[i] = BitConverter.ToInt16(voicepacket, i*2);     
                }
                SendVoiceData(ref ShortData);
            }

            /// <summary>
            /// Monitor thread body; it runs until Disconnect aborts it.
            /// </summary>
            private void KeepPortAlive()
            {
                while (true)
                {                    
					Thread.Sleep(5000);
					SendPing();
					CloseOldTalkers();
                }
            }

            /// <summary>
            /// A sender whose last packet is more than one second (TimeSpan.TicksPerSecond ticks)
            /// old gets StopSpeaking and is removed. Keys are gathered first because removing from
            /// a Dictionary while enumerating it throws.
            /// </summary>
            private void CloseOldTalkers()
            {

                var RemoveList = new System.Collections.Generic.List<int>();

                long SpeakerTime = DateTime.Now.Ticks-BaseTime;

                lock (Speakers)
                {
                foreach (var Talkers in Speakers)
                {

                    long Duration = SpeakerTime - Talkers.Value.LastNewData;
                    if (Duration > TimeSpan.TicksPerSecond)
                    {

                        Talkers.Value.StopSpeaking();
                        RemoveList.Add(Talkers.Key);
                    }                    
                }

                foreach (var speaker in RemoveList)
                {
                    Speakers.Remove(speaker);
                }
                }
            }

            /// <summary>
            /// Listener thread body. Receive blocks, and once it throws, for example after
            /// Disconnect closes the socket, the thread ends. Packets starting with 32 are skipped;
            /// the others carry the sender's big-endian session id in bytes 1 to 4 and audio from
            /// byte 5.
            /// </summary>
            private void KeepListening()
            {
                short[] ShortData = new short[Encoder.FrameSize*2];
                while (true)
                {                    
                   byte[] bytes=null;
                   IPEndPoint From = null;
                   try {                      
                        bytes = Cli.Receive(ref From);
                    }
                    catch 
                    {                    
                        return;
                    }

					if (bytes[0]==32) //pong
                    {

                        continue;
                    }
                    DateTime PacketTime = DateTime.Now;
                    long SpeakerTime=PacketTime.Ticks-BaseTime;

                    int SenderSessionID = BitConverter.ToInt32(bytes, 1);
                    SenderSessionID = IPAddress.NetworkToHostOrder(SenderSessionID);
                    IncomingVoice Speaker = null;
                    lock (Speakers)
                    {
                    if (Speakers.ContainsKey(SenderSessionID))
                    {
                        Speaker = Speakers[SenderSessionID];
                    }
                    else
                    {
                   
                        // The first packet from a session builds its IncomingVoice; a failing
                        // StartSpeaking is logged so the listener keeps running.
                        Speaker = Collab.CreateIVoice();

                        Speaker.Decoder = new SpeexDecoder(Mode, true);
                        Speaker.Buffer = new SpeexJitterBuffer(Speaker.Decoder);

						try
						{
							Speaker.StartSpeaking();
						}
						catch(Exception e)
						{
							UnityEngine.Debug.Log(e.Message + " / " + e.StackTrace);
						}
                        Speakers.Add(SenderSessionID, Speaker);
                        
                    }

                    }
                    // Refreshed on every packet so CloseOldTalkers keeps this sender.
                    Speaker.LastNewData = SpeakerTime;
        
                    byte[] data = new byte[bytes.Length - 5];
       
                    Buffer.BlockCopy(bytes, 5, data, 0, bytes.Length - 5);

                    Speaker.Buffer.Put(data);

                    try
                    {
                        Speaker.NewVoiceData();
                    }
                    catch(Exception e)
                    {
                        UnityEngine.Debug.LogWarning("Exception: " + e.Message + " / " + e.StackTrace);
                    }

                    // Also checked here so idle senders are dropped between monitor ticks.
                    CloseOldTalkers();
                }
            }
        }
    }
}
