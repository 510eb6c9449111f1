// Replacement for the ARDI server: /api/gethistorybulk computed from the site's history samples (reply lines "epochSecs,column,value")
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace ArdiServer
{
    public static class History
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        class Sample { public DateTime T; public string V; public double N; public bool IsNum; }

        // points = codes joined by '_'; start/end "yyyy-MM-dd HH:mm:ss" UTC; function interp|continue (value at each step)
        // or avg|min|max|aggregator (=avg) over each step; grain > 0 = step in seconds, grain < 0 = range split in -grain steps
        // (-1 = one value for the whole range); no grain = 1 second.
        public static string Bulk(SiteData site, SiteServer.Request q)
        {
            string[] codes = (q["points"] ?? "").Split('_');
            DateTime start = Parse(q["start"]), end = Parse(q["end"]);
            if (end < start) end = start;
            string fn = (q["function"] ?? "interp").ToLowerInvariant();
            int grain;
            if (!int.TryParse(q["grain"] ?? "1", NumberStyles.Integer, Inv, out grain) || grain == 0) grain = 1;
            double span = (end - start).TotalSeconds;
            double step = grain > 0 ? grain : span / -grain;
            if (step <= 0 || span / step > 5000) step = Math.Max(span / 5000, 1);
            bool single = grain == -1 || span == 0;
            StringBuilder sb = new StringBuilder();
            for (int col = 0; col < codes.Length; col++)
            {
                XmlElement h = site.One("history[@code='" + codes[col].Replace("'", "") + "']");
                if (h == null) continue;
                List<Sample> s = h.SelectNodes("s").Cast<XmlElement>().Select(e =>
                {
                    Sample x = new Sample { T = Parse(e.GetAttribute("t")), V = e.GetAttribute("v") };
                    x.IsNum = double.TryParse(x.V, NumberStyles.Float, Inv, out x.N);
                    return x;
                }).OrderBy(x => x.T).ToList();
                bool linear = codes[col].EndsWith(":measurement") && s.All(x => x.IsNum);
                bool point = fn == "interp" || fn == "continue";
                for (double o = 0; o <= span && (point || o < span || o == 0); o += step)
                {
                    DateTime t0 = start.AddSeconds(o), t1 = single ? end : start.AddSeconds(Math.Min(o + step, span));
                    string v;
                    if (point) v = At(s, t0, linear);
                    else
                    {
                        List<double> vals = s.Where(x => x.T > t0 && x.T <= t1 && x.IsNum).Select(x => x.N).ToList();
                        double a;
                        if (double.TryParse(At(s, t0, linear), NumberStyles.Float, Inv, out a)) vals.Insert(0, a);
                        v = vals.Count == 0 ? null : (fn == "min" ? vals.Min() : fn == "max" ? vals.Max() : vals.Average()).ToString("0.######", Inv);
                    }
                    if (v != null) sb.Append((long)(t0 - Epoch).TotalSeconds).Append(',').Append(col).Append(',').Append(v).Append('\n');
                    if (single) break;
                }
            }
            return sb.ToString();
        }

        static DateTime Parse(string s)
        {
            DateTime d;
            return DateTime.TryParse(s ?? "", Inv, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d) ? d : Epoch;
        }

        // Value at t: linear between samples for numeric measurements, else the last sample at or before t; none before the first.
        static string At(List<Sample> s, DateTime t, bool linear)
        {
            int i = s.FindLastIndex(x => x.T <= t);
            if (i < 0) return null;
            if (!linear || i == s.Count - 1 || s[i].T == t) return s[i].V;
            double f = (t - s[i].T).TotalSeconds / (s[i + 1].T - s[i].T).TotalSeconds;
            return (s[i].N + (s[i + 1].N - s[i].N) * f).ToString("0.######", Inv);
        }
    }
}
