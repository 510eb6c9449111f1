// Server connection and live data (issue 5), through the client's own code as the program runs it:
// the ARDI server replacement in-process, Program.Start builds the startup scene with the server details
// in InterScene, and frames run until ARDIServer / DynamicServerSource get there (bounded waits).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using UnityEngine;
using Xunit;

public class ServerTests : IDisposable
{
    readonly ArdiServer.SiteServer server = new ArdiServer.SiteServer();
    readonly string dir = Path.Combine(Path.GetTempPath(), "ardi-servertests-" + Guid.NewGuid().ToString("N"));
    readonly List<string> log = new List<string>();
    readonly string oldPrefs = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");

    public ServerTests()
    {
        // The server saves live changes into its site folder and the client its server name into PlayerPrefs: use copies.
        string site = Path.Combine(dir, "site");
        CopyDir(Path.Combine(RepoRoot(), "stubs", "ArdiServer", "site"), site);
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(dir, "PlayerPrefs.txt"));
        server.Start(0, site);
        EngineHost.Reset();
        DataCore.Core = null;
        InterScene.Core = null;
        Application.logMessageReceived += OnLog;
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        EngineHost.Reset();
        DataCore.Core = null;
        InterScene.Core = null;
        server.Stop();
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", oldPrefs);
        try { Directory.Delete(dir, true); } catch { }
    }

    void OnLog(string text, string stack, LogType type) { lock (log) log.Add(text); }

    static string RepoRoot()
    {
        string d = AppContext.BaseDirectory;
        while (d != null && !File.Exists(Path.Combine(d, "Assembly-CSharp.csproj"))) d = Path.GetDirectoryName(d);
        return d ?? throw new Exception("repository root not found");
    }

    static void CopyDir(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
        foreach (string d in Directory.GetDirectories(from)) CopyDir(d, Path.Combine(to, Path.GetFileName(d)));
    }

    // Runs frames (with real time between them so HTTP completes) until the condition holds or the time is up.
    static bool RunUntil(Func<bool> done, double seconds = 10)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < end)
        {
            EngineHost.Step(1f / 30f);
            if (done()) return true;
            Thread.Sleep(10);
        }
        return done();
    }

    ARDIServer StartClient(string password)
    {
        Program.Start("127.0.0.1:" + server.Port, "admin", password);
        ARDIServer srv = DataCore.GetCore().GetComponent<ARDIServer>();
        Assert.NotNull(srv);
        // Inspector gap: DynamicServerSource.Heartbeat is a scene reference (UI Image) that Update dereferences
        // first thing each frame; left null, DSS never finds its ARDIServer and Clear() (from a reload) throws.
        DynamicServerSource dss = DataCore.GetCore().GetComponent<DynamicServerSource>();
        if (dss.Heartbeat == null) dss.Heartbeat = new GameObject("Heartbeat").AddComponent<UnityEngine.UI.Image>();
        // The site builder (OptimisedEnvBuild.Update) reloads the scene whenever ARDIServer.WebServerURL changes,
        // and every connect changes it ("127.0.0.1" -> "127.0.0.1:PORT"); the reloaded scene connects again, so it
        // reloads without end (or, when its ReloadAround stops at the unset UIPlayList, clears DynamicServerSource
        // every frame). These tests are about the connection and live data, so they run without it.
        DataCore.GetCore().GetComponent<OptimisedEnvBuild>().enabled = false;
        return srv;
    }

    ARDIServer Connected()
    {
        ARDIServer srv = StartClient("ardi-admin");
        Assert.True(RunUntil(() => srv.LoggedIn && srv.ARDIProperties.Count > 0),
            "not logged in with configuration: status " + srv.Connection + ", logged in " + srv.LoggedIn);
        return srv;
    }

    [Fact]
    public void ConnectsLogsInAndReadsConfiguration()
    {
        ARDIServer srv = Connected();
        Assert.Equal(ARDIServer.ConnectionStatus.connected, srv.Connection);
        Assert.True(srv.Connected);
        Assert.True(srv.IsAdmin);
        Assert.False(string.IsNullOrEmpty(srv.AuthCode));
        Assert.Equal("Sample Plant", srv.FriendlyName);
        Assert.Equal(server.LivePort, srv.SubscriptionPortNumber);
        Assert.Equal("127.0.0.1", srv.SubscriptionHostName);
        // property and relationship types from /api/getconfiguration
        Assert.Equal("MEASUREMENT", srv.GetPropertyFromName("Temperature").Type);
        Assert.Equal(2, srv.GetPropertyFromName("Running").ID);
        Assert.Equal("Feeds", srv.GetRelationshipFromName("Pipe").Downstream);
    }

    [Fact]
    public void LiveValueChangedOnServerReachesSharedProperty()
    {
        Connected();
        DynamicServerSource dss = DataCore.GetCore().GetComponent<DynamicServerSource>();

        SharedProperty temp = new GameObject("Tank A").AddComponent<SharedProperty>();
        temp.Name = "Temperature";
        dss.AddData(temp, "2:1:measurement");
        Assert.True(RunUntil(() => temp.Value == "42.5"), "first value not received: '" + temp.Value + "', DSS status " + dss.Stat);
        Assert.True(dss.Subscribed);

        using (HttpClient http = new HttpClient())
            Assert.Equal("OK", http.GetStringAsync("http://127.0.0.1:" + server.Port + "/test/set?code=2:1:measurement&value=77.25").Result);
        int frames = 0;   // frames taken to see the change (the update poll runs about twice a second)
        Assert.True(RunUntil(() => { frames++; return temp.Value == "77.25"; }, 5), "changed value not received after " + frames + " frames: '" + temp.Value + "'");
        Assert.Equal(77.25f, temp.AsFloat);
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        ARDIServer srv = StartClient("wrong-password");
        bool refused() { lock (log) return log.Contains("Authentication Failed"); }
        Assert.True(RunUntil(refused), "no refusal; status " + srv.Connection);
        RunUntil(() => false, 0.5);   // let anything that would follow a login run
        Assert.False(srv.LoggedIn);
        Assert.Equal("", srv.AuthCode);
        Assert.False(srv.IsAdmin);
        Assert.Empty(srv.ARDIProperties);   // configuration is read only after a login
        // the server does not require a login, so the connection itself stands (ARDIServer's own rule)
        Assert.Equal(ARDIServer.ConnectionStatus.connected, srv.Connection);
    }
}
