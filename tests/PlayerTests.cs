// The program's start: the player's startup scene, run in-process against the server replacement,
// connects, chooses the site's only environment and builds its assets. The player's process ends at quit.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests : SiteTest
{
    [Fact]
    public void StartupSceneBuildsTheSampleSite()
    {
        StartClient("ardi-admin");
        GameObject Base = null;
        // Finding the base is not enough: five assets and an active first child must also be there
        // before the names are checked, otherwise the check could see a half-built site.
        Assert.True(RunUntil(() => (Base = GameObject.Find("Dynamic Object Base")) != null
            && Base.GetComponentsInChildren<Identity>().Length >= 5 && Base.transform.GetChild(0).gameObject.activeSelf, 20),
            "site not built");
        Identity[] ids = Base.GetComponentsInChildren<Identity>();
        // Distinct and OrderBy make the check independent of how many Identity components share a
        // name and of build order.
        Assert.Equal(new[] { "Level Sensor LT-1", "Motor M-1", "Pump P-1", "Tank A", "Tank B" },
            ids.Select(i => i.Name).Distinct().OrderBy(n => n).ToArray());
        // the motor is built under its parent asset, at the server's position
        Identity motor = ids.First(i => i.Name == "Motor M-1");
        Assert.Equal("Pump P-1", motor.transform.parent.GetComponent<Identity>().Name);
    }

    [Fact]
    public void QuitEndsThePlayerWhileAScriptsThreadRuns()
    {
        // Collaboration's client thread retries its connection for ever (no service here); quit ends the process all the same
        string dir = Path.Combine(Path.GetTempPath(), "ardi-quit-" + Guid.NewGuid().ToString("N")), commands = Path.Combine(dir, "commands.txt");
        Directory.CreateDirectory(dir);
        File.WriteAllLines(commands, new[] { "add DataCore Collaboration", "set DataCore Collaboration.Address 127.0.0.1", "frames 3", "quit" });
        // The player runs as a separate process because only a real process exit shows that quit
        // ends it while a script's thread is still running.
        ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "player.dll") + "\" --commands \"" + commands + "\"")
            { RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["UNITY_PLAYERPREFS"] = Path.Combine(dir, "PlayerPrefs.txt");
        using (Process player = Process.Start(start))
        {
            // Both redirected streams are read and discarded so the player never blocks on a full
            // output pipe.
            player.OutputDataReceived += (o, e) => { }; player.ErrorDataReceived += (o, e) => { };
            player.BeginOutputReadLine(); player.BeginErrorReadLine();
            bool ended = player.WaitForExit(60000);
            // On timeout the whole process tree is killed before the assert fails, so no player
            // outlives the test.
            if (!ended) player.Kill(true);
            Assert.True(ended, "the player still runs after quit");
        }
        // A directory that cannot be deleted must not fail the test.
        try { Directory.Delete(dir, true); } catch { }
    }
}
