// Shared by the tests that run the program against the ARDI server replacement: the server in-process on a
// copy of the sample site, PlayerPrefs in a temporary file, and frames run until a condition holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class SiteTest : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets its own server, folder
    /// and log.
    /// </summary>
    protected readonly ArdiServer.SiteServer server = new ArdiServer.SiteServer();
    readonly string dir = Path.Combine(Path.GetTempPath(), "ardi-sitetest-" + Guid.NewGuid().ToString("N"));
    protected readonly List<string> log = new List<string>();
    /// <summary>
    /// The previous value is captured at construction and restored in Dispose.
    /// </summary>
    readonly string oldPrefs = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");

    public SiteTest()
    {
        // The server saves live changes into its site folder and the client its server name into PlayerPrefs: use copies.
        string site = Path.Combine(dir, "site");
        CopyDir(Path.Combine(RepoRoot(), "stubs", "ArdiServer", "site"), site);
        // The variable is set before DeleteAll, so the delete clears the temporary file.
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(dir, "PlayerPrefs.txt"));
        PlayerPrefs.DeleteAll();
        // Tests read the port from server.Port rather than assuming one.
        server.Start(0, site);
        // Engine state and the static cores are reset so that objects from a previous test are not
        // reused.
        EngineHost.Reset();
        DataCore.Core = null;
        InterScene.Core = null;
        Application.logMessageReceived += OnLog;
    }

    public void Dispose()
    {
        // The handler is removed first, so teardown messages do not reach the list and the static
        // event no longer holds this instance.
        Application.logMessageReceived -= OnLog;
        EngineHost.Reset();
        DataCore.Core = null;
        InterScene.Core = null;
        server.Stop();
        PlayerPrefs.DeleteAll();   // the stored server name would connect the next test's scene
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", oldPrefs);
        // Deleting the folder is best effort; a locked file does not fail the test.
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
    protected static bool RunUntil(Func<bool> done, double seconds = 10)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        do   // at least one frame, however busy the machine
        {
            EngineHost.Step(1f / 30f);
            if (done()) return true;
            // Sleeping gives background HTTP real time to complete between frames.
            Thread.Sleep(10);
        } while (DateTime.UtcNow < end);
        // The condition is checked once more after the deadline, so a final result is not missed.
        return done();
    }

    // Starts the program and waits for the sample site under "Dynamic Object Base" and the START script's framing.
    protected GameObject Built()
    {
        StartClient("ardi-admin");
        GameObject Base = null;
        Assert.True(RunUntil(() => (Base = GameObject.Find("Dynamic Object Base")) != null
            && Base.GetComponentsInChildren<Identity>().Length >= 5 && Base.transform.GetChild(0).gameObject.activeSelf, 20), "site not built");
        // The result is ignored: framing is waited for but not required.
        RunUntil(StartScriptFramed, 10);
        return Base;
    }

    // adds effects to an asset of the site copy before the client builds it
    protected void Effects(string asset, string xml)
    {
        // The fragment comes from the asset's own document, which is required to append it there;
        // the XML may hold several elements.
        System.Xml.XmlDocumentFragment f = server.Site.Asset(asset).OwnerDocument.CreateDocumentFragment();
        f.InnerXml = xml;
        server.Site.Asset(asset).SelectSingleNode("effects").AppendChild(f);
    }

    /// <summary>
    /// Inactive objects are searched too.
    /// </summary>
    protected static GameObject Asset(GameObject Base, string name) => Base.GetComponentsInChildren<Identity>(true).First(i => i.Name == name).gameObject;

    // The site's START script has framed the camera: its move's "Transition Finished" follows the script's content.
    protected bool StartScriptFramed()
    {
        lock (log)
        {
            int script = log.FindIndex(l => l.StartsWith("Script Content"));
            // Any "Transition Finished" after the first "Script Content" counts.
            return script >= 0 && log.FindLastIndex(l => l.StartsWith("Transition Finished")) > script;
        }
    }

    // Starts the program the way the player does: the server details in InterScene, then the startup scene.
    protected ARDIServer StartClient(string password)
    {
        Program.Start("127.0.0.1:" + server.Port, "admin", password);
        return DataCore.GetCore().GetComponent<ARDIServer>();
    }
}
