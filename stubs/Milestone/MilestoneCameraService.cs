// Stand-in for Milestone XProtect (video management server): the CameraHost behind CameraSystem's "milestonexp;server;user;password" connect string.
// No XProtect server is to be had, so the camera list comes from a setting: the MILESTONE_CAMERAS environment variable
// or the PlayerPrefs key "MilestoneCameras" ("Camera A,Camera B,..."). Without a setting, the list is asked from the
// server named in the connect string with the project's own XProtectServer (systeminfo.xml), on a worker thread.
// The video itself needs the XProtect image server, so the feeds connect to nothing and never deliver frames.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class MilestoneCameraService : CameraHost
{
    private List<string> m_Cameras = new List<string>();
    private volatile bool m_Connected;

    public bool Connect(string[] Parameters, GameObject Host)
    {
        string Setting = Environment.GetEnvironmentVariable("MILESTONE_CAMERAS");
        if (string.IsNullOrEmpty(Setting))
            Setting = PlayerPrefs.GetString("MilestoneCameras", string.Empty);

        if (!string.IsNullOrEmpty(Setting))
        {
            foreach (string S in Setting.Split(','))
                if (S.Trim() != string.Empty)
                    m_Cameras.Add(S.Trim());
            m_Cameras.Sort();
            m_Connected = true;
            return true;
        }

        if (Parameters.Length < 2 || Parameters[1] == string.Empty)
            return false;

        // Ask the server itself, as MilestoneCameras does, but away from the frame loop
        XProtectServer Server = new XProtectServer();
        Server.ServerURL = Parameters[1].StartsWith("http") ? Parameters[1] : "http://" + Parameters[1];
        Server.Username = Parameters.Length > 2 ? Parameters[2] : string.Empty;
        Server.Password = Parameters.Length > 3 ? Parameters[3] : string.Empty;

        Thread T = new Thread(() =>
        {
            try
            {
                Server.GetDevices();
                List<string> Names = new List<string>();
                foreach (XProtectCamera C in Server.Cameras)
                    Names.Add(C.Name);
                Names.Sort();
                lock (m_Cameras)
                    m_Cameras.AddRange(Names);
                m_Connected = true;
            }
            catch (Exception E)
            {
                Debug.LogError("Milestone XProtect server " + Server.ServerURL + " not reachable: " + E.Message);
            }
        });
        T.IsBackground = true;
        T.Start();
        return true;
    }

    public bool IsConnected()
    {
        return m_Connected;
    }

    public string[] GetCameraList()
    {
        lock (m_Cameras)
            return m_Cameras.ToArray();
    }

    public NetworkCamera GetCamera(string Name)
    {
        lock (m_Cameras)
            if (!m_Cameras.Contains(Name))
                return null;
        return new MilestoneCamera(Name);
    }
}

// One XProtect camera of the stand-in
internal class MilestoneCamera : NetworkCamera
{
    private string m_Name;

    public MilestoneCamera(string Name)
    {
        m_Name = Name;
    }

    public CameraFeed GetFeed()
    {
        return new MilestoneFeed(m_Name);
    }
}

// A feed of the stand-in: there is no image server to stream from, so it reports that and stays dark
internal class MilestoneFeed : CameraFeed
{
    private string m_Name;

    public MilestoneFeed(string Name)
    {
        m_Name = Name;
    }

    public override CameraSystem.CamFeedType GetFeedType()
    {
        return CameraSystem.CamFeedType.texturesequence;
    }

    public override string GetFeedURL()
    {
        return string.Empty;
    }

    public override bool Start(FeedUpdate Upd = null)
    {
        base.Start(Upd);
        if (Upd != null)
            FrameCallback = Upd;
        return false;
    }

    public override bool Stop()
    {
        return true;
    }

    public override string GetStatus()
    {
        return "No XProtect image server for " + m_Name;
    }

    public override bool FrameAt(DateTime DT, HistoryFeedUpdate Upd)
    {
        return false;
    }

    public override bool IsPlaying()
    {
        return false;
    }

    public override void Close()
    {
    }
}
