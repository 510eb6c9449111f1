// Server connection and live data, through the client's own code as the program runs it.
using System;
using System.Net.Http;
using UnityEngine;
using Xunit;

public class ServerTests : SiteTest
{
    ARDIServer Connected()
    {
        ARDIServer srv = StartClient("ardi-admin");
        // Logging in alone is not enough here: the configuration is read only after the login, so
        // the test also waits for properties.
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
        // the server is named in the server browser's recent list (ARDIServer.Browser)
        Assert.Equal("127.0.0.1:" + server.Port + "|Sample Plant", PlayerPrefs.GetString("AddressList0"));
    }

    [Fact]
    public void StatusPropertyModeHasTheSiteStateNamesAndColours()
    {
        Connected();
        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        DisplayModeInfo running = null;
        Assert.True(RunUntil(() => (running = Array.Find(DMB.DisplayModes, m => m.Name == "Running")) != null, 20), "no Running mode");
        ColourLookupTable states = running.ColourLookup;   // what the legend shows: off "Stopped" #808080, on "Running" #00C000
        // Get maps a state number to a colour, and m_Names is looked up by that colour.
        Assert.Equal(new[] { "Stopped", "Running" }, new[] { states.m_Names[states.Get(0)], states.m_Names[states.Get(1)] });
        Assert.Equal(new Color(128 / 255f, 128 / 255f, 128 / 255f), states.Get(0));
        Assert.Equal(new Color(0, 192 / 255f, 0), states.Get(1));
    }

    [Fact]
    public void LiveValueChangedOnServerReachesSharedProperty()
    {
        Connected();
        // the builder binds Tank A's Temperature to its live code and DynamicServerSource subscribes to it
        SharedProperty temp = null;
        // temp is set inside the condition so the failure message can show the last value; it may
        // still be null at that point.
        Assert.True(RunUntil(() => (temp = InteractionSystem.GetProp("Tank A.Temperature")) != null && temp.Value == "42.5", 20),
            "Tank A.Temperature not bound to its live value: '" + temp?.Value + "'");
        using (HttpClient http = new HttpClient())
            Assert.Equal("OK", http.GetStringAsync("http://127.0.0.1:" + server.Port + "/test/set?code=2:1:measurement&value=77.25").Result);
        Assert.True(RunUntil(() => temp.Value == "77.25", 5), "changed value not received: '" + temp.Value + "'");
        // 77.25 is exact in binary floating point, so an exact comparison holds.
        Assert.Equal(77.25f, temp.AsFloat);
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        ARDIServer srv = StartClient("wrong-password");
        // log is filled by the log callback, so it is read under the same lock.
        bool refused() { lock (log) return log.Contains("Authentication Failed"); }
        Assert.True(RunUntil(refused), "no refusal; status " + srv.Connection);
        // A condition that is never true makes this a plain half-second wait that keeps frames
        // running.
        RunUntil(() => false, 0.5);   // let anything that would follow a login run
        Assert.False(srv.LoggedIn);
        Assert.Equal("", srv.AuthCode);
        Assert.False(srv.IsAdmin);
        Assert.Empty(srv.ARDIProperties);   // configuration is read only after a login
        // the server does not require a login, so the connection itself stands (ARDIServer's own rule)
        Assert.Equal(ARDIServer.ConnectionStatus.connected, srv.Connection);
    }
}
