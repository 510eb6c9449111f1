// Alerts against the server replacement: the site's alert (/api/getenvalerts, "High Temperature" on Tank A)
// turned by the builder into a DigitalAlarmResponse that raises and clears an alarm as the server's alert state changes.
using System.Linq;
using UnityEngine;
using Xunit;

public class AlertSiteTests : SiteTest
{
    [Fact]
    public void ServerAlertRaisesAndClearsAnAlarm()
    {
        StartClient("ardi-admin");
        Assert.True(RunUntil(() => Object.FindObjectsOfType<DigitalAlarmResponse>().Length > 0, 25), "alert not built");
        var am = DataCore.GetCore().GetComponent<AlarmManager>();
        // The wait runs the full two seconds, because the condition never holds. That gives the
        // subscription time to report state 0 before the test checks that no alarm was raised.
        RunUntil(() => false, 2);   // subscribed, state 0: no alarm
        Assert.Empty(am.CurrentAlarms);

        Assert.True(server.Site.SetLive("2:-1:1", "1"));
        Assert.True(RunUntil(() => am.CurrentAlarms.Count == 1, 10), "alarm not raised");
        AlarmDetail a = am.CurrentAlarms[0];
        // The alarm name is the alert name and the asset name joined by " on ".
        Assert.Equal("High Temperature on Tank A", a.Name);
        Assert.Equal("Tank A", a.Origin.GetComponent<Identity>().Name);

        Assert.True(server.Site.SetLive("2:-1:1", "0"));
        Assert.True(RunUntil(() => am.CurrentAlarms.Count == 0, 10), "alarm not cleared");
    }
}
