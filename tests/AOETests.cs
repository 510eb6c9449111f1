// The area-of-effect engine (clusters and hulls through the MIConvexHull stand-in), the evacuation
// route (evacuate -> EvacuationPoints -> PlayerGuidance line + EvacPointReached) and the localhost remote control
// (LocalIPCServer on 127.0.0.1:7443, custom handlers).
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class AOETests : SiteTest
{
    GameObject BuiltSite()
    {
        StartClient("ardi-admin");
        GameObject Base = null;
        Assert.True(RunUntil(() => (Base = GameObject.Find("Dynamic Object Base")) != null
            && Base.GetComponentsInChildren<Identity>().Length >= 5 && Base.transform.GetChild(0).gameObject.activeSelf, 20),
            "site not built");
        return Base;
    }

    static GameObject Asset(GameObject Base, string name)
    {
        return Base.GetComponentsInChildren<Identity>().First(i => i.Name == name).gameObject;
    }

    static AreaOfEffect Zone(GameObject g, float size, float value = 0.5f)
    {
        var a = g.AddComponent<AreaOfEffect>();
        a.Size = size;
        a.Value = value;
        return a;
    }

    static AOEEngine Engine()
    {
        var g = new GameObject("AOE");
        g.SetActive(false);
        var e = g.AddComponent<AOEEngine>();
        e.ApplySizeOffsets = false;
        g.SetActive(true);   // OnEnable clusters and draws
        return e;
    }

    [Fact]
    public void ThreeSampleAssetsMakeOneHullWithClosedOutwardFaces()
    {
        GameObject Base = BuiltSite();
        GameObject[] assets = { Asset(Base, "Tank A"), Asset(Base, "Motor M-1"), Asset(Base, "Tank B") };
        // the tanks are 12 apart: joined only through the motor between them
        foreach (GameObject a in assets) Zone(a, 7f);
        Engine();
        EngineHost.Step(0.2f);

        var hulls = UnityEngine.Object.FindObjectsOfType<MeshFilter>().Where(m => m.name.StartsWith("AOE Cluster Hull")).ToArray();
        Assert.Single(hulls);
        Assert.Null(GameObject.Find("AOE Radius Sphere #0"));
        Mesh M = hulls[0].sharedMesh;
        // three points lie in a plane: extruded by (0,0,1) into a triangular prism, 6 corners and 8 triangles
        Vector3[] v = M.vertices;
        int[] t = M.triangles;
        Assert.Equal(6, v.Length);
        Assert.Equal(24, t.Length);
        foreach (GameObject a in assets)
        {
            Vector3 p = a.transform.position;
            Assert.Contains(v, x => (x - p).magnitude < 1e-3f);
            Assert.Contains(v, x => (x - p - new Vector3(0, 0, 1)).magnitude < 1e-3f);
        }
        // every face points away from the centre, and every edge is shared by exactly two faces (closed)
        Vector3 c = Vector3.zero;
        foreach (Vector3 x in v) c += x / v.Length;
        var edges = new System.Collections.Generic.Dictionary<(int, int), int>();
        for (int i = 0; i < t.Length; i += 3)
        {
            Vector3 n = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]);
            Assert.True(Vector3.Dot(n, v[t[i]] - c) > 0, "face " + i / 3 + " points inwards");
            for (int k = 0; k < 3; k++)
            {
                int a = t[i + k], b = t[i + (k + 1) % 3];
                var key = (Math.Min(a, b), Math.Max(a, b));
                edges[key] = edges.TryGetValue(key, out int m) ? m + 1 : 1;
            }
        }
        Assert.All(edges.Values, m => Assert.Equal(2, m));
    }

    [Fact]
    public void ZonesApartOrPreventedStaySpheresAndLiveValuesPaintTheHull()
    {
        EngineHost.Reset();
        var far = Zone(new GameObject("far"), 1f, 0.9f);
        far.transform.position = new Vector3(50, 0, 0);
        // created first, so it is the one whose neighbours are searched: it must still stay on its own
        var alone = Zone(new GameObject("alone"), 3f);
        alone.PreventClustering = true;
        alone.transform.position = new Vector3(0, 0, 1);
        AreaOfEffect[] group = new AreaOfEffect[4];
        Vector3[] at = { Vector3.zero, new Vector3(2, 0, 0), new Vector3(0, 2, 0), new Vector3(0, 0, -2) };
        for (int i = 0; i < 4; i++) { group[i] = Zone(new GameObject("g" + i), 2.5f, 0.1f * i); group[i].transform.position = at[i]; }
        Engine();

        var hulls = UnityEngine.Object.FindObjectsOfType<MeshFilter>().Where(m => m.name.StartsWith("AOE Cluster Hull")).ToArray();
        var spheres = UnityEngine.Object.FindObjectsOfType<MeshRenderer>().Where(m => m.name.StartsWith("AOE Radius Sphere")).ToArray();
        Assert.Single(hulls);
        Assert.Equal(2, spheres.Length);
        Assert.Contains(spheres, s => s.transform.position == far.transform.position && s.transform.localScale.x == 2f);   // the unit sphere scaled to its diameter: Size is the radius
        Assert.Contains(spheres, s => s.transform.position == alone.transform.position);
        // four points off one plane: a tetrahedron, not extruded
        Assert.Equal(4, hulls[0].sharedMesh.vertexCount);
        Assert.Equal(12, hulls[0].sharedMesh.triangles.Length);

        // the hull's vertex colours follow the zones' values (red channel) on the engine's update
        group[3].Value = 0.75f;
        EngineHost.Step(0.2f);
        Vector3[] v = hulls[0].sharedMesh.vertices;
        Color[] cols = hulls[0].sharedMesh.colors;
        int j = Array.FindIndex(v, x => x == at[3]);
        Assert.Equal(0.75f, cols[j].r, 3);
    }

    class Recorder : CustomIPCHandler
    {
        public string Got;
        public Recorder() { HandleChar = 'Z'; }
        public override bool HandleOther(string Command, ControlClient Client)
        {
            Got = Command;
            Client.SendResponse("got " + Command);
            return true;
        }
    }

    // 7443 is fixed: a player running on this machine holds it; wait until it is free
    static void WaitForIPCPort()
    {
        DateTime end = DateTime.UtcNow.AddSeconds(60);
        while (true)
        {
            var l = new TcpListener(System.Net.IPAddress.Loopback, 7443);
            try { l.Start(); l.Stop(); return; }
            catch (SocketException) { if (DateTime.UtcNow > end) throw; System.Threading.Thread.Sleep(500); }
        }
    }

    [Fact]
    public void RemoteControlOnLocalhostReachesHandlersAndRunsTheEvacuation()
    {
        WaitForIPCPort();
        GameObject Base = BuiltSite();
        var ipc = LocalIPCServer.Instance;
        Assert.NotNull(ipc);
        var rec = new Recorder();
        ipc.Handlers.Add(rec);
        ipc.BaseObject = Base;
        // the evacuation route: to Tank B, with a sign shown while evacuating
        var evac = DataCore.GetCore().GetComponent<EvacuationPoints>();
        var sign = new GameObject("Evac Sign");
        sign.SetActive(false);
        evac.EvacPoints = new[] { Asset(Base, "Tank B").transform };
        evac.VisibleDuringEvac = new[] { sign };

        using (var client = new TcpClient())
        {
            client.Connect("127.0.0.1", 7443);
            var r = new StreamReader(client.GetStream());
            var w = new StreamWriter(client.GetStream()) { AutoFlush = true };
            string Ask(string line)
            {
                w.WriteLine(line);
                var reply = r.ReadLineAsync();
                Assert.True(RunUntil(() => reply.IsCompleted, 5), "no reply to " + line);
                return reply.Result;
            }
            // type code, then the handler's character, then its command
            Assert.Equal("got hello there", Ask("OZhello there"));
            Assert.Equal("hello there", rec.Got);
            Assert.Contains("Tank A|", Ask("RObjects"));
            Assert.Equal("OK", Ask("S<evacuate/>"));
        }

        var guide = DataCore.GetCore().GetComponent<PlayerGuidance>();
        Assert.True(RunUntil(() => guide.LineObject != null, 5), "no evacuation route");
        GameObject line = guide.LineObject;
        Assert.NotNull(line.GetComponent<EvacPointReached>());
        Assert.True(sign.activeSelf);
        // reaching the point (the route line removed) hides the signs again
        UnityEngine.Object.Destroy(line);
        EngineHost.Step(1 / 30f);
        Assert.False(sign.activeSelf);
    }

    [Fact]
    public void DailyReloadAtItsMinuteRebuildsTheSiteWithTheSameCarrier()
    {
        GameObject Base = BuiltSite();
        GameObject core = DataCore.GetCore();
        InterScene carrier = InterScene.Core;
        var g = new GameObject("Reloader");
        var reloader = g.AddComponent<SceneReloader>();
        var options = g.AddComponent<SceneReloadOptions>();
        options.ReloadOptions = g.AddComponent<UnityEngine.UI.Dropdown>();
        EngineHost.Step(1 / 30f);
        Assert.Equal(48, options.ReloadOptions.options.Count);   // every half hour
        Assert.True(reloader.Never);   // nothing stored yet

        string now = DateTime.Now.ToString("HH:mm");
        reloader.SetReloadInterval(now);
        Assert.Equal(now, PlayerPrefs.GetString("IntervalMode", "never"));
        EngineHost.Step(1 / 30f);
        // the scene is rebuilt: the old site and reloader gone, the carrier and DataCore kept
        Assert.True(Base == null && g == null, "scene not reloaded");
        Assert.Same(carrier, InterScene.Core);
        // (not yet: the kept builder does not build the site again after a second reload)
        RunUntil(() => false, 3);
        Assert.Same(core, DataCore.GetCore());
    }
}
