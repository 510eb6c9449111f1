// Replacement for the ARDI server: the /api, /media and /tools answers, computed from the site data
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace ArdiServer
{
    public partial class SiteServer
    {
        Reply WebCall(Request q)
        {
            string p = q.Path;
            if (p.StartsWith("/media/")) return Media(q, p.Substring(7));
            switch (p)
            {
                case "/api/connect": return Connect();
                case "/api/auth": return Auth(q);
                case "/api/getconfiguration": return Configuration();
                case "/api/getuserpersistent": return Reply.Text("<persistent>" + Persistent(q).InnerXml + "</persistent>");
                case "/api/setcameras": return SetCameras(q);
                case "/api/getassethome": return AssetHome(q);
                case "/api/getenvironments": return Wrap("environments", Site.All("assets/asset[environment]").Select(a => "<asset" + X.A("id", Id(a)) + X.A("name", a.GetAttribute("name")) + "/>"));
                case "/api/getenvdetail": return EnvDetail(q);
                case "/api/getenvmodel": return EnvModel(q);
                case "/api/getobjmodel": return ObjModel(q);
                case "/api/ve/getscene":
                case "/api/getvedetail": return Scene(q);
                case "/api/getdedetail": return Scene(q, "0");   // DynamicEnvBuild reads every asset's skin
                case "/api/getdetails": return Reply.Text("<asset" + X.A("id", q["id"]) + "/>");
                case "/api/getall": return All(q["asset"] ?? q["id"]);
                case "/api/getenvalerts": return Wrap("alerts", InScope(q["id"]).SelectMany(a => Site.All("alerts/alert[@asset='" + Id(a) + "']")).Select(Alert));
                case "/api/getenvtags": return Wrap("tags", InScope(q["id"]).SelectMany(a => Site.All("tags/*[@asset='" + Id(a) + "']")).Select(t => t.OuterXml));
                case "/api/getderelationships":
                case "/api/getverelationships": return Relationships(q);
                case "/api/asset/effects": return Reply.Text("<effects>" + (Site.Asset(q["id"])?["effects"]?.InnerXml ?? "") + "</effects>");
                case "/api/asset/info": return AssetInfo(q["id"]);
                case "/api/search": return Search(q["q"] ?? "");
                case "/api/gethistorybulk": return Reply.Text(History.Bulk(Site, q), "text/plain");
                case "/api/getmaps": return Maps(q);
                case "/api/getunplaceditems": return Wrap("unplaced", InScope(q["id"]).Where(a => a.GetAttribute("position") == "").Select(a => "<unplacedasset" + X.A("id", Id(a)) + X.A("name", a.GetAttribute("name")) + "/>"));
                case "/api/setlocation": return SetLocation(q, "");
                case "/api/setarlocation": return SetLocation(q, "ar");
                case "/api/ve/getadditionalproperties": return Additional(q["env"]);
                case "/api/event/recent": return Events(null);
                case "/api/event/search": return Events(q["q"] ?? "");
                case "/api/360/getscenes": return Wrap("scenes", Site.All("threesixty[@environment='" + q["environment"] + "']").Select(t => "<threesixty>" + t.InnerXml + "</threesixty>"));
                case "/api/getmodels": return Models(q);
                case "/tools/digitaltexture/gettexture": return DigitalTexture(q);
                case "/tools/gradient/getgradient": return Gradient(q["sp"] ?? "");
                case "/test/set": return SetLive(q);
            }
            return Reply.NotFound(p);
        }

        static string Id(XmlElement a) { return a.GetAttribute("id"); }
        static Reply Wrap(string root, IEnumerable<string> items) { return Reply.Text("<" + root + ">" + string.Concat(items) + "</" + root + ">"); }

        // Assets the scene of an asset covers: everything under it, and the asset itself when it is no environment
        // (the builder's ReloadAround of an occluder asks for the scene, relationships, alerts and tags around it).
        List<XmlElement> InScope(string id)
        {
            XmlElement a = Site.Asset(id);
            if (a == null) return new List<XmlElement>();
            List<XmlElement> r = Site.Under(id);
            if (a["environment"] == null) r.Insert(0, a);
            return r;
        }

        Reply Connect()
        {
            StringBuilder sb = new StringBuilder("<ardi>");
            sb.Append(X.El("name", Site.Root.GetAttribute("name"))).Append(X.El("authrequired", "no"));
            sb.Append("<service name=\"web\"" + X.A("port", Port.ToString()) + "/>");
            sb.Append("<service name=\"data\"" + X.A("port", LivePort.ToString()) + "/>");
            foreach (XmlElement s in Site.All("services/service"))
            {
                XmlElement c = (XmlElement)s.CloneNode(true);
                string[] p = c.GetAttribute("connect").Split(';');
                if (p[0] == "local" && p.Length > 1) { p[1] = Path.Combine(Site.Dir, p[1]); c.SetAttribute("connect", string.Join(";", p)); }   // a local feed's folder: relative to the site
                sb.Append(c.OuterXml);
            }
            foreach (XmlElement s in Site.All("sites")) sb.Append(s.OuterXml);   // sub-sites: <sites><site url="north">North Plant</site></sites>
            sb.Append("<setting name=\"license_error\">No licence: ARDI replacement server</setting>");
            foreach (XmlElement s in Site.All("settings/setting")) sb.Append(s.OuterXml);
            return Reply.Text(sb.Append("</ardi>").ToString());
        }

        Reply Auth(Request q)
        {
            foreach (XmlElement u in Site.All("users/user"))
                if (u.GetAttribute("name") == q["username"] && u.GetAttribute("password") == q["password"])
                {
                    string code = Guid.NewGuid().ToString("N");
                    authCodes[code] = u.GetAttribute("name");
                    return Reply.Text("<auth>" + X.El("authcode", code) + X.El("level", u.GetAttribute("level")) + "</auth>");
                }
            return Reply.Text("<auth><error>Invalid username or password</error></auth>");
        }

        Reply Configuration()
        {
            StringBuilder sb = new StringBuilder("<configuration>");
            foreach (XmlElement p in Site.All("propertytypes/property"))
            {
                sb.Append("<property" + X.A("id", Id(p)) + X.A("name", p.GetAttribute("name")) + X.A("type", p.GetAttribute("type")));
                foreach (string a in new[] { "group", "style", "enum" }) sb.Append(X.Opt(p, a));
                sb.Append(X.Opt(p, "off", "zero") + X.Opt(p, "on", "one"));   // a STATUS property's state names
                if (p.GetAttribute("energy") == "yes") sb.Append(" energy=\"yes\"");
                if (p.GetAttribute("aoe") == "yes") sb.Append(" aoe=\"yes\"");
                sb.Append(">");
                if (p.HasAttribute("min") && p.HasAttribute("max"))
                    sb.Append("<display><range type=\"fixed\"" + X.Opt(p, "min") + X.Opt(p, "max") + "/></display>");
                if (p.HasAttribute("zero") && p.HasAttribute("one"))   // its colours (#RRGGBB)
                    sb.Append("<display><colours" + X.Opt(p, "zero") + X.Opt(p, "one") + "/></display>");
                if (p.HasAttribute("iconzero") || p.HasAttribute("iconone"))   // a STATUS property's icons: texture paths per state
                    sb.Append("<display><icons" + X.A("zero", p.GetAttribute("iconzero")) + X.A("one", p.GetAttribute("iconone")) + "/></display>");
                sb.Append("</property>");
            }
            foreach (XmlElement r in Site.All("relationshiptypes/relationship"))
            {
                sb.Append("<relationship" + X.A("id", Id(r)) + X.A("name", r.GetAttribute("name")) + X.A("upname", r.GetAttribute("upname")) + X.A("downname", r.GetAttribute("downname")) + X.A("passes", r.GetAttribute("passes")) + X.A("type", r.GetAttribute("type")));
                sb.Append(X.Opt(r, "colour") + X.Opt(r, "energy") + X.Opt(r, "hideinwalker") + "/>");
            }
            return Reply.Text(sb.Append("</configuration>").ToString());
        }

        XmlElement Persistent(Request q)
        {
            string user;
            if (q["apicode"] == null || !authCodes.TryGetValue(q["apicode"], out user)) user = "";
            XmlElement p = Site.One("persistent[@user='" + user.Replace("'", "") + "']");
            if (p == null)
            {
                p = Site.Doc.CreateElement("persistent");
                p.SetAttribute("user", user);
                Site.Root.AppendChild(p);
            }
            return p;
        }

        // camera{n} = "name|x,y,z|ex,ey,ez|dist|lockedTo"
        Reply SetCameras(Request q)
        {
            XmlElement p = Persistent(q);
            string user = p.GetAttribute("user");
            p.RemoveAll();
            p.SetAttribute("user", user);
            int count;
            int.TryParse(q["camcount"] ?? "0", out count);
            for (int i = 0; i < count; i++)
            {
                string[] c = (q["camera" + i] ?? "").Split('|');
                if (c.Length < 5) continue;
                XmlElement e = Site.Doc.CreateElement("camera");
                e.SetAttribute("name", c[0]); e.SetAttribute("parent", c[4]); e.SetAttribute("distance", c[3]);
                e.SetAttribute("position", c[1]); e.SetAttribute("rotation", c[2]);
                p.AppendChild(e);
            }
            Site.Save();
            return Reply.Text("OK", "text/plain");
        }

        Reply AssetHome(Request q)
        {
            XmlElement env = Site.EnvOf(q["id"]);
            StringBuilder sb = new StringBuilder("<home>");
            if (env != null) sb.Append("<environment" + X.A("id", Id(env)) + X.A("name", env.GetAttribute("name")) + "/>");
            string baseUrl = "http://" + q.Host + q.Prefix + "/media/";
            foreach (XmlElement s in Site.All("scripts/script"))
                sb.Append("<script" + X.A("name", s.GetAttribute("name")) + X.A("href", baseUrl + s.GetAttribute("file")) + "/>");
            return Reply.Text(sb.Append("</home>").ToString());
        }

        Reply EnvDetail(Request q)
        {
            XmlElement env = Site.EnvOf(q["id"]);
            if (env == null) return Reply.NotFound("environment " + q["id"]);
            XmlElement e = env["environment"];
            StringBuilder sb = new StringBuilder("<envdetail>");
            sb.Append(X.El("physicalextents", e.GetAttribute("extents")));
            sb.Append("<bounds>" + X.El("minx", e.GetAttribute("minx")) + X.El("miny", e.GetAttribute("miny")) + X.El("width", e.GetAttribute("width")) + X.El("height", e.GetAttribute("height")) + "</bounds>");
            sb.Append(X.El("yaxis", e.GetAttribute("yaxis"))).Append(X.El("vrheight", e.GetAttribute("vrheight")));
            sb.Append("<levels>");
            foreach (XmlElement l in e.SelectNodes("level"))
            {
                sb.Append("<level" + X.A("id", Id(l)) + X.Opt(l, "z") + X.Opt(l, "options") + X.Opt(l, "offsetx") + X.Opt(l, "offsety") + X.Opt(l, "hidden") + X.Opt(l, "scale"));
                sb.Append(">" + X.E(l.InnerText) + "</level>");
            }
            sb.Append("</levels>");
            foreach (XmlElement a in Site.Under(Id(env)))
                sb.Append("<asset" + X.A("id", Id(a)) + X.A("name", a.GetAttribute("name")) + X.A("position", a.GetAttribute("position")) + X.A("model", a.GetAttribute("model")) + "/>");
            return Reply.Text(sb.Append("</envdetail>").ToString());
        }

        Reply EnvModel(Request q)
        {
            XmlElement env = Site.EnvOf(q["id"]);
            XmlElement l = env == null ? null : (q["level"] != null ? env.SelectSingleNode("environment/level[@id='" + q["level"] + "']") : env.SelectSingleNode("environment/level")) as XmlElement;
            return l == null ? Reply.NotFound("level") : FileReply(l.GetAttribute("model"));
        }

        Reply ObjModel(Request q)
        {
            XmlElement m = Site.One("models/model[@id='" + q["id"] + "']");
            return m == null ? Reply.NotFound("model " + q["id"]) : FileReply(m.GetAttribute("file"));
        }

        Reply FileReply(string rel)
        {
            string f = rel == null ? null : Site.MediaPath(rel);
            if (f == null) return Reply.NotFound(rel);
            string ext = Path.GetExtension(f).ToLowerInvariant();
            string type = ext == ".png" ? "image/png" : ext == ".jpg" ? "image/jpeg" : ext == ".svg" ? "image/svg+xml" : ext == ".xml" ? "text/xml" : ext == ".fbx" ? "application/octet-stream" : "text/plain";
            return new Reply { Type = type, Body = File.ReadAllBytes(f) };
        }

        // Scene description (TrainingEnvBuild.StartConstruction + OptimisedEnvBuild.ApplyGOValues): one <asset> per asset.
        Reply Scene(Request q, string noSkin = null)
        {
            IEnumerable<XmlElement> list;
            if (q["onlyid"] != null) list = new[] { Site.Asset(q["onlyid"]) }.Where(a => a != null);
            else list = InScope(q["id"]);
            StringBuilder sb = new StringBuilder("<assets>");
            foreach (XmlElement a in list) sb.Append(SceneAsset(a, q["val"] != "no", noSkin));
            foreach (XmlElement a in list.Where(a => a.GetAttribute("occluder") == "yes")) sb.Append("<occluder" + X.A("id", Id(a)) + X.A("name", a.GetAttribute("name")) + "/>");   // its "Look Inside"
            return Reply.Text(sb.Append("</assets>").ToString());
        }

        string SceneAsset(XmlElement a, bool values, string noSkin = null)
        {
            StringBuilder sb = new StringBuilder("<asset" + X.A("id", Id(a)) + X.A("name", a.GetAttribute("name")));
            foreach (string at in new[] { "model", "position", "rotation", "scale", "tag", "colour", "skin" }) sb.Append(X.Opt(a, at));
            if (noSkin != null && a.GetAttribute("skin") == "") sb.Append(X.A("skin", noSkin));
            XmlElement parent = Site.Asset(Site.Parent(a));
            if (parent != null && parent["environment"] == null) sb.Append(X.A("relativeto", Id(parent)));
            sb.Append(">");
            if (a["effects"] != null) sb.Append("<behaviours>" + a["effects"].InnerXml + "</behaviours>");
            if (values)
                foreach (XmlElement v in a.SelectNodes("value")) sb.Append(Value(a, v));
            return sb.Append("</asset>").ToString();
        }

        // <value id=prop ...> with the type's attribute holding the value, "@asset:prop:kind:current" when live.
        string Value(XmlElement a, XmlElement v)
        {
            XmlElement t = Site.PropType(v.GetAttribute("property"));
            if (t == null) return "";
            string val = v.GetAttribute("value");
            if (v.HasAttribute("live")) val = "@" + Id(a) + ":" + Id(t) + ":" + v.GetAttribute("live") + ":" + (val == "" ? "^" : val);
            string type = t.GetAttribute("type");
            StringBuilder sb = new StringBuilder("<value" + X.A("id", Id(t)) + X.A("name", t.GetAttribute("name")));
            switch (type)
            {
                case "MEASUREMENT": sb.Append(X.A("measurement", val) + X.A("min", t.GetAttribute("min")) + X.A("max", t.GetAttribute("max")) + X.A("places", t.GetAttribute("places")) + X.A("units", t.GetAttribute("units"))); break;
                case "STATUS": sb.Append(X.A("state", val) + X.A("on", t.GetAttribute("on")) + X.A("off", t.GetAttribute("off"))); break;
                case "ENUM": sb.Append(X.A("value", val) + X.A("enum", t.GetAttribute("enum"))); break;
                default: sb.Append(X.A("text", val)); break;
            }
            return sb.Append("/>").ToString();
        }

        Reply All(string id)
        {
            XmlElement a = Site.Asset(id);
            if (a == null) return Reply.NotFound("asset " + id);
            StringBuilder sb = new StringBuilder("<asset>" + X.El("name", a.GetAttribute("name")) + X.El("id", Id(a)) + X.El("description", a.GetAttribute("description")) + "<properties>");
            if (a.HasAttribute("position"))
                sb.Append("<location type=\"LOCATION\">" + X.E(a.GetAttribute("position") + "|" + Or(a.GetAttribute("scale"), "1,1,1") + "|" + Quat(a.GetAttribute("rotation"))) + "</location>");
            if (a.HasAttribute("arposition"))   // the AR tag EditorTwo saved (setarlocation): FullEnvBuild's HasARTag
                sb.Append("<artag type=\"ARTAG\">" + X.El("position", a.GetAttribute("arposition")) + X.El("scale", Or(a.GetAttribute("arscale"), "0.2,0.2,0.2")) + X.El("rotation", Quat(a.GetAttribute("arrotation"))) + "</artag>");
            if (a.HasAttribute("model"))
                sb.Append("<model type=\"MODEL\">" + X.El("modelid", a.GetAttribute("model")) + X.El("skinid", a.GetAttribute("skin")) + X.El("colour", a.GetAttribute("colour")) + "</model>");
            foreach (XmlElement v in a.SelectNodes("value"))
            {
                XmlElement t = Site.PropType(v.GetAttribute("property"));
                if (t == null) continue;
                string type = t.GetAttribute("type"), val = v.GetAttribute("value");
                sb.Append("<p" + X.A("type", type) + X.A("id", Id(t)) + X.A("name", t.GetAttribute("name")) + ">");
                if (type == "MEASUREMENT") sb.Append(X.El("units", t.GetAttribute("units")) + X.El("measurement", val) + X.El("min", t.GetAttribute("min")) + X.El("max", t.GetAttribute("max")));
                else if (type == "STATUS") sb.Append(X.El("on", t.GetAttribute("on")) + X.El("off", t.GetAttribute("off")) + X.El("state", val));
                else sb.Append(X.El("text", val));
                sb.Append("</p>");
            }
            sb.Append("</properties><relationships>");
            foreach (XmlElement l in Site.All("relationships/link"))
            {
                // FullEnvBuild: direction "1" = this asset is the upstream end ("to" in the builders), else the downstream one
                if (l.GetAttribute("from") == id) sb.Append("<r direction=\"1\"" + X.A("target", l.GetAttribute("to")) + X.A("id", l.GetAttribute("rel")) + "/>");
                if (l.GetAttribute("to") == id) sb.Append("<r direction=\"0\"" + X.A("target", l.GetAttribute("from")) + X.A("id", l.GetAttribute("rel")) + "/>");
            }
            sb.Append("</relationships><alerts>");
            foreach (XmlElement al in Site.All("alerts/alert[@asset='" + id + "']")) sb.Append("<a" + X.A("name", al.GetAttribute("name")) + X.A("status", al.GetAttribute("state")) + "/>");
            return Reply.Text(sb.Append("</alerts></asset>").ToString());
        }

        static string Or(string s, string d) { return s == "" ? d : s; }

        // Euler "x,y,z" (degrees) -> quaternion "x,y,z,w" (Unity order Z, X, Y); a 4-part value is kept.
        static string Quat(string r)
        {
            string[] c = Or(r, "0,0,0").Split(',');
            if (c.Length == 4) return r;
            double[] h = c.Select(s => double.Parse(s, CultureInfo.InvariantCulture) * Math.PI / 360).ToArray();
            double cx = Math.Cos(h[0]), sx = Math.Sin(h[0]), cy = Math.Cos(h[1]), sy = Math.Sin(h[1]), cz = Math.Cos(h[2]), sz = Math.Sin(h[2]);
            double w = cy * cx * cz + sy * sx * sz, x = cy * sx * cz + sy * cx * sz, y = sy * cx * cz - cy * sx * sz, z = cy * cx * sz - sy * sx * cz;
            return string.Join(",", new[] { x, y, z, w }.Select(d => d.ToString("0.#####", CultureInfo.InvariantCulture)));
        }

        string Alert(XmlElement al)
        {
            return "<alert" + X.A("asset", al.GetAttribute("asset")) + X.A("id", Id(al)) + X.A("name", al.GetAttribute("name")) + X.A("state", al.GetAttribute("state")) + X.Opt(al, "from") + "/>";
        }

        // <asset id=UP><relationship from=DOWN rel/></asset>: the builders make the asset element the upstream end (Forwards)
        // and "from" the downstream one, so a site link from A to B (A feeds B) goes out as <asset id=A><relationship from=B>.
        Reply Relationships(Request q)
        {
            bool one = q["individual"] == "true";
            HashSet<string> scope = new HashSet<string>(one ? new[] { q["id"] } : InScope(q["id"]).Select(Id));
            StringBuilder sb = new StringBuilder("<relationships>");
            foreach (IGrouping<string, XmlElement> g in Site.All("relationships/link").Where(l => scope.Contains(l.GetAttribute("to")) || scope.Contains(l.GetAttribute("from"))).GroupBy(l => l.GetAttribute("from")))
            {
                sb.Append("<asset" + X.A("id", g.Key) + ">");
                foreach (XmlElement l in g) sb.Append("<relationship" + X.A("from", l.GetAttribute("to")) + X.A("rel", l.GetAttribute("rel")) + ">" + l.InnerXml + "</relationship>");
                sb.Append(string.Concat(Site.Asset(g.Key)?.SelectNodes("isolationpoint").Cast<XmlElement>().Select(e => e.OuterXml) ?? new string[0]));
                sb.Append("</asset>");
            }
            return Reply.Text(sb.Append("</relationships>").ToString());
        }

        Reply AssetInfo(string id)
        {
            XmlElement a = Site.Asset(id);
            if (a == null) return Reply.NotFound("asset " + id);
            return Wrap("asset", a.SelectNodes("value").Cast<XmlElement>().Select(v => Site.PropType(v.GetAttribute("property"))).Where(t => t != null)
                .Select(t => "<property" + X.A("name", t.GetAttribute("name")) + X.A("id", Id(t)) + X.A("type", t.GetAttribute("type")) + "/>"));
        }

        Reply Search(string text)
        {
            return Wrap("results", Site.All("assets/asset").Where(a => a.GetAttribute("name").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || a.GetAttribute("tag").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).Select(a =>   // by name or tag ("T-200")
            {
                List<string> path = new List<string>();
                for (XmlElement p = a; p != null; p = Site.Asset(Site.Parent(p))) path.Insert(0, p.GetAttribute("name"));
                return "<result" + X.A("id", Id(a)) + X.A("fullname", string.Join(" / ", path)) + ">" + X.E(a.GetAttribute("name")) + "</result>";
            }));
        }

        Reply Maps(Request q)
        {
            XmlElement env = Site.EnvOf(q["id"]);
            if (env == null) return Reply.NotFound("environment " + q["id"]);
            XmlElement e = env["environment"];
            StringBuilder sb = new StringBuilder("<maps><bounds" + X.A("minx", e.GetAttribute("minx")) + X.A("miny", e.GetAttribute("miny")) + X.A("width", e.GetAttribute("width")) + X.A("height", e.GetAttribute("height")) + "/>");
            bool first = true;
            // the client puts src after the host name alone (ARDI's web port 80): this server's port leads it
            string port = q.Host.Contains(":") ? q.Host.Substring(q.Host.LastIndexOf(':')) : "";
            foreach (XmlElement l in e.SelectNodes("level[@map]"))
            {
                sb.Append("<map" + X.A("name", l.InnerText) + X.A("src", port + q.Prefix + "/media/layouts/" + Id(env) + "/" + Id(l) + ".png") + (first ? " current=\"true\"" : "") + "/>");
                first = false;
            }
            foreach (XmlElement a in Site.Under(Id(env)).Where(a => a.GetAttribute("position") != ""))
            {
                string[] c = a.GetAttribute("position").Split(',');
                XmlElement lv = e.SelectSingleNode("level") as XmlElement;
                sb.Append("<asset" + X.A("name", a.GetAttribute("name")) + X.A("id", Id(a)) + X.A("x", c[0]) + X.A("y", c.Length > 1 ? c[1] : "0") + X.A("onlevel", Or(a.GetAttribute("level"), lv == null ? "0" : Id(lv))) + "/>");
            }
            return Reply.Text(sb.Append("</maps>").ToString());
        }

        // Writes position / rotation / scale ("x, y, z", "x, y, z, w") into the asset (prefix "ar" for the AR tag location).
        Reply SetLocation(Request q, string prefix)
        {
            XmlElement a = Site.Asset(q["id"]);
            if (a == null) return Reply.NotFound("asset " + q["id"]);
            foreach (string k in new[] { "position", "rotation", "scale" })
                if (q[k] != null) a.SetAttribute(prefix + k, q[k].Replace(" ", "").Replace("(", "").Replace(")", ""));
            if (prefix == "") ToSiteFrame(a, q);
            Site.Save();
            if (prefix == "") Broadcast("moved", Id(a) + ">" + a.GetAttribute("position") + "|" + Or(a.GetAttribute("scale"), "1,1,1"));
            return Reply.Text("OK", "text/plain");
        }

        // The client posts an asset's Unity world pose: back into the site's frame as OptimisedEnvBuild reads it
        // (Unity = (x - minx, z, +-(y - miny)), minus when yaxis="down"; rotation Euler x,y,z in Unity's Z, X, Y order);
        // a child (relativeto) is read as local pose under its parent: (x, z, y), Euler, scale.
        void ToSiteFrame(XmlElement a, Request q)
        {
            XmlElement env = Site.EnvOf(Id(a)), e = env == null ? null : env["environment"];
            if (e == null) return;
            Func<string, double> num = s => s == "" ? 0 : double.Parse(s, CultureInfo.InvariantCulture);
            Func<IEnumerable<double>, string> join = v => string.Join(",", v.Select(d => d.ToString("0.###", CultureInfo.InvariantCulture)));
            double[] p = a.GetAttribute("position").Split(',').Select(num).ToArray();
            double[] r = a.GetAttribute("rotation").Split(',').Select(num).ToArray();
            if (Site.Parent(a) != Id(env))
            {
                double[][] w = World(Site.Asset(Site.Parent(a)), e);
                double[] inv = { -w[1][0], -w[1][1], -w[1][2], w[1][3] };
                if (q["position"] != null && p.Length == 3)
                {
                    double[] l = QRot(inv, new[] { p[0] - w[0][0], p[1] - w[0][1], p[2] - w[0][2] });
                    a.SetAttribute("position", join(new[] { l[0] / w[2][0], l[2] / w[2][2], l[1] / w[2][1] }));
                }
                double[] s = a.GetAttribute("scale").Split(',').Select(num).ToArray();
                if (q["scale"] != null && s.Length == 3) a.SetAttribute("scale", join(new[] { s[0] / w[2][0], s[1] / w[2][1], s[2] / w[2][2] }));
                if (q["rotation"] != null && r.Length == 4) r = QMul(inv, r);
            }
            else if (q["position"] != null && p.Length == 3)
                a.SetAttribute("position", join(new[] { p[0] + num(e.GetAttribute("minx")), (e.GetAttribute("yaxis") == "down" ? -p[2] : p[2]) + num(e.GetAttribute("miny")), p[1] }));
            if (q["rotation"] == null || r.Length != 4) return;
            double n = Math.Sqrt(r.Sum(c => c * c)), x = r[0] / n, y = r[1] / n, z = r[2] / n, ww = r[3] / n;
            double r12 = 2 * (y * z - ww * x), r02 = 2 * (x * z + ww * y), r22 = 1 - 2 * (x * x + y * y), r10 = 2 * (x * y + ww * z), r11 = 1 - 2 * (x * x + z * z);
            double cx = Math.Sqrt(r10 * r10 + r11 * r11);
            double[] eu = cx > 1e-6 ? new[] { Math.Atan2(-r12, cx), Math.Atan2(r02, r22), Math.Atan2(r10, r11) }
                : new[] { Math.Atan2(-r12, cx), Math.Atan2(-2 * (x * z - ww * y), 1 - 2 * (y * y + z * z)), 0 };
            a.SetAttribute("rotation", join(eu.Select(d => Math.Round((d * 180 / Math.PI + 360) % 360, 3) % 360)));
        }

        // An asset's Unity world pose from the site data as the builder places it: { position, rotation (x,y,z,w), scale }.
        double[][] World(XmlElement a, XmlElement e)
        {
            Func<string, double[]> vec = s => s.Split(',').Select(c => double.Parse(c, CultureInfo.InvariantCulture)).ToArray();
            double[] p = vec(Or(a.GetAttribute("position"), "0,0,0")), r = vec(Quat(a.GetAttribute("rotation"))), s = vec(Or(a.GetAttribute("scale"), "1,1,1"));
            XmlElement parent = Site.Asset(Site.Parent(a));
            if (parent == null || parent["environment"] != null)
            {
                double y = p[1] - (e.GetAttribute("miny") == "" ? 0 : vec(e.GetAttribute("miny"))[0]);
                return new[] { new[] { p[0] - (e.GetAttribute("minx") == "" ? 0 : vec(e.GetAttribute("minx"))[0]), p[2], e.GetAttribute("yaxis") == "down" ? -y : y }, r, s };
            }
            double[][] w = World(parent, e);
            double[] l = QRot(w[1], new[] { p[0] * w[2][0], p[2] * w[2][1], p[1] * w[2][2] });
            return new[] { new[] { w[0][0] + l[0], w[0][1] + l[1], w[0][2] + l[2] }, QMul(w[1], r), new[] { w[2][0] * s[0], w[2][1] * s[1], w[2][2] * s[2] } };
        }

        static double[] QMul(double[] a, double[] b)
        {
            return new[] { a[3] * b[0] + a[0] * b[3] + a[1] * b[2] - a[2] * b[1], a[3] * b[1] - a[0] * b[2] + a[1] * b[3] + a[2] * b[0],
                a[3] * b[2] + a[0] * b[1] - a[1] * b[0] + a[2] * b[3], a[3] * b[3] - a[0] * b[0] - a[1] * b[1] - a[2] * b[2] };
        }

        static double[] QRot(double[] q, double[] v)
        {
            double[] r = QMul(QMul(q, new[] { v[0], v[1], v[2], 0 }), new[] { -q[0], -q[1], -q[2], q[3] });
            return new[] { r[0], r[1], r[2] };
        }

        Reply Additional(string env)
        {
            HashSet<string> names = new HashSet<string>();
            foreach (XmlElement a in InScope(env))
                foreach (XmlElement v in a.SelectNodes("value"))
                {
                    XmlElement t = Site.PropType(v.GetAttribute("property"));
                    if (t != null && t.GetAttribute("type") == "MEASUREMENT") names.Add(t.GetAttribute("name"));
                }
            return Wrap("additional", names.Select(n => "<available" + X.A("propertyname", n) + "/>"));
        }

        Reply Events(string text)
        {
            return Wrap("events", Site.All("events/event").Where(e => text == null || e.GetAttribute("name").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderByDescending(e => e.GetAttribute("start")).Select(e => "<event" + X.A("name", e.GetAttribute("name")) + X.A("start", e.GetAttribute("start")) + X.A("end", e.GetAttribute("end")) + "/>"));
        }

        // AppearanceEditor: ?asset=ID lists choices and the current model/skin/colour; &value=model|skin|#colour saves;
        // ?cat=C -> types, &type=T -> styles, &style=S -> models (value=id), &model=M -> skins (value=id).
        Reply Models(Request q)
        {
            List<XmlElement> models = Site.All("models/model").ToList();
            Func<IEnumerable<string>, string, string> opts = (items, sel) => string.Concat(items.Distinct().Select(i => "<option" + (i == sel ? " selected=\"true\"" : "") + ">" + X.E(i) + "</option>"));
            string skins = string.Concat(Site.All("skins/skin").Select(s => "<option" + X.A("value", Id(s)) + ">" + X.E(s.GetAttribute("name")) + "</option>"));
            if (q["asset"] != null)
            {
                XmlElement a = Site.Asset(q["asset"]);
                if (a == null) return Reply.NotFound("asset " + q["asset"]);
                if (q["value"] != null)
                {
                    string[] v = q["value"].Split('|');
                    if (v.Length > 0 && v[0] != "") a.SetAttribute("model", v[0]);
                    if (v.Length > 1 && v[1] != "") a.SetAttribute("skin", v[1]);
                    if (v.Length > 2 && v[2] != "") a.SetAttribute("colour", v[2]);
                    Site.Save();
                    Broadcast("modelchange", Id(a));
                    return Reply.Text("OK", "text/plain");
                }
                XmlElement cur = models.FirstOrDefault(m => Id(m) == a.GetAttribute("model"));
                Func<string, string> c = at => cur == null ? "" : cur.GetAttribute(at);
                StringBuilder sb = new StringBuilder("<models>");
                sb.Append("<categories>" + opts(models.Select(m => m.GetAttribute("category")), c("category")) + "</categories>");
                sb.Append("<types>" + opts(models.Where(m => m.GetAttribute("category") == c("category")).Select(m => m.GetAttribute("type")), c("type")) + "</types>");
                sb.Append("<styles>" + opts(models.Where(m => m.GetAttribute("type") == c("type")).Select(m => m.GetAttribute("style")), c("style")) + "</styles>");
                sb.Append("<versions>" + string.Concat(models.Where(m => m.GetAttribute("style") == c("style")).Select(m => "<option" + X.A("value", Id(m)) + (m == cur ? " selected=\"true\"" : "") + ">" + X.E(m.GetAttribute("name")) + "</option>")) + "</versions>");
                sb.Append("<skins>" + skins + "</skins>");
                sb.Append("<existing>" + X.El("model", a.GetAttribute("model")) + X.El("skin", a.GetAttribute("skin")) + X.El("colour", Or(a.GetAttribute("colour"), "#FFFFFF")) + "</existing>");
                return Reply.Text(sb.Append("</models>").ToString());
            }
            IEnumerable<XmlElement> sel = models.Where(m => m.GetAttribute("category") == (q["cat"] ?? ""));
            if (q["model"] != null) return Wrap("models", new[] { skins });
            if (q["style"] != null)
                return Wrap("models", sel.Where(m => m.GetAttribute("type") == q["type"] && m.GetAttribute("style") == q["style"]).Select(m => "<option" + X.A("value", Id(m)) + ">" + X.E(m.GetAttribute("name")) + "</option>"));
            if (q["type"] != null) return Wrap("models", new[] { opts(sel.Where(m => m.GetAttribute("type") == q["type"]).Select(m => m.GetAttribute("style")), null) });
            return Wrap("models", new[] { opts(sel.Select(m => m.GetAttribute("type")), null) });
        }

        // /media/models/skins/{diffuse|surface}/<skin>.png, /media/layouts/<env>/<level>.png, /media/thumb?asset=, else a file under site/media/.
        Reply Media(Request q, string rel)
        {
            string[] p = rel.Split('/');
            if (p.Length == 4 && p[0] == "models" && p[1] == "skins")
            {
                XmlElement s = Site.One("skins/skin[@id='" + Path.GetFileNameWithoutExtension(p[3]) + "']");
                return s == null ? Reply.NotFound(rel) : FileReply(p[2] == "surface" && s.HasAttribute("surface") ? s.GetAttribute("surface") : s.GetAttribute("file"));
            }
            if (p.Length == 3 && p[0] == "layouts")
            {
                XmlElement env = Site.Asset(p[1]);
                XmlElement l = env?.SelectSingleNode("environment/level[@id='" + Path.GetFileNameWithoutExtension(p[2]) + "']") as XmlElement;
                return l == null ? Reply.NotFound(rel) : FileReply(l.GetAttribute("map"));
            }
            if (p[0] == "thumb")
            {
                XmlElement a = Site.Asset(q["asset"]);
                XmlElement s = a == null ? null : Site.One("skins/skin[@id='" + a.GetAttribute("skin") + "']");
                return s == null ? Reply.NotFound(rel) : FileReply(s.GetAttribute("file"));
            }
            return FileReply(rel);
        }

        // A flat texture for a STATUS property: its "zero" or "one" colour.
        Reply DigitalTexture(Request q)
        {
            XmlElement t = Site.PropType(q["property"] ?? "");
            if (t == null) return Reply.NotFound("property " + q["property"]);
            int[] c = Png.Hex(t.GetAttribute(q["value"] == "1" ? "one" : "zero")) ?? new[] { 128, 128, 128 };
            return new Reply { Type = "image/png", Body = Png.Encode(16, 16, (x, y) => c) };
        }

        // sp = colour stops (hex RRGGBB separated by any non-hex character) -> 256x8 horizontal gradient.
        Reply Gradient(string sp)
        {
            List<int[]> stops = sp.Split(sp.Where(ch => !Uri.IsHexDigit(ch)).Distinct().ToArray(), StringSplitOptions.RemoveEmptyEntries).Select(Png.Hex).Where(c => c != null).ToList();
            if (stops.Count == 0) stops = new List<int[]> { new[] { 0, 0, 255 }, new[] { 255, 0, 0 } };
            if (stops.Count == 1) stops.Add(stops[0]);
            return new Reply
            {
                Type = "image/png",
                Body = Png.Encode(256, 8, (x, y) =>
                {
                    double f = x / 255.0 * (stops.Count - 1);
                    int i = Math.Min((int)f, stops.Count - 2);
                    double u = f - i;
                    return new[] { 0, 1, 2 }.Select(k => (int)Math.Round(stops[i][k] + (stops[i + 1][k] - stops[i][k]) * u)).ToArray();
                })
            };
        }
    }
}
