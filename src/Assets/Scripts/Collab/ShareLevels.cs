/*
 * Share handler for TOGGLELEVEL, broadcast with a fixed "0" payload. When a share arrives, it
 * refreshes the assigned LevelUI list and then passes the payload to MuteLevel.
 */
using UnityEngine;

public class ShareLevels : MonoBehaviour, IShareHandler {

    public LevelUI Levels;

    #region IShareHandler Implementation

    public string ShareCommand
    {
        get { return "TOGGLELEVEL"; }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to share a level toggle";
    }

    public bool RemoveOnAccept()
    {
        return false;
    }

    public bool CloseOnAccept()
    {
        return false;
    }

    public string GetPayload()
    {
        return "0";
    }

    public IShareType GetShareType()
    {
        return IShareType.Broadcast;
    }

    public void HandleShare(string Payload)
    {
        // Called before MuteLevel, so the level list is refreshed first on every share received.
        Levels.RefreshList();
        Levels.MuteLevel(Payload);
    }

    public string ShareName()
    {
        return "Toggle Level";
    }
    #endregion
}
