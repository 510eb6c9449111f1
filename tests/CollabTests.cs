// Collaboration: the program's CollabConnection over a real Mumble server (Debian's murmurd, started
// per test in a temporary folder), Mumble's framing over TLS and its varints, command dispatch and the refused login.
// The Cloudbase client (Collaboration) logging into the replacement collaboration service (stubs/CollabService).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using ColabClient;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test that needs a server starts its own murmurd, so no Mumble state carries from one test
/// into the next.
/// </summary>
public class CollabTests : SiteTest
{
    // murmurd on a free 127.0.0.1 port with its database in a temporary folder; stopped when the test ends.
    sealed class Murmur : IDisposable
    {
        public readonly int Port;
        readonly Process proc;
        readonly string dir = Path.Combine(Path.GetTempPath(), "murmur-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The extra settings are appended after the defaults. The refused-login test uses them to
        /// add serverpassword.
        /// </summary>
        public Murmur(string extra = "")
        {
            // Binding to port 0 lets the OS pick a free port. The listener is stopped at once so
            // that murmurd can bind the same number.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start(); Port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            Directory.CreateDirectory(dir);
            string ini = Path.Combine(dir, "murmur.ini");
            // The SQLite database sits in the temporary folder, so every server starts with no
            // stored users or channels. uname=root is written only when the tests themselves run
            // as root.
            File.WriteAllText(ini, "host=127.0.0.1\nport=" + Port + "\ndatabase=" + Path.Combine(dir, "murmur.sqlite")
                + "\nwelcometext=\nregisterName=\nbonjour=false\n" + (Environment.UserName == "root" ? "uname=root\n" : "") + extra);
            // Debian's install path is tried first; otherwise the name is looked up on PATH.
            string exe = File.Exists("/usr/sbin/murmurd") ? "/usr/sbin/murmurd" : "murmurd";
            // With -fg murmurd stays in the foreground, so proc is the server itself and Kill
            // stops it.
            proc = Process.Start(new ProcessStartInfo(exe, "-ini " + ini + " -fg") { RedirectStandardOutput = true, RedirectStandardError = true });
            // Both redirected streams are read asynchronously so that a full pipe buffer never
            // stalls the server.
            proc.OutputDataReceived += (s, e) => { }; proc.BeginOutputReadLine(); proc.BeginErrorReadLine();
            // Startup is polled every 100 ms for up to 15 s, until a TCP connect succeeds. If the
            // process exits before accepting, the loop ends and the constructor throws.
            DateTime end = DateTime.UtcNow.AddSeconds(15);
            while (DateTime.UtcNow < end && !proc.HasExited)
            {
                try { using (TcpClient c = new TcpClient()) { c.Connect(IPAddress.Loopback, Port); return; } }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new Exception("murmurd did not start on port " + Port);
        }

        public void Dispose()
        {
            // Errors are swallowed, so an already exited process or an undeletable folder never
            // fails cleanup. The wait before deleting lets the server release its database file.
            try { proc.Kill(); proc.WaitForExit(5000); } catch { }
            try { Directory.Delete(dir, true); } catch { }
        }
    }

    // The program as far as the collaboration needs: the site's collab service pointed at the test's murmur.
    ARDIServer StartWithCollab(Murmur m)
    {
        // The port is saved into the site before the client starts, because the client reads the
        // service from /api/connect.
        server.Site.One("services/service[@name='collab']").SetAttribute("port", m.Port.ToString());
        server.Site.Save();
        ARDIServer S = StartClient("ardi-admin");
        Assert.True(RunUntil(() => S.CollabPort == m.Port && GameObject.Find("Dynamic Object Base") != null, 20),
            "collab service not read from /api/connect");   // and the site's scene loaded: it replaces the objects made before
        return S;
    }

    // OptimisedEnvBuild.StartFade enables the collaboration once the site is built.
    CollabConnection Collab()
    {
        // This is the program's own CollabConnection on DataCore, unlike the peers made below. The
        // builder has up to 20 s to enable it.
        CollabConnection C = DataCore.GetCore().GetComponent<CollabConnection>();
        Assert.True(RunUntil(() => C.enabled, 20), "collaboration not enabled by the builder");
        return C;
    }

    /// <summary>
    /// A second player in the same process: it connects to the same web URL under the given name.
    /// </summary>
    static CollabConnection Peer(ARDIServer S, string name)
    {
        GameObject G = new GameObject("Peer " + name);
        CollabConnection C = G.AddComponent<CollabConnection>();
        // Turning the component off and on after setting the server and name makes its enabling
        // run with these values, not the defaults it had when added.
        C.enabled = false;
        C.ARDIServer = S.WebURL;
        C.Username = name;
        C.enabled = true;
        return C;
    }

    [Fact]
    public void BroadcastFromOnePlayerRunsTheHandlerInTheOther()
    {
        using (Murmur m = new Murmur())
        {
            ARDIServer S = StartWithCollab(m);
            GameObject Handlers = new GameObject("Share Handlers");
            Handlers.AddComponent<ShareRunScript>();
            Handlers.AddComponent<ShareCancelBroadcast>();
            CollabConnection Bob = Peer(S, "bob");          // the other player, connected first
            CollabConnection Me = Collab();          // this player: CollabConnection.Instance
            Assert.Same(Me, CollabConnection.Instance);
            Assert.Equal("ARDI", Me.DefaultGroup);

            // both logged in under their names and in the site's group channel
            Assert.True(RunUntil(() => Me.IsConnected && Bob.IsConnected
                && CollabConnection.GetServerUserIDFromName("bob") == Bob.SessionID, 20), "not both connected");
            // This player logs in under the machine name. The static name lookup must find both
            // sessions.
            Assert.Equal(Me.SessionID, CollabConnection.GetServerUserIDFromName(Environment.MachineName));
            Assert.True(RunUntil(() => ChannelOf(Me, Me.SessionID) == ChannelOf(Me, Bob.SessionID)
                && ChannelOf(Bob, Bob.SessionID) == ChannelOf(Me, Me.SessionID), 10), "not both in the group's channel");

            // an unknown command and plain text to the channel are ignored; RUNSCRIPT reaches ShareRunScript
            Bob.BroadcastToGroup("NOSUCHCOMMAND^1");
            Bob.BroadcastToGroup("hello");
            // Broadcasting is switched on before RUNSCRIPT, so the receiver records Bob as its
            // broadcaster.
            Bob.IsBroadcasting = true;
            Bob.BroadcastToGroup("RUNSCRIPT^<log text=\"from bob\"/>");
            Assert.True(RunUntil(() => Me.BroadcasterID == Bob.SessionID, 10), "RUNSCRIPT not received");
            Assert.Contains(ScriptQueue.Instance.Queue, q => q.Contains("from bob"));
            lock (log) Assert.DoesNotContain(log, l => l.StartsWith("Exception While Processing"));

            // turning the broadcast off tells the group: ShareCancelBroadcast clears the follower's broadcaster
            RunUntil(() => false, 2);      // murmur's flood limit (messagelimit=1/s after a burst of 5) drops faster text
            Bob.IsBroadcasting = false;
            // -1 means no broadcaster.
            Assert.True(RunUntil(() => Me.BroadcasterID == -1, 10), "CANCELBROADCAST not handled");
        }
    }

    [Fact]
    public void SharesAndChatReachTheScenesLevelPanelToolbarAndChat()
    {
        using (Murmur m = new Murmur())
        {
            ARDIServer S = StartWithCollab(m);
            CollabConnection Bob = Peer(S, "bob");
            CollabConnection Me = Collab();
            GameObject Contacts = Program.Resolve("DataCore/Contacts"), Chat = Program.Resolve("DataCore/TextChat");
            // the other user is listed under the contact list, by name
            Assert.True(RunUntil(() => Contacts.GetComponentsInChildren<Text>().Any(t => t.text == "bob"), 20), "bob not listed");
            // a broadcast level toggle reaches the level panel (ShareLevels.Levels)
            Bob.IsBroadcasting = true;
            // Sent to the whole group, unlike the private chat messages further down.
            Bob.BroadcastToGroup("TOGGLELEVEL^Ground Floor");
            // ?. makes a missing MuteButton count as "not yet" rather than throw while waiting.
            Assert.True(RunUntil(() => Program.Resolve("DataCore/LevelControl").transform.Find("MuteButton(Clone)")?.Find("Label").GetComponent<Text>().text == ">", 10), "level not toggled");
            // a private share is offered in the chat and runs when accepted (ShareIconToolbar.ICT); private text is chat
            RunUntil(() => false, 2);   // murmur's flood limit
            // A private message to this player's session only.
            Bob.SendChat(Me.SessionID, "TOGGLETOOLBAR^0");
            Assert.True(RunUntil(() => Chat.activeSelf && Chat.GetComponentsInChildren<Text>().Any(t => t.text == "bob would like to toggle the Icon Toolbar"), 10), "share not offered");
            GameObject Icons = Program.Resolve("DataCore/IconToolbar/Icons");
            // The share is only offered, so the toolbar stays hidden until Accept is clicked.
            Assert.False(Icons.activeSelf);
            ExecuteEvents.Execute(Program.Resolve("DataCore/TextChat/ChatContent/ShareObjectPrefab(Clone)/Accept"),
                new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            Assert.True(Icons.activeSelf);
            // This second pause also keeps the next message clear of murmur's flood limit.
            RunUntil(() => false, 1);
            Bob.SendChat(Me.SessionID, "hello");
            Assert.True(RunUntil(() => Chat.GetComponentsInChildren<Text>().Any(t => t.text == "bob: hello"), 10), "chat not shown");
        }
    }

    /// <summary>
    /// The client is read from the private m_Client field. The result is -1 when there is no client
    /// yet or the session is not listed.
    /// </summary>
    static int ChannelOf(CollabConnection C, int Session)
    {
        CollabClient Cli = (CollabClient)typeof(CollabConnection).GetField("m_Client",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(C);
        if (Cli == null) return -1;
        // Users is copied with ToArray first, so a change to the list during the walk cannot break
        // the enumeration.
        foreach (CollabClient.User U in Cli.Users.ToArray()) if (U.ID == Session) return U.ChannelID;
        return -1;
    }

    // The level shares reach a user who never opened the level panel: SELECTLEVEL solos a level, TOGGLELEVEL brings another back.
    [Fact]
    public void LevelSharesWorkWithoutTheLevelPanelOpened()
    {
        Built();
        GameObject Handlers = GameObject.Find("Share Handlers");
        LevelUI Levels = Handlers.GetComponent<ShareSelectLevel>().Levels;
        // Any level other than Ground Floor will do. The site must have at least two levels.
        LevelUI.LevelDetail Other = Levels.LevelDict.First(l => l.Name != "Ground Floor");
        Handlers.GetComponent<ShareSelectLevel>().HandleShare("Ground Floor");
        Assert.Equal(LevelUI.LevelDetail.StateName.movingout, Other.State);
        Handlers.GetComponent<ShareLevels>().HandleShare(Other.Name);
        Assert.Equal(LevelUI.LevelDetail.StateName.movingin, Other.State);
    }

    [Fact]
    public void CloudbaseClientLogsIntoTheCollaborationService()
    {
        // the replacement service on 5225; the client placed and pointed at it with the player's add/set, as the inspector does
        CollabService.Service service = new CollabService.Service();
        // The service is stopped in the finally block even when an assertion fails, so its port is
        // free for later tests.
        service.Start();
        try
        {
            Program.Start(null);
            Program.Run("add DataCore Collaboration");
            Program.Run("set DataCore Collaboration.Address 127.0.0.1");
            // Log lines are read under the lock because other threads write them.
            Assert.True(RunUntil(() => { lock (log) return log.Contains("Got New User List"); }, 10), "no user list");
            lock (log)
            {
                Assert.Contains("Logged Into ARDI Collaboration version 1.0", log);
                Assert.Contains(log, l => l.StartsWith("USER|127.0.0.1:"));   // itself, the one user
            }
        }
        finally { service.Stop(); }
    }

    [Fact]
    public void RefusedLoginTakesTheRejectPath()
    {
        // The client's login carries no password, so this server refuses it.
        using (Murmur m = new Murmur("serverpassword=secret\n"))
        {
            ARDIServer S = StartWithCollab(m);
            // Process_Reject prints to the console, so Console.Out is captured. The finally block
            // restores it for the other tests.
            TextWriter Old = Console.Out;
            StringWriter Out = new StringWriter();
            Console.SetOut(Out);
            try
            {
                CollabConnection Me = Collab();
                Assert.True(RunUntil(() => Out.ToString().Contains("User Rejected"), 15), "no Reject");
                Assert.Contains("password", Out.ToString());           // murmur's reason, printed by Process_Reject
                Assert.False(Me.IsConnected);
                // Checked again a second later: sending after a refusal neither throws nor leaves
                // the client connected.
                Me.BroadcastToGroup("RUNSCRIPT^x");   // nothing to send on: ignored
                RunUntil(() => false, 1);
                Assert.False(Me.IsConnected);
            }
            finally { Console.SetOut(Old); }
        }
    }

    [Fact]
    public void FramingRoundTripsThroughTls()
    {
        // The self-signed certificate is valid from a day before to a day after now, so small
        // clock differences can't fail the handshake.
        using (RSA Key = RSA.Create(2048))
        {
            CertificateRequest Req = new CertificateRequest("CN=localhost", Key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Exporting to PFX and loading it back yields a certificate that carries its private
            // key for the server side of SslStream.
            X509Certificate2 Cert = X509CertificateLoader.LoadPkcs12(
                Req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)).Export(X509ContentType.Pfx), null);
            TcpListener L = new TcpListener(IPAddress.Loopback, 0);
            L.Start();
            byte[] Header = new byte[6];
            // an echo server: what the client frames comes back to it as two incoming packets
            Task Echo = Task.Run(() =>
            {
                using (TcpClient C = L.AcceptTcpClient())
                using (SslStream Tls = new SslStream(C.GetStream()))
                {
                    Tls.AuthenticateAsServer(Cert);
                    for (int n = 0; n < 2; n++)
                    {
                        // Mumble's TCP framing: a 2-byte packet type, then a 4-byte length, then
                        // the body.
                        ReadFully(Tls, Header, 6);
                        // The length is big-endian in bytes 2–5. For example, 00 00 00 05 gives 5.
                        int Len = (Header[2] << 24) | (Header[3] << 16) | (Header[4] << 8) | Header[5];
                        byte[] Body = new byte[Len];
                        ReadFully(Tls, Body, Len);
                        // Header and body go back unchanged, so the client decodes exactly what it
                        // framed.
                        Tls.Write(Header); Tls.Write(Body); Tls.Flush();
                    }
                    // The connection stays open briefly so the client can read both echoes before
                    // the TLS stream closes.
                    Thread.Sleep(500);
                }
            });
            CollabSocket Sock = new CollabSocket();
            // "localhost" matches the certificate's CN.
            Sock.Connect((IPEndPoint)L.LocalEndpoint, "localhost");
            MumbleProto.TextMessage M = new MumbleProto.TextMessage();
            M.actor = 7; M.channel_id.Add(3); M.message = "RUNSCRIPT^<script/>";
            Sock.SendProto(CollabCx.PacketType.TextMessage, M);
            MumbleProto.UDPTunnel Tun = new MumbleProto.UDPTunnel();
            // These five bytes must come back identical, and the frame's length field must read 5.
            Tun.packet = new byte[] { 0x40, 0x85, 0x01, 9, 8 };
            Sock.SendProto(CollabCx.PacketType.UDPTunnel, Tun);

            // Polls every 20 ms, for up to 10 s, until data has arrived and the echo task has
            // finished.
            DateTime End = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < End && !(Sock.IsDataAvailable && Echo.IsCompleted)) Thread.Sleep(20);
            Assert.Equal(CollabCx.PacketType.TextMessage, Sock.GetNextPacketType());
            MumbleProto.TextMessage Back;
            Sock.FetchProto(out Back);
            Assert.Equal(7u, Back.actor);
            Assert.Equal(new uint[] { 3 }, Back.channel_id.ToArray());
            Assert.Equal("RUNSCRIPT^<script/>", Back.message);
            Assert.Equal(CollabCx.PacketType.UDPTunnel, Sock.GetNextPacketType());
            MumbleProto.UDPTunnel TunBack;
            Sock.FetchProto(out TunBack);
            Assert.Equal(Tun.packet, TunBack.packet);                 // the voice packet travels raw
            Assert.Equal(new byte[] { 0, 1, 0, 0, 0, 5 }, Header);    // type 1, length 5, big-endian
            // After both packets are fetched, nothing may be left buffered.
            Assert.False(Sock.IsDataAvailable);
            Sock.Close();
            L.Stop();
        }
    }

    /// <summary>
    /// Read may return fewer bytes than asked, so the loop repeats. A return of 0 means the peer
    /// closed, and it throws rather than spinning.
    /// </summary>
    static void ReadFully(Stream S, byte[] B, int Count)
    {
        for (int Done = 0; Done < Count;)
        {
            int n = S.Read(B, Done, Count - Done);
            if (n <= 0) throw new IOException("closed");
            Done += n;
        }
    }

    // Mumble's PacketDataStream writer (operator<<(quint64)), to check MumbleNum reads every form back.
    static byte[] Encode(ulong v)
    {
        // Builds the bytes by hand, so the reader is checked against every prefix form, not
        // against itself.
        var B = new System.Collections.Generic.List<byte>();
        // A negative value whose complement fits in 32 bits is written as its complement.
        if ((v & 0x8000000000000000UL) != 0 && ~v < 0x100000000UL)
        {
            v = ~v;
            // A complement of 0–3 fits in a single byte: ~0UL becomes FC. Larger complements get
            // an F8 prefix followed by the complement's own encoding: ~4UL becomes F8 04.
            if (v <= 0x3) { B.Add((byte)(0xFC | v)); return B.ToArray(); }
            B.Add(0xF8);
        }
        // The width rises with the value: below 0x80 one byte, then 2, 3 and 4 bytes with prefixes
        // 10, 110 and 1110. Then come F0 plus 4 bytes and F4 plus 8. 0x80 encodes as 80 80, and
        // 0x4000 as C0 40 00.
        if (v < 0x80) B.Add((byte)v);
        else if (v < 0x4000) { B.Add((byte)((v >> 8) | 0x80)); B.Add((byte)v); }
        else if (v < 0x200000) { B.Add((byte)((v >> 16) | 0xC0)); B.Add((byte)(v >> 8)); B.Add((byte)v); }
        else if (v < 0x10000000) { B.Add((byte)((v >> 24) | 0xE0)); B.Add((byte)(v >> 16)); B.Add((byte)(v >> 8)); B.Add((byte)v); }
        else if (v < 0x100000000UL) { B.Add(0xF0); for (int s = 24; s >= 0; s -= 8) B.Add((byte)(v >> s)); }
        else { B.Add(0xF4); for (int s = 56; s >= 0; s -= 8) B.Add((byte)(v >> s)); }
        return B.ToArray();
    }

    [Fact]
    public void VarintsRoundTripInEveryForm()
    {
        // Each width's largest value is paired with the next width's smallest. ~0x12345UL encodes
        // as F8 C1 23 45.
        ulong[] Values = { 0, 0x7F, 0x80, 0x3FFF, 0x4000, 0x1FFFFF, 0x200000, 0xFFFFFFF, 0x10000000, 0xFFFFFFFF,
            0x100000000, ulong.MaxValue - 0x10, ~0UL, ~3UL, ~4UL, ~0x12345UL };
        foreach (ulong V in Values)
        {
            byte[] Data = new byte[12];
            Data[0] = 0x40;                                   // read at an offset, as in a voice packet header
            byte[] E = Encode(V);
            E.CopyTo(Data, 1);
            ulong Back;
            // getValue returns the number of bytes it consumed, which must equal the encoded
            // length.
            int Used = MumbleNum.getValue(Data, 1, out Back);
            Assert.Equal(V, Back);
            Assert.Equal(E.Length, Used);
        }
    }
}
