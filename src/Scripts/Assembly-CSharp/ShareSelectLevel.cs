/*
 * Handles the shared "SELECTLEVEL" broadcast: when a share arrives, the level list in Levels is
 * rebuilt and then narrowed to the single level named by the payload.
 */
using UnityEngine;

public class ShareSelectLevel : MonoBehaviour, IShareHandler {

    public LevelUI Levels;

    public string ShareCommand { get { return "SELECTLEVEL"; } }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to share a level select";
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
        // The list is refreshed before SoloLevel picks the payload's level from it.
        Levels.RefreshList();
        Levels.SoloLevel(Payload);
    }

    public string ShareName()
    {
        return "Select Level";
    }
}
