// Replacement for the ARDI server: HTTP web service (/api, /media, /tools) and live-data service (subscribe/update/unsubscribe)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ArdiServer
{
    public partial class SiteServer
    {
        public int Port { get; private set; }
        public int LivePort { get; private set; }
        public SiteData Site { get; private set; }

        HttpListener web, live;
        readonly object gate = new object();
        readonly Dictionary<string, string> authCodes = new Dictionary<string, string>(); // authcode -> user
        readonly Dictionary<string, Subscription> subs = new Dictionary<string, Subscription>();
        int nextSub = 1;

        class Subscription { public List<string> Codes = new List<string>(); public List<string[]> Messages = new List<string[]>(); public Dictionary<string, string> Sent = new Dictionary<string, string>(); }

        public class Request
        {
            public string Method, Path, Host, Prefix;
            public Dictionary<string, string> Q = new Dictionary<string, string>();
            public string this[string k] { get { string v; return Q.TryGetValue(k, out v) ? v : null; } }
        }

        public class Reply
        {
            public int Status = 200;
            public string Type = "text/xml";
            public byte[] Body;
            public static Reply Text(string s, string type = "text/xml") { return new Reply { Type = type, Body = Encoding.UTF8.GetBytes(s) }; }
            public static Reply NotFound(string what) { return new Reply { Status = 404, Type = "text/plain", Body = Encoding.UTF8.GetBytes("not found: " + what) }; }
        }

        public void Start(int port, string siteDir, int livePort = 0)
        {
            Site = new SiteData(siteDir);
            web = Listen(ref port);
            Port = port;
            int lp = livePort;
            live = Listen(ref lp);
            LivePort = lp;
            new Thread(() => Loop(web, false)) { IsBackground = true, Name = "ardi-web" }.Start();
            new Thread(() => Loop(live, true)) { IsBackground = true, Name = "ardi-live" }.Start();
        }

        public void Stop()
        {
            try { web?.Close(); } catch { }
            try { live?.Close(); } catch { }
        }

        static HttpListener Listen(ref int port)
        {
            if (port == 0)
            {
                TcpListener t = new TcpListener(IPAddress.Loopback, 0);
                t.Start();
                port = ((IPEndPoint)t.LocalEndpoint).Port;
                t.Stop();
            }
            HttpListener l = new HttpListener();
            l.Prefixes.Add("http://127.0.0.1:" + port + "/");
            l.Prefixes.Add("http://localhost:" + port + "/");
            l.Start();
            return l;
        }

        void Loop(HttpListener l, bool isLive)
        {
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); } catch { return; }
                Reply r;
                try
                {
                    Request q = Parse(ctx.Request);
                    lock (gate)
                    {
                        Site.ReloadIfChanged();
                        r = isLive ? LiveCall(q) : WebCall(q);
                    }
                }
                catch (Exception e)
                {
                    r = new Reply { Status = 500, Type = "text/plain", Body = Encoding.UTF8.GetBytes(e.Message) };
                }
                try
                {
                    ctx.Response.StatusCode = r.Status;
                    ctx.Response.ContentType = r.Type;
                    ctx.Response.KeepAlive = false;   // HttpListener resets a kept connection 15 s after its last answer, unannounced: a client's pooled connection could be reset under a new request
                    ctx.Response.ContentLength64 = r.Body.Length;
                    ctx.Response.OutputStream.Write(r.Body, 0, r.Body.Length);
                    ctx.Response.Close();
                }
                catch { }
            }
        }

        // Path and parameters as the client sends them: "/s/<site>" prefix, ".php" ending, and
        // '&' used where '?' belongs (e.g. /api/getuserpersistent&camera=true?apicode=..).
        static Request Parse(HttpListenerRequest hr)
        {
            Request q = new Request { Method = hr.HttpMethod, Host = hr.Headers["Host"] ?? "127.0.0.1", Prefix = "" };
            string raw = hr.RawUrl ?? "/";
            int cut = raw.IndexOfAny(new[] { '?', '&' });
            string path = cut < 0 ? raw : raw.Substring(0, cut);
            string query = cut < 0 ? "" : raw.Substring(cut + 1).Replace('?', '&');
            path = Uri.UnescapeDataString(path);
            if (path.StartsWith("/s/"))
            {
                int e = path.IndexOf('/', 3);
                q.Prefix = e < 0 ? path : path.Substring(0, e);
                path = e < 0 ? "/" : path.Substring(e);
            }
            path = path.ToLowerInvariant();
            if (path.Length > 1 && path.EndsWith("/")) path = path.Substring(0, path.Length - 1);
            if (path.EndsWith(".php")) path = path.Substring(0, path.Length - 4);
            q.Path = path;
            AddPairs(q.Q, query);
            if (hr.HasEntityBody)
            {
                byte[] body;
                using (MemoryStream ms = new MemoryStream()) { hr.InputStream.CopyTo(ms); body = ms.ToArray(); }
                string ct = hr.ContentType ?? "";
                if (ct.StartsWith("multipart/form-data")) AddMultipart(q.Q, body, ct);
                else AddPairs(q.Q, Encoding.UTF8.GetString(body));
            }
            return q;
        }

        static void AddPairs(Dictionary<string, string> d, string s)
        {
            foreach (string part in s.Split('&'))
            {
                if (part.Length == 0) continue;
                int eq = part.IndexOf('=');
                string k = Dec(eq < 0 ? part : part.Substring(0, eq));
                d[k] = eq < 0 ? "" : Dec(part.Substring(eq + 1));
            }
        }

        static string Dec(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }

        static void AddMultipart(Dictionary<string, string> d, byte[] body, string ct)
        {
            string boundary = "--" + ct.Substring(ct.IndexOf("boundary=") + 9).Trim('"');
            foreach (string part in Encoding.UTF8.GetString(body).Split(new[] { boundary }, StringSplitOptions.None))
            {
                int n = part.IndexOf("name=\"");
                int h = part.IndexOf("\r\n\r\n");
                if (n < 0 || h < 0) continue;
                string name = part.Substring(n + 6, part.IndexOf('"', n + 6) - n - 6);
                string v = part.Substring(h + 4);
                if (v.EndsWith("\r\n")) v = v.Substring(0, v.Length - 2);
                d[name] = v;
            }
        }

        // ---- live-data service (DynamicServerSource) ----
        Reply LiveCall(Request q)
        {
            switch (q.Path)
            {
                case "/subscribe":
                {
                    string id = (nextSub++).ToString();
                    Subscription s = new Subscription();
                    foreach (string c in (q["codes"] ?? "").Split(','))
                        if (c.Length > 0) s.Codes.Add(c);
                    subs[id] = s;
                    return Reply.Text("<subscription><id>" + id + "</id>" + Points(s) + "</subscription>");
                }
                case "/update":
                {
                    Subscription s;
                    if (q["id"] == null || !subs.TryGetValue(q["id"], out s)) return Reply.NotFound("subscription " + q["id"]);
                    StringBuilder sb = new StringBuilder("<update>").Append(Points(s));
                    foreach (string[] m in s.Messages) sb.Append("<message" + X.A("code", m[0]) + X.A("value", m[1]) + "/>");
                    s.Messages.Clear();
                    return Reply.Text(sb.Append("</update>").ToString());
                }
                case "/unsubscribe":
                    subs.Remove(q["id"] ?? "");
                    return Reply.Text("<ok/>");
                case "/set":
                    return SetLive(q);
            }
            return Reply.NotFound(q.Path);
        }

        // The subscription's points whose value changed since they were last sent (all of them on subscribe): the client
        // sets every point it receives, so a repeated value would overwrite values set locally (scripts, controls).
        string Points(Subscription s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string c in s.Codes)
            {
                string v = Site.GetLive(c), sent;
                if (v == null || (s.Sent.TryGetValue(c, out sent) && sent == v)) continue;
                s.Sent[c] = v;
                sb.Append("<point" + X.A("code", c) + X.A("value", v) + "/>");
            }
            return sb.ToString();
        }

        // Change a live value from outside (tests): /set?code=2:1:measurement&value=55 on either port, or /test/set on the web port.
        Reply SetLive(Request q)
        {
            if (q["code"] == null || q["value"] == null) return new Reply { Status = 400, Type = "text/plain", Body = Encoding.UTF8.GetBytes("need code and value") };
            if (!Site.SetLive(q["code"], q["value"])) return Reply.NotFound("code " + q["code"]);
            Site.Save();
            return Reply.Text("OK", "text/plain");
        }

        void Broadcast(string code, string value)
        {
            foreach (Subscription s in subs.Values) s.Messages.Add(new[] { code, value });
        }
    }
}
