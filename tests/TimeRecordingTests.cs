// The time UI (TimeControlUI on DataCore: time editor, commit, play/stop, speed) driving
// ARDIHistoryPlayback, and DataChangeRecorder (the scene's Recorder of DynamicServerSource and ARDIHistoryPlayback)
// recording live values and a played-back history, then playing the recording back.
// Site samples for Tank A.Temperature (2:1:measurement): 08:00 20, 08:10 30, 08:20 45, 08:30 42.5 (UTC); live 42.5.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class TimeRecordingTests : SiteTest
{
    /// <summary>
    /// Set by StartSite and then read by each test.
    /// </summary>
    SharedProperty temp;

    void StartSite()
    {
        StartClient("ardi-admin");
        // 42.5 is the site's live value, so seeing it means the live binding is in place.
        Assert.True(RunUntil(() => (temp = InteractionSystem.GetProp("Tank A.Temperature")) != null && temp.Value == "42.5", 20), "live values not bound");
    }

    [Fact]
    public void TimeEditorCommitsATimePlaysStopsAndEscapesToLive()
    {
        StartSite();
        TimeControlUI tc = DataCore.GetCore().GetComponent<TimeControlUI>();
        ARDIHistoryPlayback h = tc.ARDIPlaybackEngine;
        Assert.Same(DataCore.GetCore().GetComponent<ARDIHistoryPlayback>(), h);
        Assert.True(RunUntil(() => tc.StateText.text == "LIVE", 2), "state: " + tc.StateText.text);

        // the user opens the time editor, picks 1 May 2024 on the calendar and 08:15:00 on the keypad, then commits
        tc.ShowTimeEditor();
        Assert.True(tc.TimeEditor.activeSelf);
        // The date is set at midnight and SetTime supplies the time of day.
        tc.CurrentDate = new DateTime(2024, 5, 1, 0, 0, 0);
        tc.SetTime(8, 15, 0);
        tc.CommitTime();
        Assert.False(tc.TimeEditor.activeSelf);
        // 37.5 lies halfway between the 08:10 sample (30) and the 08:20 sample (45): 30 + 0.5 ×
        // 15.
        Assert.True(RunUntil(() => temp.Value == "37.5" && tc.StateText.text == "08:15:00", 10),
            "not at 08:15: " + temp.Value + " " + tc.StateText.text + " " + h.Status);
        // The date is shown day first, so 1 May 2024 reads as 01/05/2024.
        Assert.Equal("01/05/2024", tc.SubStateText.text);
        Assert.Equal("Paused", tc.SpeedIndicator.text);

        // Play at 1x, doubled by the speed-up button; the engine moves forward and the state text follows it
        tc.Play();
        Assert.Equal(ARDIHistoryPlayback.HistorianMode.playback, h.Mode);
        Assert.Equal("1x Speed", tc.SpeedIndicator.text);
        tc.SpeedUp();
        Assert.Equal(2f, h.PlaybackSpeed);
        Assert.Equal("2x Speed", tc.SpeedIndicator.text);
        // At 2x speed, two seconds of view time pass in about one real second. The state text must
        // also have moved off 08:15:00.
        Assert.True(RunUntil(() => h.CurrentViewTime >= new DateTime(2024, 5, 1, 8, 15, 2) && tc.StateText.text != "08:15:00", 10),
            "did not play: " + h.CurrentViewTime + " " + tc.StateText.text);

        tc.Stop();
        // Stopping sets the speed to 0, the same as paused.
        Assert.Equal(0f, h.PlaybackSpeed);
        Assert.Equal("Paused", tc.SpeedIndicator.text);
        Assert.False(tc.StopButton.interactable);

        InputHost.TapKey("Escape");
        Assert.True(RunUntil(() => temp.Value == "42.5" && tc.StateText.text == "LIVE", 10), "not live: " + temp.Value + " " + tc.StateText.text);
        Assert.Equal(ARDIHistoryPlayback.HistorianStatus.live, h.Status);
    }

    [Fact]
    public void RecordsLiveValuesAndHistoryThenPlaysTheRecordingBack()
    {
        StartSite();
        DataChangeRecorder rec = DataCore.GetCore().GetComponent<DataChangeRecorder>();
        ARDIHistoryPlayback h = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
        Assert.Same(rec, DataCore.GetCore().GetComponent<DynamicServerSource>().Recorder);
        Assert.Same(rec, h.Recorder);
        string script = null, csv = null, history = null;
        try
        {
            // script mode: a live change becomes an <animatedata> step
            rec.StartSession("N14Script");
            rec.Recording = true;
            script = rec.Filename;
            Assert.EndsWith("_Live.script", script);
            Assert.True(server.Site.SetLive("2:1:measurement", "55"));
            Assert.True(RunUntil(() => temp.Value == "55", 10), "live change not in: " + temp.Value);
            rec.Recording = false;
            // The code 2:1:measurement is written as asset 2, property 1.
            Assert.Contains("<animatedata asset=\"2\" property=\"1\" value=\"55\" duration=\"1\"/>", File.ReadAllText(script));

            // csv mode: seconds since the start, the point's code, the value
            rec.Recordmode = DataChangeRecorder.DataRecordingMode.csv;
            rec.StartSession("N14Csv");
            rec.Recording = true;
            csv = rec.Filename;
            Assert.True(server.Site.SetLive("2:1:measurement", "56"));
            Assert.True(RunUntil(() => temp.Value == "56", 10), "live change not in: " + temp.Value);

            // a history period played while recording goes to the _History.csv (stamp, code, value)
            h.EnableHistorian();
            // The range runs from 08:00 to 08:30 UTC, and 20 is its first sample.
            h.SetRange(new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc), new DateTime(2024, 5, 1, 8, 30, 0, DateTimeKind.Utc));
            Assert.True(RunUntil(() => h.Status == ARDIHistoryPlayback.HistorianStatus.playback && temp.Value == "20", 10), "history not played: " + temp.Value);
            // Filename is read after the history starts, because history goes to its own
            // _History.csv rather than the csv above.
            history = rec.Filename;
            rec.Recording = false;
            string[] live = File.ReadAllLines(csv).Where(l => l != "").ToArray();
            // The first field, the seconds since the start, must parse as a number.
            Assert.Contains(live, l => l.EndsWith(",2:1:measurement,56") && float.TryParse(l.Split(',')[0], out _));
            Assert.EndsWith("_History.csv", history);
            string[] hist = File.ReadAllLines(history);
            // 45 is the 08:20 sample.
            Assert.Contains(hist, l => l.EndsWith(",2:1:measurement,45"));

            // back to live, then the recorded history is played back from the file: the program goes to its first stamp
            InputHost.TapKey("Escape");
            // 56 is the last live value set, so seeing it again means the program is back on live
            // data.
            Assert.True(RunUntil(() => temp.Value == "56", 10), "not live: " + temp.Value);
            DataChangeRecorder.StartPlayback("file://" + history);
            Assert.True(RunUntil(() => h.Status == ARDIHistoryPlayback.HistorianStatus.playback && temp.Value == "20", 10),
                "recording not played back: " + temp.Value + " " + h.Status);
            // DateTime equality compares ticks only, so this local-kind value matches a UTC 08:00.
            Assert.Equal(new DateTime(2024, 5, 1, 8, 0, 0), h.CurrentViewTime);
            Assert.Equal("Instant", DataCore.GetCore().GetComponent<TimeControlUI>().Aggregator.GetComponentInChildren<UnityEngine.UI.Text>()?.text);   // the time control's range set to the recording's
        }
        finally
        {
            // Recording is stopped and the files are deleted even when an assertion fails; a file
            // never created is still null.
            rec.Recording = false;
            foreach (string f in new[] { script, csv, history }) if (f != null && File.Exists(f)) File.Delete(f);
        }
    }
}
