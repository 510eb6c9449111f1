/*
 * Share handler for CANCELBROADCAST, sent as a broadcast with payload "0". Receiving it sets the
 * connection's broadcaster ID to -1 when the payload's number matches the current broadcaster.
 */
using UnityEngine;

public class ShareCancelBroadcast : MonoBehaviour, IShareHandler {

    #region IShareHandler implementation

    public string ShareCommand
    {
        get { return "CANCELBROADCAST"; }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to cancel their broadcast";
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
        // int.Parse throws on a non-numeric payload. For example, payload "0" with BroadcasterID 0
        // sets it to -1, while BroadcasterID 3 is left as it is.
        if (int.Parse(Payload) == CollabConnection.Instance.BroadcasterID)
            CollabConnection.Instance.BroadcasterID = -1;
    }

    #endregion

    public string ShareName()
    {
        return "Cancel Broadcast";
    }
}
