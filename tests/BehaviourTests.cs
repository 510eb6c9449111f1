// Dynamic behaviours (issue 9): the builder turns each asset's <effects> into DynamicX behaviours (OptimisedEnvBuild
// ApplyBehaviours -> Apply()); their responses follow the live values the server pushes.
using System.Linq;
using UnityEngine;
using Xunit;

public class BehaviourTests : SiteTest
{
    GameObject Asset(string path) { return GameObject.Find("Dynamic Object Base/" + path); }

    void BuildSite()
    {
        StartClient("ardi-admin");
        Assert.True(RunUntil(() => Asset("Tank B") != null && GameObject.Find("Tank B Property Text") != null
            && Asset("Pump P-1").GetComponent<scriptedspin>() != null && Asset("Pump P-1/Motor M-1").GetComponent<PivotResponse>() != null, 25),
            "site not built with its behaviours");
        RunUntil(() => false, 1);   // bindings resolve and the first live values arrive
    }

    void Set(string code, string value)
    {
        Assert.True(server.Site.SetLive(code, value), code);
    }

    [Fact]
    public void EachFamilyFollowsItsLiveValue()
    {
        BuildSite();
        GameObject tankA = Asset("Tank A"), pump = Asset("Pump P-1"), motor = Asset("Pump P-1/Motor M-1"), tankB = Asset("Tank B");
        GameObject sensor = tankA.GetComponentsInChildren<Identity>().First(i => i.Name == "Level Sensor LT-1").gameObject;
        TextMesh text = GameObject.Find("Tank B Property Text").GetComponentInChildren<TextMesh>();

        // before: Tint, Vibrate, Visibility off (their enable conditions fail); Spin on (Running = 1); Pivot at Temperature 55; text "Auto"
        Assert.False(tankA.GetComponent<TintResponse>().enabled);
        Assert.False(tankA.GetComponent<VibrateResponse>().enabled);
        Assert.False(sensor.GetComponent<InvisibleResponse>().enabled);
        Assert.True(pump.GetComponent<scriptedspin>().enabled);
        Assert.Equal(55f, motor.GetComponent<PivotResponse>().amount);
        Assert.Equal(30f, tankB.GetComponent<AnalogueTintResponse>().Value);
        Assert.Equal("Auto", text.text);
        Quaternion pumpTurn = pump.transform.rotation;
        RunUntil(() => false, 0.3);
        Assert.NotEqual(pumpTurn, pump.transform.rotation);   // spinning

        // Tint and Vibrate on Tank A: Level > 90
        Set("2:4:measurement", "95");
        Set("3:2:state", "0");          // Spin stops
        Set("4:1:measurement", "10");   // Pivot follows Temperature
        Set("5:4:measurement", "90");   // AnalogueTint follows Level
        Set("5:3:text", "Manual");      // Text
        Set("6:4:measurement", "95");   // Visibility: hidden while Level > 90
        Assert.True(RunUntil(() => text.text == "Manual" && motor.GetComponent<PivotResponse>().amount == 10f
            && tankA.GetComponent<TintResponse>().enabled && sensor.GetComponent<InvisibleResponse>().enabled, 10), "values not applied");
        RunUntil(() => false, 0.5);

        // Tint: the response is on; its colour does not reach the renderer yet (ShaderHistory, see the issue note)
        Assert.True(tankA.GetComponent<VibrateResponse>().enabled);
        Assert.NotEqual(0f, tankA.transform.localEulerAngles.z);                                          // shaken about z
        Assert.False(pump.GetComponent<scriptedspin>().enabled);
        pumpTurn = pump.transform.rotation;
        RunUntil(() => false, 0.3);
        Assert.Equal(pumpTurn, pump.transform.rotation);                                                  // stopped
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 10, 0) * motor.GetComponent<PivotResponse>().Initial,
            motor.transform.localRotation) < 0.01f);                                                      // pivoted by 10 about y
        Assert.Equal(90f, tankB.GetComponent<AnalogueTintResponse>().Value);
        Assert.False(sensor.GetComponent<MeshRenderer>().enabled);                                        // hidden
    }

    [Fact]
    public void MissingPropertyWaitsWithoutThrowing()
    {
        BuildSite();
        GameObject tankB = Asset("Tank B");
        Quaternion before = tankB.transform.localRotation;
        // the builder's own way: a DynamicX with the effect's attributes, then Apply()
        var pivot = new DynamicPivot { gameObject = tankB, amount = "[No Such Property]", axis = "0,0,1" };
        var vibrate = new DynamicVibrate { gameObject = tankB, EnabledValue = "[Also Missing>1]" };
        pivot.Apply();
        vibrate.Apply();
        int errors = log.Count(l => l.Contains("Exception"));
        RunUntil(() => false, 1);

        Assert.False(tankB.GetComponent<VibrateResponse>().enabled);                 // enable condition unresolved: stays off
        Assert.Equal(0f, tankB.GetComponent<PivotResponse>().amount);                // amount waits for the property
        Assert.True(Quaternion.Angle(before, tankB.transform.localRotation) < 0.01f);
        Assert.Equal(errors, log.Count(l => l.Contains("Exception")));

        // the property appearing later binds it (DependLate)
        var sv = tankB.AddComponent<SharedVariable>();
        sv.Name = "No Such Property";
        sv.Value = "30";
        InteractionSystem.ISys.UpdateList();
        Assert.True(RunUntil(() => tankB.GetComponent<PivotResponse>().amount == 30f, 5), "late property not bound");
    }
}
