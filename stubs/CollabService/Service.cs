// Stand-in for the collaboration service on TCP 5225 that the Cloudbase client (Collaboration.cs, Assets/Cloudbase/Scripts/UI)
// connects to: greets each connection with "HDSK|name|version" and sends every connected client the user list,
// "USER|user|user...", whenever one connects or leaves. The client sends nothing, so a user is its address and port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CollabService
{
    public class Service
    {
        public const int Port = 5225;   // the port Collaboration.cs connects to
        readonly TcpListener listener = new TcpListener(IPAddress.Any, Port);
        readonly List<TcpClient> users = new List<TcpClient>();

        public static void Main()
        {
            new Service().Start();
            Console.WriteLine("Collaboration service on port " + Port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient c = listener.AcceptTcpClient();
                        lock (users) { Send(c, "HDSK|ARDI Collaboration|1.0"); users.Add(c); SendList(); }
                        new Thread(() => Watch(c)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }   // stopped: the listener is closed
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (users) { foreach (TcpClient c in users) c.Close(); users.Clear(); }
        }

        // A user stays until its connection closes.
        void Watch(TcpClient c)
        {
            try { Stream s = c.GetStream(); byte[] b = new byte[256]; while (s.Read(b, 0, b.Length) > 0) { } }
            catch (Exception) { }
            lock (users) { if (users.Remove(c)) SendList(); }
            c.Close();
        }

        void SendList()
        {
            string list = "USER|" + string.Join("|", users.Select(u => u.Client.RemoteEndPoint.ToString()));
            foreach (TcpClient c in users) Send(c, list);
        }

        static void Send(TcpClient c, string line)
        {
            try { byte[] b = Encoding.UTF8.GetBytes(line + "\n"); c.GetStream().Write(b, 0, b.Length); }
            catch (Exception) { }   // gone: its watcher removes it
        }
    }
}
