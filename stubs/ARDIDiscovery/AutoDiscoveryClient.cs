// Stand-in for ARDI's LAN auto-discovery library (ARDI.AutoDiscoveryClient): instead of listening for server
// announcements, it finds the server from the ARDI_DISCOVERY setting ("host:port", the web server's address).
// With no setting there is no running server and GetRunningServer returns null.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace ARDI
{
    public class AutoDiscoveryClient
    {
        // Name of the service being looked for (e.g. "ARDI").
        public string ServerName = "ARDI";

        public class ServerDetails
        {
            public string Name;
            public int WebServerPort;
            public IPEndPoint Endpoint;
        }

        public ServerDetails GetRunningServer()
        {
            string setting = Environment.GetEnvironmentVariable("ARDI_DISCOVERY");
            if (string.IsNullOrEmpty(setting)) return null;
            string host = setting.Trim();
            int port = 80;
            int colon = host.LastIndexOf(':');
            if (colon > 0 && host.IndexOf(']') < colon)
            {
                if (!int.TryParse(host.Substring(colon + 1), out port)) return null;
                host = host.Substring(0, colon);
            }
            host = host.Trim('[', ']');
            IPAddress address;
            if (!IPAddress.TryParse(host, out address))
            {
                try
                {
                    IPAddress[] all = Dns.GetHostAddresses(host);
                    address = all.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? all.FirstOrDefault();
                }
                catch (Exception) { address = null; }
                if (address == null) return null;
            }
            UnityEngine.Debug.Log("AutoDiscovery: " + ServerName + " server at " + address + ":" + port);
            return new ServerDetails { Name = ServerName, WebServerPort = port, Endpoint = new IPEndPoint(address, port) };
        }
    }
}
