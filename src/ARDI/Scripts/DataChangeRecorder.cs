/*
 * Records data changes to timestamped text files in a Recordings folder under the user's
 * application-data directory. Live values reach NewData and go to a "_Live" file, either as
 * animatedata script lines or as CSV rows of elapsed seconds, name and value. History streams
 * reach NewHistoryAvailable and go to a separate "_History" CSV file that is opened on first use.
 * Setting Recording opens or closes these writers, and StartSession sets a file-name prefix. The
 * static helpers go through Instance, so Start must have run first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

public class DataChangeRecorder : MonoBehaviour {

    /// <summary>
    /// csv writes rows of elapsed seconds, name and value; script writes one animatedata element
    /// per change.
    /// </summary>
    public enum DataRecordingMode {
        csv,
        script
    }

    bool m_Recording;
    public DynamicServerSource LiveSource;
    public ARDIHistoryPlayback HistorySource;
    public DataRecordingMode Recordmode = DataRecordingMode.script;
    /// <summary>
    /// Holds Time.time from when the live file opened, or from when the history file opened if no
    /// live writer exists; CSV rows subtract it.
    /// </summary>
    float RecordingStartedAt = -1.0f;
    string SessionName = string.Empty;
    StreamWriter Wrtr;
    StreamWriter HistoryWriter;
    /// <summary>
    /// Assigned in Start, so the most recently started recorder is the one the static methods use.
    /// </summary>
    static DataChangeRecorder Instance;
    public string Filename;

    void Start() {
        Instance = this;
    }

    public static void BeginSession(string S) {
        Instance.StartSession(S);
    }

    public void StartSession(string Name) {
        // A null name becomes empty, so file names then start directly with the year.
        SessionName = Name ?? string.Empty;
        if (HistoryWriter != null) {
            HistoryWriter.Flush();
            HistoryWriter.Close();
            HistoryWriter = null;
        }
        if (Wrtr!=null) {
            Wrtr.Flush();
            Wrtr.Close();
        }
        // Reading Recording only returns the flag; if it is set, a new live file is opened under
        // the new prefix.
        if (Recording) {
            StartRecording();
        }
    }
    public static void StartPlayback(string File) {
        Instance.HistorySource.LoadRecordedHistory(File);
    }

    public void NewData(string Name, string Value, float Speed = 1.0f) {
        if (Wrtr != null) {
            if (Recordmode == DataRecordingMode.script) {
                // Name is split on colons, so "Pump:Speed" gives asset Pump and property Speed.
                string[] Tgt = Name.Split(':');
                Wrtr.WriteLine("<animatedata asset=\"" + Tgt[0] + "\" property=\"" + Tgt[1] + "\" value=\"" + Value + "\" duration=\"" + Speed.ToString() + "\"/>\r\n");
            } else {
                // For example, with recording started at 10.0 and Time.time at 12.5, the row
                // starts with 2.5, formatted with the invariant culture so the decimal separator
                // is a dot.
                float current = Time.time - RecordingStartedAt;
                Wrtr.WriteLine(current.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + Name + "," + Value);
            }
        }
    }
    public void NewHistoryAvailable(ARDIHistoryPlayback.HistoryStream Strm) {
        if (Recording) {
            try {
                // The history file is opened lazily on the first stream after recording starts,
                // and StartSession or StopRecording close it.
                if (HistoryWriter == null) {
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "Ixvolix";
                    if (!Directory.Exists(path)) { Directory.CreateDirectory(path); }
                    path += Path.DirectorySeparatorChar + "ARDI";
                    if (!Directory.Exists(path)) { Directory.CreateDirectory(path); }
                    path += Path.DirectorySeparatorChar + "Recordings";
                    if (!Directory.Exists(path)) { Directory.CreateDirectory(path); }
                    var txtExt = "csv";
                    var now = System.DateTime.Now;
                    // Date parts are not zero-padded, so hour 2 and minute 5 become "2_5".
                    Filename =path + Path.DirectorySeparatorChar + SessionName + now.Year.ToString() + "_" + now.Month.ToString() + "_" + now.Day.ToString() + "_" + now.Hour.ToString() + "_" + now.Minute.ToString() + "_" + now.Second.ToString()+ "_History."+txtExt;
                    HistoryWriter = File.CreateText(Filename);
                    if (Wrtr == null) RecordingStartedAt = Time.time;
                }
                foreach (var pt in Strm.Points) {
                    string Name = pt.Prop.Source.ToString();
                    foreach (var val in pt.Values) {
                        // One row per stored value: its stamp, the point's source name, then the
                        // value.
                        HistoryWriter.WriteLine(val.Stamp+","+Name+","+val.Value);
                    }
                }
            } catch {

            }
        }
    }

    void Snapshot() {
        Dictionary<string, string> Snap = null;
        // Uses the history snapshot while the live source is paused, otherwise the live one.
        if (LiveSource.Paused) {
            Snap = HistorySource.GetSnapshot();
        } else {
            Snap = LiveSource.GetSnapshot();
        }
    }

    /// <summary>
    /// The setter does not change the flag itself; StartRecording and StopRecording set it.
    /// </summary>
    public bool Recording {
        get { return m_Recording; }
        set {
            if (value) {
                StartRecording();
            } else {
                StopRecording();
            }
        }
    }

    /// <summary>
    /// Closes any open files when the component is destroyed.
    /// </summary>
    public void OnDestroy() {
        if (m_Recording) {
            StopRecording();
        }
    }

    public void StartRecording() {
        m_Recording = true;
        var path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "Ixvolix";
        if (!Directory.Exists(path)) { Directory.CreateDirectory(path); }
        path += Path.DirectorySeparatorChar + "ARDI";
        if (!Directory.Exists(path)) { Directory.CreateDirectory(path); }
        path += Path.DirectorySeparatorChar + "Recordings";
        if (!Directory.Exists(path)) { Directory.CreateDirectory(path); }
        var txtExt = "script";
        if (Recordmode == DataRecordingMode.csv)
            txtExt = "csv";
        var now = System.DateTime.Now;
        
        Filename = path + Path.DirectorySeparatorChar + SessionName + now.Year.ToString() + "_" + now.Month.ToString() + "_" + now.Day.ToString() + "_" + now.Hour.ToString() + "_" + now.Minute.ToString() + "_" + now.Second.ToString()+"_Live."+txtExt;
        Wrtr = File.CreateText(Filename);
        RecordingStartedAt = Time.time;
        // Runs only after the writer is open and the start time is set.
        Snapshot();
    }
    public void StopRecording() {
        // Once cleared, NewHistoryAvailable ignores streams and NewData has no writer until
        // recording restarts.
        m_Recording = false;
        if (Wrtr != null) {
            Wrtr.Flush(); Wrtr.Close();
            Wrtr = null;
        }
        if (HistoryWriter != null) {
            HistoryWriter.Flush(); HistoryWriter.Close();
            HistoryWriter = null;
        }
    }
}
