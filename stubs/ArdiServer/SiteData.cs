// Replacement for the ARDI server: the site database (site.xml in the site folder), re-read when the file changes, saved on writes
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Xml;

namespace ArdiServer
{
    public class SiteData
    {
        public readonly string Dir, File;
        public XmlDocument Doc;
        DateTime stamp;

        public SiteData(string dir)
        {
            Dir = Path.GetFullPath(dir);
            File = Path.Combine(Dir, "site.xml");
            Load();
        }

        public XmlElement Root { get { return Doc.DocumentElement; } }

        void Load()
        {
            XmlDocument d = new XmlDocument();
            d.Load(File);
            Doc = d;
            stamp = System.IO.File.GetLastWriteTimeUtc(File);
        }

        public void ReloadIfChanged()
        {
            if (System.IO.File.GetLastWriteTimeUtc(File) != stamp) Load();
        }

        public void Save()
        {
            using (var w = new System.IO.StreamWriter(File, false, new System.Text.UTF8Encoding(false))) Doc.Save(w);
            stamp = System.IO.File.GetLastWriteTimeUtc(File);
        }

        public string MediaPath(string rel)
        {
            string p = Path.GetFullPath(Path.Combine(Dir, "media", rel.TrimStart('/')));
            return p.StartsWith(Dir) && System.IO.File.Exists(p) ? p : null;
        }

        public IEnumerable<XmlElement> All(string xpath)
        {
            foreach (XmlNode n in Root.SelectNodes(xpath)) yield return (XmlElement)n;
        }

        public XmlElement One(string xpath) { return Root.SelectSingleNode(xpath) as XmlElement; }

        public XmlElement Asset(string id) { return id == null ? null : One("assets/asset[@id='" + id.Replace("'", "") + "']"); }
        public XmlElement PropType(string id) { return One("propertytypes/property[@id='" + id + "']"); }
        public XmlElement PropTypeByName(string name) { foreach (XmlElement p in All("propertytypes/property")) if (p.GetAttribute("name") == name) return p; return null; }

        public string Parent(XmlElement a) { return a.GetAttribute("parent"); }

        // The environment holding an asset: itself or the nearest ancestor with an <environment> child.
        public XmlElement EnvOf(string id)
        {
            XmlElement a = Asset(id);
            for (int guard = 0; a != null && guard < 100; guard++)
            {
                if (a["environment"] != null) return a;
                a = Asset(Parent(a));
            }
            return null;
        }

        public List<XmlElement> Under(string id)
        {
            List<XmlElement> r = new List<XmlElement>();
            foreach (XmlElement a in All("assets/asset"))
                for (XmlElement p = Asset(Parent(a)); p != null; p = Asset(Parent(p)))
                    if (p.GetAttribute("id") == id) { r.Add(a); break; }
            return r;
        }

        // Live codes: "asset:property:kind" -> <value property kind=live>, "asset:-1:alertid" -> alert state.
        XmlElement LiveNode(string code, out string attr)
        {
            attr = "value";
            string[] c = code.Split(':');
            if (c.Length != 3) return null;
            if (c[1] == "-1") { attr = "state"; return One("alerts/alert[@id='" + c[2] + "' and @asset='" + c[0] + "']"); }
            XmlElement a = Asset(c[0]);
            if (a == null) return null;
            foreach (XmlElement v in a.SelectNodes("value"))
                if (v.GetAttribute("property") == c[1] && v.GetAttribute("live") == c[2]) return v;
            return null;
        }

        public string GetLive(string code) { string at; XmlElement n = LiveNode(code, out at); return n?.GetAttribute(at); }

        public bool SetLive(string code, string value)
        {
            string at; XmlElement n = LiveNode(code, out at);
            if (n == null) return false;
            n.SetAttribute(at, value);
            return true;
        }
    }

    static class X
    {
        public static string E(string s) { return SecurityElement.Escape(s ?? ""); }
        public static string A(string name, string value) { return " " + name + "=\"" + E(value) + "\""; }
        public static string Opt(XmlElement e, string attr, string outName = null)
        {
            return e.HasAttribute(attr) ? A(outName ?? attr, e.GetAttribute(attr)) : "";
        }
        public static string El(string name, string text) { return "<" + name + ">" + E(text) + "</" + name + ">"; }
    }
}
