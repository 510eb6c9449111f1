/*
 * Exercises the alarm list held by the AlarmManager on the core object: ordering by priority,
 * repeated alarms, removal by detail or by name and origin, and the AlarmListChanged flag. It then
 * checks an AlertProperty that compares a property's value with its reference on each set, and
 * raises or clears one alarm named after itself and its asset's Identity.
 */
using UnityEngine;
using Xunit;

// The alarm list (AlarmManager on DataCore) and AlertProperty raising/clearing alarms from a live value.
public class AlarmTests
{
    /// <summary>
    /// Builds a detail with only a name and a priority, and no Origin.
    /// </summary>
    static AlarmDetail Detail(string name, AlarmDetail.AlarmPriority p)
    {
        return new AlarmDetail { Name = name, Priority = p };
    }

    [Fact]
    public void AlarmsAreKeptInPriorityOrderAndRemoved()
    {
        var am = PropertyTests.Core().GetComponent<AlarmManager>();
        var minor = Detail("minor", AlarmDetail.AlarmPriority.ErrorMinor);
        var critical = Detail("critical", AlarmDetail.AlarmPriority.Critical);
        var critical2 = Detail("critical2", AlarmDetail.AlarmPriority.Critical);
        AlarmManager.Alarm(minor);
        AlarmManager.Alarm(critical);
        AlarmManager.AddError("disk", Color.red, false, AlarmDetail.AlarmPriority.ErrorCritical);
        AlarmManager.Alarm(critical2);
        AlarmManager.Alarm(critical);   // already listed
        // The expected order puts Critical before ErrorCritical before ErrorMinor. The two
        // Critical entries keep the order they were raised in, and the repeated Alarm(critical)
        // added no second entry.
        Assert.Equal(new[] { "critical", "critical2", "disk", "minor" }, am.CurrentAlarms.ConvertAll(a => a.Name));
        Assert.True(am.AlarmListChanged);

        AlarmManager.Remove(critical);
        Assert.Equal(new[] { "critical2", "disk", "minor" }, am.CurrentAlarms.ConvertAll(a => a.Name));
    }

    [Fact]
    public void RemovingAnUnknownAlarmChangesNothing()
    {
        var am = PropertyTests.Core().GetComponent<AlarmManager>();
        var pump = new GameObject("Pump1");
        AlarmManager.Alarm(new AlarmDetail { Name = "High on Pump1", Origin = pump });
        // Stepping the engine lets AlarmListChanged read false before the removals, so the last
        // assertion shows that none of them counted as a change.
        EngineHost.Step(1 / 30f);
        EngineHost.Step(1 / 30f);
        Assert.False(am.AlarmListChanged);

        // None of these three match the listed alarm: a separate detail with its name but no
        // origin, a name with another origin, and the right origin with only part of the name.
        AlarmManager.Remove(Detail("High on Pump1", AlarmDetail.AlarmPriority.Critical));   // another detail, same name
        AlarmManager.Remove("High", new GameObject("Pump2"));
        AlarmManager.Remove("Hi", pump);
        Assert.Single(am.CurrentAlarms);
        Assert.False(am.AlarmListChanged);
    }

    [Fact]
    public void AlertPropertyRaisesAndClearsItsAlarm()
    {
        var am = PropertyTests.Core().GetComponent<AlarmManager>();
        var temp = PropertyTests.Asset("Boiler", "Temp", "20");
        temp.gameObject.GetComponent<Identity>().Name = "Boiler 1";
        var alert = temp.gameObject.AddComponent<AlertProperty>();
        alert.Name = "Overheat";
        alert.Property = "Temp";
        alert.Function = AlertProperty.ValueComparison.greater;
        alert.ReferenceValue = 50;
        EngineHost.Step(1 / 30f);

        InteractionSystem.SetValue("Boiler.Temp", "60");
        // 70 is still above the reference 50, so the alarm raised at 60 stays a single entry.
        InteractionSystem.SetValue("Boiler.Temp", "70");   // still in alarm: one entry
        Assert.Single(am.CurrentAlarms);
        AlarmDetail a = am.CurrentAlarms[0];
        // The alarm name joins the alert's Name and the asset's Identity name with " on ", and its
        // priority is expected as Critical although none was set.
        Assert.Equal("Overheat on Boiler 1", a.Name);
        Assert.Equal(AlarmDetail.AlarmPriority.Critical, a.Priority);
        Assert.Same(temp.gameObject, a.Origin);

        InteractionSystem.SetValue("Boiler.Temp", "40");
        Assert.Empty(am.CurrentAlarms);
        // A value that cannot be read as a number raises the alarm too, taking the list from empty
        // back to one entry.
        InteractionSystem.SetValue("Boiler.Temp", "bad");   // unreadable value alarms too
        Assert.Single(am.CurrentAlarms);
    }
}
