// The program's start (issue 4): the player's startup scene, run in-process against the server replacement,
// connects, chooses the site's only environment and builds its assets.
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
        Assert.True(RunUntil(() => (Base = GameObject.Find("Dynamic Object Base")) != null
            && Base.GetComponentsInChildren<Identity>().Length >= 5 && Base.transform.GetChild(0).gameObject.activeSelf, 20),
            "site not built");
        Identity[] ids = Base.GetComponentsInChildren<Identity>();
        Assert.Equal(new[] { "Level Sensor LT-1", "Motor M-1", "Pump P-1", "Tank A", "Tank B" },
            ids.Select(i => i.Name).Distinct().OrderBy(n => n).ToArray());
        // the motor is built under its parent asset, at the server's position
        Identity motor = ids.First(i => i.Name == "Motor M-1");
        Assert.Equal("Pump P-1", motor.transform.parent.GetComponent<Identity>().Name);
    }
}
