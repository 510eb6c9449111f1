// History playback: ARDIHistoryPlayback (on DataCore) pauses live data, fetches /api/gethistorybulk from the
// server replacement (computed from site.xml's <history> samples), plays it into the bound properties, seeks, and
// returns to live. Site samples for Tank A.Temperature (2:1:measurement): 08:00 20, 08:10 30, 08:20 45, 08:30 42.5 (UTC);
// Pump P-1.Running (3:2:state): 08:00 0, 08:05 1. Live Temperature is 42.5.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class HistoryTests : SiteTest
{
    /// <summary>
    /// Minutes after 08:00 UTC on the sample day.
    /// </summary>
    static DateTime At(int minutes, int day = 1) => new DateTime(2024, 5, day, 8, 0, 0, DateTimeKind.Utc).AddMinutes(minutes);

    SharedProperty temp, running, level;

    // The program started on the sample site with live values in, then the historian enabled.
    ARDIHistoryPlayback Historian()
    {
        StartClient("ardi-admin");
        Assert.True(RunUntil(() => (temp = InteractionSystem.GetProp("Tank A.Temperature")) != null && temp.Value == "42.5"
            && (level = InteractionSystem.GetProp("Tank A.Level")) != null && level.Value == "65", 20), "live values not bound");
        running = InteractionSystem.GetProp("Pump P-1.Running");
        ARDIHistoryPlayback h = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
        h.EnableHistorian();
        return h;
    }

    [Fact]
    public void PlaysBackAPeriodSeeksAndEscapesToLive()
    {
        ARDIHistoryPlayback h = Historian();
        h.SetRange(At(0), At(30));
        // At the start of the range, Temperature is the 08:00 sample, 20.
        Assert.True(RunUntil(() => h.Status == ARDIHistoryPlayback.HistorianStatus.playback && temp.Value == "20"), "range not played: " + h.Status + " " + temp.Value);
        // Running is 0 at 08:00. Its change to 1 comes at 08:05.
        Assert.Equal("0", running.Value);
        Assert.Equal("^", level.Value);   // no samples for it: marked missing
        Assert.Contains(log, l => l.StartsWith("History Not Fetched For") && l.Contains("Tank A.Level"));

        // seek inside the fetched range: numeric values interpolated, the state holds its last sample
        h.SetCursor(At(15));
        // 08:15 is midway between 30 (08:10) and 45 (08:20): 37.5.
        Assert.True(RunUntil(() => temp.Value == "37.5", 2), "seek forward: " + temp.Value);
        // Running holds its 08:05 value, 1. It is not interpolated.
        Assert.Equal("1", running.Value);
        h.SetCursor(At(5));
        // 08:05 is midway between 20 and 30: 25.
        Assert.True(RunUntil(() => temp.Value == "25", 2), "seek back: " + temp.Value);
        // outside it (TimeControlUI's forced reload): a new request at that time
        h.SetCursor(At(25), true);
        // 08:25 is midway between 45 and 42.5: 43.75.
        Assert.True(RunUntil(() => temp.Value == "43.75", 5), "reload seek: " + temp.Value);

        InputHost.TapKey("Escape");
        // Level must come back to live too, after being marked "^" during playback.
        Assert.True(RunUntil(() => temp.Value == "42.5" && level.Value == "65", 10), "not back to live: " + temp.Value + " " + level.Value);
        Assert.Equal(ARDIHistoryPlayback.HistorianStatus.live, h.Status);
    }

    [Fact]
    public void PlaysForwardAtTheChosenSpeedAndBracketKeysChangeIt()
    {
        ARDIHistoryPlayback h = Historian();
        h.SetRange(At(0), At(30));
        Assert.True(RunUntil(() => h.Status == ARDIHistoryPlayback.HistorianStatus.playback && temp.Value == "20"));
        h.Mode = ARDIHistoryPlayback.HistorianMode.playback;
        h.SetPlaybackSpeed(600f);   // 20 s of history a 1/30 s frame
        // Above 30 means playback has passed the 08:10 sample.
        Assert.True(RunUntil(() => temp.AsFloat > 30f, 10), "did not play forward: " + temp.Value + " at " + h.CurrentViewTime);
        Assert.True(h.CurrentViewTime > At(10));
        InputHost.TapKey("RightBracket");
        EngineHost.Step(1f / 30f);
        // RightBracket doubles the speed: 600 to 1200. LeftBracket halves it back.
        Assert.Equal(1200f, h.PlaybackSpeed);
        InputHost.TapKey("LeftBracket");
        EngineHost.Step(1f / 30f);
        Assert.Equal(600f, h.PlaybackSpeed);
    }

    [Fact]
    public void AggregatorGivesOneValueForTheRange()
    {
        ARDIHistoryPlayback h = Historian();
        // server: the value at the start and every sample after it up to the end (20, 30, 45, 42.5)
        foreach (var c in new[] { ("max", "45"), ("min", "20"), ("avg", "34.375") })
        {
            h.Aggregator = c.Item1;
            // The range is set again for each aggregator so a fresh request is made.
            h.SetRange(At(0), At(30));
            Assert.True(RunUntil(() => temp.Value == c.Item2, 5), c.Item1 + ": " + temp.Value);
        }
    }

    [Fact]
    public void EmptyPeriodSaysNoDataAndDisablingReturnsToLive()
    {
        ARDIHistoryPlayback h = Historian();
        // Thirty days before the samples, so nothing is returned.
        h.SetRange(At(0, day: 1).AddDays(-30), At(30).AddDays(-30));   // before the first sample
        Assert.True(RunUntil(() => h.Status == ARDIHistoryPlayback.HistorianStatus.nodata, 5), "status " + h.Status);
        Assert.Contains("No Data Available For Query", log);
        Assert.Contains(log, l => l.StartsWith("History Not Fetched For") && l.Contains("Tank A.Temperature"));
        // With no data, even a live-bound property shows the missing mark.
        Assert.Equal("^", temp.Value);
        h.DisableHistorian();
        Assert.True(RunUntil(() => temp.Value == "42.5", 10), "not back to live: " + temp.Value);
    }
}

// HistoryPoint, the per-property sample list the playback animates from (no server).
public class HistoryPointTests
{
    static readonly DateTime T = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc);

    static ARDIHistoryPlayback.HistoryPoint Point(SharedProperty p, params ARDIHistoryPlayback.HistoryPoint.HistoryValue[] vs)
    {
        var hp = new ARDIHistoryPlayback.HistoryPoint
        {
            Prop = new DynamicServerSource.DynamicData { Prop = new[] { p }, Source = "1:1:measurement" },
            Values = new List<ARDIHistoryPlayback.HistoryPoint.HistoryValue>()
        };
        // Points go through AddPoint so its duplicate rule applies.
        foreach (var v in vs) hp.AddPoint(v);
        return hp;
    }

    [Fact]
    public void AnimateInterpolatesNumbersHoldsTextAndNeedsRestartToGoBack()
    {
        PropertyTests.Core();
        SharedVariable num = PropertyTests.Asset("Tank", "Temperature", "0");
        SharedVariable text = PropertyTests.Asset("Pump", "Mode", "");
        var n = Point(num, new ARDIHistoryPlayback.HistoryPoint.HistoryValueFloat(T, 10f), new ARDIHistoryPlayback.HistoryPoint.HistoryValueFloat(T.AddSeconds(60), 40f));
        var s = Point(text, new ARDIHistoryPlayback.HistoryPoint.HistoryValueString(T, "Auto"), new ARDIHistoryPlayback.HistoryPoint.HistoryValueString(T.AddSeconds(60), "Manual"));

        n.Animate(T.AddSeconds(15)); s.Animate(T.AddSeconds(15));
        // 10 + (40 − 10) × 15 / 60 = 17.5.
        Assert.Equal("17.5", num.Value);
        // Text holds "Auto" until the 60 s sample. It is never blended.
        Assert.Equal("Auto", text.Value);
        n.Animate(T.AddSeconds(90)); s.Animate(T.AddSeconds(90));   // past the last sample: holds it
        Assert.Equal("40", num.Value);
        Assert.Equal("Manual", text.Value);
        n.Restart();                                                 // seeking back restarts the index (Resync)
        n.Animate(T.AddSeconds(30));
        // After Restart, 30 s gives 10 + 30 × 30 / 60 = 25.
        Assert.Equal("25", num.Value);
    }

    [Fact]
    public void AddPointDropsRepeatsWithinASecondAndAHalf()
    {
        PropertyTests.Core();
        var hp = Point(PropertyTests.Asset("Tank", "Temperature", "0"), new ARDIHistoryPlayback.HistoryPoint.HistoryValueFloat(T, 10f));
        // The stamp matches the first point, so this is dropped even though the value differs.
        hp.AddPoint(new ARDIHistoryPlayback.HistoryPoint.HistoryValueFloat(T, 11f));              // same stamp: dropped
        hp.AddPoint(new ARDIHistoryPlayback.HistoryPoint.HistoryValueFloat(T.AddSeconds(1), 10f)); // same value soon after: dropped
        // Two seconds later the same value is kept, as the gap is past 1.5 s.
        hp.AddPoint(new ARDIHistoryPlayback.HistoryPoint.HistoryValueFloat(T.AddSeconds(2), 10f));
        Assert.Equal(new[] { 0.0, 2.0 }, hp.Values.Select(v => (v.Stamp - T).TotalSeconds).ToArray());
    }
}
