/*
 * Keeps a background TCP connection to the server at Address on port 5225. It reads
 * newline-terminated, pipe-separated messages and logs handshake and user-list lines. Start
 * launches the thread and OnDestroy aborts it. Between those calls the thread loops forever,
 * reconnecting after each session ends.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Net;
using UnityEngine;

public class Collaboration : MonoBehaviour
{
    public string Address;
    private TcpClient Client;
    private Thread MonitorThread;

    void Start ()
    {
        MonitorThread = new Thread(ClientThread);
        MonitorThread.Start();
    }

    void OnDestroy()
    {
        if (MonitorThread != null)
        {
            // Abort is the only thing that stops the endless client loop.
            MonitorThread.Abort();
        }
    }

    void ClientThread()
    {
        while (true)
        {
            try
            {
                Client = new TcpClient();
                // IPAddress.Parse throws on anything that isn't a literal IP. That failure reaches
                // the outer catch and triggers the delayed retry.
                Client.Connect(IPAddress.Parse(Address), 5225);
                try
                {
                    Stream Connection = Client.GetStream();
                    TextReader Reader = new StreamReader(Connection);
                    TextWriter Writer = new StreamWriter(Connection);

                    while (true)
                    {
                        // ReadLine returns null when the server closes the stream. The break then
                        // ends the session, and the outer loop reconnects at once without delay.
                        string Message = Reader.ReadLine();
                        if (Message == null)
                            break;

                        // For "HDSK|name|ver", the name is at index 1 and the version at index 2.
                        // A message with fewer fields throws, and the inner catch handles it.
                        string[] Parameters = Message.Split('|');
                        if (Parameters[0] == "HDSK")
                        {
                            Debug.Log("Logged Into " + Parameters[1] + " version " + Parameters[2]);
                            Writer.Flush();
                        }

                        if (Parameters[0] == "USER")
                        {
                            Debug.Log("Got New User List");
                            Debug.Log(Message);

                        }
                    }
                }
                catch(Exception E)
                {
                    // Errors during a connected session are logged, and reconnection follows
                    // immediately.
                    Debug.Log(E.Message + " " + E.StackTrace);
                }
            }
            catch(Exception E)
            {
                Debug.Log("Failed. Delaying and trying again. - " + E.Message);
                // Only a failed connect waits 10000 ms before the next attempt.
                Thread.Sleep(10000);
            }
        }
    }
}
