/*
 * Runs a loopback-only TCP server on port 7443 that lets local programs, including a browser,
 * drive the scene. Each accepted connection gets a ControlClient whose own thread reads lines. A
 * line is either a one-character type code plus payload, or an HTTP GET whose query and extra
 * headers become parameters. Client threads only append QueuedCommand entries under a mutex.
 * Unity's main thread drains the queue in Update, so scene access, script runs and handler calls
 * happen there. Replies go back through SendResponse, which adds an HTTP header and closes the
 * connection for web requests.
 */
using UnityEngine;
using System.IO;
using System.Threading;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One connection; its fields are written by its own listening thread and read by the main thread
/// while commands are processed.
/// </summary>
public class ControlClient
{
    public TcpClient Socket;
    public string NameToken;
    public TextReader Rdr;
    public TextWriter Wrtr;
    public Thread ListeningThread;
    /// <summary>
    /// Set after a web reply so the next line read on this connection clears WebResource and
    /// returns it to command mode.
    /// </summary>
    bool Waiting = false;
	/// <summary>
	/// Non-empty means the connection is handling an HTTP request, which changes how ThreadProc
	/// parses lines and how SendResponse frames output.
	/// </summary>
	public string WebResource = string.Empty;
	/// <summary>
	/// Rebuilt for each GET from query pairs and non-standard headers; Add throws on a repeated
	/// key, and ThreadProc's catch then closes the connection.
	/// </summary>
	Dictionary<string, string> Parameters;

    public class BlobDownload
    {
        public int Size;
        public int TotalRead = 0;
        public byte[] BlobContent;
        public enum BDState { downloading = 0, downloaded = 1, failed = 2 }
        public BDState State;
        public System.IO.Stream Socket;
        public System.Threading.Thread DLThread;
    }


	public LocalIPCServer Srv;

    /// <summary>
    /// Fills BlobContent in reads of at most 1024 bytes; for Size 2500 that is at most 1024, 1024
    /// and 452 bytes. A closed stream or any exception marks the download failed.
    /// </summary>
    public void DownloadBlobContent(System.Object o)
    {
        BlobDownload B = (BlobDownload)o;
        while (B.TotalRead < B.Size)
        {
            try
            {
                int R = B.Socket.Read(B.BlobContent, B.TotalRead, Math.Min(1024, B.Size - B.TotalRead));
                if (R <= 0)
                {
                    Debug.Log("Unable to complete background transfer - connection closed");
                    B.State = BlobDownload.BDState.failed;
                    return;
                }
                B.TotalRead += R;
            }
            catch (Exception E)
            {
                Debug.Log("Unable to complete background transfer - " + E.Message);
                B.State = BlobDownload.BDState.failed;
                return;
            }
        }
        B.State = BlobDownload.BDState.downloaded;
    }

    /// <summary>
    /// Reads a 4-byte length prefix in the machine's byte order, rejects negative or
    /// over-50,000,000 sizes with null, then returns at once while a background thread fills the
    /// buffer; State starts as downloading because that member is 0.
    /// </summary>
    public BlobDownload DownloadBlob()
    {
        BlobDownload B = new BlobDownload();
        byte[] ReadSize = new byte[4];
        System.IO.Stream Stream = Socket.GetStream();
        Stream.Read(ReadSize, 0, 4);
        int ReadSizeInt = BitConverter.ToInt32(ReadSize, 0);
        B.Size = ReadSizeInt;
        if (ReadSizeInt < 0)
        {
            return null;
        }
        if (ReadSizeInt > 50000000)
        {
            return null;
        }

        B.BlobContent = new byte[ReadSizeInt];

        B.Socket = Stream;
        B.DLThread = new Thread(DownloadBlobContent);
        B.DLThread.Start(B);
        return B;
    }

    /// <summary>
    /// In web mode the text is trimmed, sent after a 200 header whose Content-Length is the trimmed
    /// length, and the connection is closed. In command mode a newline follows only non-empty
    /// replies.
    /// </summary>
    public void SendResponse(string S)
    {
        Debug.Log("Sending: " + S);
		if (WebResource != string.Empty) {
			Wrtr.Write("HTTP/1.1 200 OK\r\n");
            Wrtr.Write("Content-Type: text/plain\r\n");
            Wrtr.Write("Server: ARDIVE\r\n");
			Wrtr.Write("Connection: close\r\n");            
			Wrtr.Write("Content-Length: "+S.Trim().Length+"\r\n");
            Wrtr.Write("Access-Control-Allow-Origin: *\r\n");
            Wrtr.Write("\r\n");
		}
        Wrtr.Write(S.Trim());
        Wrtr.Flush();
		if (WebResource == string.Empty) {
			if (S.Trim() != string.Empty) {
				Wrtr.WriteLine(string.Empty);
				Wrtr.Flush();
			}
		} else {
			Debug.Log ("IPC Web Socket Closed");
			Close ();
		}
    }

    public void Close()
    {
		try {
			Socket.Close ();
		} catch {
		}
		// Nulling Socket ends ThreadProc's loop and lets Update drop this client.
		Socket = null;
    }

    public void ForceClose()
    {
    }

    /// <summary>
    /// ReadLine returns null when the peer disconnects. The member access that follows then throws,
    /// and the catch closes the client.
    /// </summary>
    public void ThreadProc()
    {
        Debug.Log("New Client Connected");
        while (Socket != null && Socket.Connected)
        {
            try
            {
                string C = Rdr.ReadLine();
                Debug.Log("IPC Command: " + C);
                if (Waiting)
                {
                    Waiting = false;
					WebResource = string.Empty;
                }
				if (C.Length > 4) {
					if (C.Substring (0, 4) == "GET ") {
						// For "GET /script?func=Move&x=1 HTTP/1.1" this leaves
						// "script?func=Move&x=1", which is unescaped and then split into resource
						// "script" and parameters func=Move and x=1.
						WebResource = C.Substring (5).Replace (" HTTP/1.1", string.Empty);
						WebResource = WWW.UnEscapeURL (WebResource);
						Parameters = new Dictionary<string, string> ();
						string[] T = WebResource.Split (new char[]{ '?' });
						if (T.Length > 1) {
							WebResource = T [0];
							string[] P = T [1].Split (new char[]{ '&' });
							foreach (string Param in P) {
								// Pairs without '=' are dropped, and for "a=b=c" only "b" is kept.
								string[] Key = Param.Split (new char[] { '=' });
								if (Key.Length > 1) {
									Parameters.Add (Key [0], Key [1]);
								}
							}

						}
						// The request line itself is neither a header nor a command.
						continue;
					}
				}
				// Outside web mode the first character is the type code and the rest is the
				// payload, so "RObjects" becomes request "Objects". An empty line makes C[0]
				// throw, which closes the client.
				if (WebResource != string.Empty) {
					// The blank line after the headers ends the request and queues it so
					// ProcessWebRequest runs on the main thread.
					if (C == string.Empty) {
						Srv.Command ('W', string.Empty, this);
					} else {
						// Only the text before a second colon is kept, so "Target: a:b" gives
						// value "a". Listed standard headers are ignored.
						string[] Split = C.Split(new char[]{ ':' });
						if (Split.Length > 1) {
							switch (Split [0]) {
							case "Host":
							case "Connection":
							case "Accept":
							case "User-Agent":
							case "Referer":
							case "Accept-Encoding":
							case "Accept-Language":
								break;
							default:
								Parameters.Add (Split [0].Trim (), Split [1].Trim ());
								break;
							}
						}
					}
				} else {
					//Normal processing
					Srv.Command (C[0], C.Substring (1), this);
				}
            }
            catch
            {
                Close();
            }
        }
    }

	/// <summary>
	/// Called from Update on the main thread. It dispatches on the resource name, and unmatched
	/// names get no reply. Any exception produces a 500 reply.
	/// </summary>
	public void ProcessWebRequest() {
		try { 
		
			if (WebResource == "script") {
				// Builds one self-closing element named by func, with the other parameters as
				// escaped attributes. For example, func=Move and x=1 give <Move x="1"/>. A missing
				// func throws and ends in the error reply.
				string Script="<" + System.Security.SecurityElement.Escape (Parameters ["func"]);

				foreach (KeyValuePair<string, string> KV in Parameters) {
					if (KV.Key == "func") {
						continue;
					}
					Script += " " + System.Security.SecurityElement.Escape (KV.Key) + "=\"" + System.Security.SecurityElement.Escape (KV.Value) + "\"";
				}
				Script += "/>";

				// This runs inside Update's drain loop, which rereads Commands.Count, so the
				// appended script entry is reached in the same pass.
				Srv.Command ('S', Script, this);
				SendResponse ("OK");

			}
			if (WebResource == "server") {
				string Name = Srv.Srv.WebServerURL;
				// On port 80 the ":80" is removed so the URL compares equal to the form a browser
				// would send.
				if (Srv.Srv.WebPortNumber == 80) {
					Name = Name.Replace (":80", string.Empty);
				}
				SendResponse (Name);
			}
			if (WebResource == "setserver") {
				try {
					string Name = Srv.Srv.WebServerURL;
					if (Srv.Srv.WebPortNumber == 80) {
						Name = Name.Replace (":80", string.Empty);
					}
					// Reconnects only when the requested server differs. A missing "server"
					// parameter throws inside the inner try, and the reply is still "OK".
					if (Name != Parameters ["server"]) {
						Srv.Srv.Connect (Parameters ["server"]);
					}
				} catch {
				}
				SendResponse ("OK");
			}
			if (WebResource == "getasset") {
				GameObject Selected = VEMouseUI.GetSelectedObject ();
				if (Selected != null) {
					Identity N = Selected.GetComponent<Identity> ();
					if (N != null) {
						SendResponse (N.ARDIID.ToString ());
					} else {
						SendResponse ("0");
					}
				} else {
					SendResponse ("0");
				}
			}
			if (WebResource == "loadstate") {
				if (OptimisedEnvBuild.Bob.IsLoading) {
					SendResponse ("loading");
				} else {
					SendResponse ("finished");
				}
			}
		} catch {
			try {
				SendErrorResponse ();
			} catch {
			}
		}
		// Set even when no reply was sent.
		Waiting = true;
		return;
	}

	/// <summary>
	/// Only web-mode connections get an error reply; command-mode clients receive nothing.
	/// </summary>
	void SendErrorResponse() {
		if (WebResource != string.Empty) {
			Wrtr.WriteLine ("HTTP/1.1 500 Server Error");
			Wrtr.WriteLine (string.Empty);
			Close ();
		}
	}

    public void StartThread()
    {
        ListeningThread = new Thread(ThreadProc);
        ListeningThread.Start();
    }
}

public class LocalIPCServer : MonoBehaviour
{
    public static LocalIPCServer Instance;
    /// <summary>
    /// ConnectCB adds to this list from the accept callback, and Update prunes it.
    /// </summary>
    List<ControlClient> Clients = new List<ControlClient>();
    public class QueuedCommand {
        public enum QCType { request = 0, command = 1, script = 2, hold = 3, reset = 4, other = 5, webrequest = 6 };
        public QCType Type;
        public string Command;
        public ControlClient Originator;
    }
    List<QueuedCommand> Commands = new List<QueuedCommand>();
    /// <summary>
    /// Guards Commands between client threads, which append, and Update, which drains and clears.
    /// </summary>
    System.Threading.Mutex QueueUpdate = new Mutex();
    System.Net.Sockets.TcpListener ServerSocket;

	/// <summary>
	/// Requires the DataCore object to carry an ARDIServer.
	/// </summary>
	void Start() {
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();
		Instance = this;
        StartCoroutine(RunningSocket());
	}

    /// <summary>
    /// Closing sockets makes each reader thread's ReadLine fail so its loop exits. Clearing
    /// Executing ends the accept loop, and stopping the listener ends any pending accept.
    /// </summary>
    void OnDestroy()
    {
        foreach (ControlClient Client in Clients)
        {
            try
            {
                Client.Socket.Close();
            }
            catch
            {

            }
        }
        StopAllCoroutines();
        Executing = false;
        ServerSocket.Stop();
    }

    public List<CustomIPCHandler> Handlers = new List<CustomIPCHandler>();
	
	/// <summary>
	/// Codes R, C, S, H, X and W map to their types, and anything else becomes other. For other,
	/// the handler is matched on the payload's first character after the code is stripped. For
	/// example, "Zab" reaches a handler with HandleChar 'a' as "b".
	/// </summary>
	public void Command(char TypeCode, string Command, ControlClient Orig) {
		QueuedCommand Q = new QueuedCommand ();
        Q.Command = Command;
        Q.Type = QueuedCommand.QCType.other;
        if (TypeCode == 'R')
        {
            Q.Type = QueuedCommand.QCType.request; 
        }
        if (TypeCode == 'C')
        {
            Q.Type = QueuedCommand.QCType.command;
        }
        if (TypeCode == 'S') {
            Q.Type = QueuedCommand.QCType.script;
        }
        if (TypeCode == 'H')
        {
            Q.Type = QueuedCommand.QCType.hold;
        }
        if (TypeCode == 'X') {
            Q.Type = QueuedCommand.QCType.reset;
        }
		if (TypeCode == 'W') {
			Q.Type = QueuedCommand.QCType.webrequest;
		}
        Q.Originator = Orig;
        QueueUpdate.WaitOne();
        try
        {
            Commands.Add(Q);
        }
        finally
        {
            QueueUpdate.ReleaseMutex();
        }
    }

    bool Awaiting = false;
    /// <summary>
    /// Runs on an accept-callback thread. Clearing Awaiting in finally lets RunningSocket start the
    /// next accept whether or not this one succeeded.
    /// </summary>
    void ConnectCB(System.IAsyncResult res)
    {

        try
        {
            ControlClient Cli = new ControlClient();
            Cli.Socket = ServerSocket.EndAcceptTcpClient(res);
            Cli.Rdr = new System.IO.StreamReader(Cli.Socket.GetStream());
            Cli.Wrtr = new System.IO.StreamWriter(Cli.Socket.GetStream());
            Cli.Srv = this;
            Cli.StartThread();
            Clients.Add(Cli);
        }
        catch (Exception)
        {
            // the listener was stopped (OnDestroy) while an accept was pending: Unity's player logs an exception
            // on a callback thread, .NET ends the process
        }
        finally
        {
            Awaiting = false;
        }
    }

    /// <summary>
    /// Builds a slash-separated path from just below BaseObject. For Base/Car/Wheel it returns
    /// "Car/Wheel". For an object outside BaseObject it climbs to the scene root.
    /// </summary>
    public string GetAbsolutePath(GameObject G)
    {
        string Path = string.Empty;
        for (Transform Trans = G.transform; 
            Trans != null && Trans.gameObject != BaseObject;
            Trans = Trans.parent)
        {
            if (Path != string.Empty) {
                Path = Trans.gameObject.name + "/" + Path;
            } else {
                Path = Trans.gameObject.name;
            }
        }
        return Path;
    }

    bool Executing = true;
    /// <summary>
    /// Keeps exactly one accept outstanding, checking every half second whether ConnectCB has
    /// finished it.
    /// </summary>
    IEnumerator RunningSocket()
    {
        ServerSocket = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 7443);
        ServerSocket.Start();
        UnityEngine.Debug.Log("IPC Socket Started");
        yield return 0;
        Awaiting = false;
        while (Executing)
        {
            if (Awaiting)
            {
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                Awaiting = true;
                ServerSocket.BeginAcceptTcpClient(ConnectCB, null);
                Debug.Log("Listening for Additional IPC Connections");
            }
        }
    }

	// Update is called once per frame
	void Update () {
        // Iterating backwards keeps RemoveAt from skipping the next client.
        for (int j = Clients.Count - 1; j >= 0; j--)
        {
            try
            {
                ControlClient C = Clients[j];
                if (C.Socket == null) {
                    Clients.RemoveAt(j);
                }
                else if (! C.Socket.Connected) {
                    Clients.RemoveAt(j);
                }
            }
            catch (Exception E)
            {
                Debug.Log("External Client " + Clients[j].NameToken + " Disconnected Due To " + E.Message);
                try
                {
                    Clients[j].Socket.Close();
                }
                catch
                {

                }
                Clients.RemoveAt(j);
            }
        }
        try
        {
            QueueUpdate.WaitOne(50);
            for (int i = 0; i < Commands.Count; i++)
            {
                QueuedCommand Cmd = Commands[i];
                if (Cmd.Type == QueuedCommand.QCType.request) {
                    Debug.Log("New Request: " + Cmd.Command);
                    // Response is a shared builder reset per request and filled depth-first by
                    // ObjectsInside.
                    if (Cmd.Command == "Objects") {
                        Response = new StringBuilder();
                        foreach (Transform T in BaseObject.transform) {
                            ObjectsInside(T, 0);
                        }
                        Cmd.Originator.SendResponse(Response.ToString());
                    }
                    // "Properties|Car" replies with one SharedProperty name per line. Properties
                    // on descendants get "|" plus their path, for example "Colour|Body/Paint".
                    string[] Split = Cmd.Command.Split(new char[] { '|' });
                    if (Split[0] == "Properties")
                    {
                        //Request for properties
                        GameObject GParent = VEAssetHierarchy.Find(Split[1], null);
                        StringBuilder SB = new StringBuilder();
                        if (GParent != null)
                        {
                            SharedProperty[] Props = GParent.GetComponentsInChildren<SharedProperty>();
                            foreach (SharedProperty Prop in Props)
                            {
                                SB.Append(Prop.Name);
                                if (Prop.gameObject != GParent)
                                {
                                    SB.Append("|" + GetAbsolutePath(Prop.gameObject));
                                }
                                SB.Append("\r\n");
                            }
                        }
                        Cmd.Originator.SendResponse(SB.ToString());
                    }
                }
				if (Cmd.Type == QueuedCommand.QCType.webrequest) {
					Cmd.Originator.ProcessWebRequest ();
				}
                if (Cmd.Type == QueuedCommand.QCType.script) {
                    Debug.Log("New Script: " + Cmd.Command);
                    try
                    {
                        ScriptSystem2.Run(gameObject, "<script>"+Cmd.Command+"</script>", string.Empty);
                    }
                    catch (Exception E)
                    {
                        UnityEngine.Debug.LogError("Unable to play script - " + E.Message);
                    }
                    Cmd.Originator.SendResponse("OK");
                }
                if (Cmd.Type == QueuedCommand.QCType.hold)
                {
                    Debug.Log("New Script: " + Cmd.Command);
                    // Uses the lowest free key from 0 to 99998 and returns it to the client as the
                    // held script's number.
                    int ScriptNB=1;
                    for (int j = 0; j < 99999; j++) {
                        if (!HoldScripts.ContainsKey(j)) {
                            ScriptNB = j;
                            break;
                        }
                    }
                    HoldScripts.Add(ScriptNB, ScriptSystem2.Run(gameObject, "<script>" + Cmd.Command + "<hold/></script>", string.Empty));
                    Cmd.Originator.SendResponse(ScriptNB.ToString());
                }
                if (Cmd.Type == QueuedCommand.QCType.other)
                {
                    //Custom handler
                    foreach (CustomIPCHandler CHandler in Handlers)
                    {
                        // Handlers are tried in list order, and the first one that returns true
                        // stops the search.
                        if (CHandler.HandleChar == Cmd.Command[0])
                        {
                            if (CHandler.HandleOther(Cmd.Command.Substring(1), Cmd.Originator))
                            {
                                break;
                            }
                        }
                    }
                }
            }

        }
        finally
        {
            if (Commands.Count > 0)
            {
                Debug.Log("All Pending Commands Complete");
            }
            // Clearing in finally drops every drained entry even if processing threw.
            Commands.Clear();
            QueueUpdate.ReleaseMutex();
        }
	}

    Dictionary<int, ScriptSystem2> HoldScripts = new Dictionary<int, ScriptSystem2>();

	/// <summary>
	/// Emits "name|depth" pairs joined by '|' in depth-first order, so Car with child Wheel gives
	/// "Car|0|Wheel|1".
	/// </summary>
	public void ObjectsInside(Transform G, int Depth) {
        if (Response.Length > 0) {
            Response.Append("|" + G.gameObject.name + "|" + Depth);
        }
        else
        {
            Response.Append(G.gameObject.name + "|" + Depth);
        }
		foreach (Transform T in G) {
			ObjectsInside (T, Depth + 1);
		}
	}
	StringBuilder Response;

	public ARDIServer Srv;
	/// <summary>
	/// Root for the Objects listing and for GetAbsolutePath, and excluded from both.
	/// </summary>
	public GameObject BaseObject;
}
