/*
 * Broadcasts a request to remove a sub-camera. When a receiver accepts it, the camera whose index
 * is the payload is removed from the roaming set.
 */
using UnityEngine;

public class ShareRemoveCamera : MonoBehaviour, IShareHandler {

    public RoamingCameras roaming;

    #region IShareHandler Implementation

    public string ShareCommand
    {
        get { return "REMOVECAMERA"; }
    }

    public string ActionName(string User, string Payload)
    {
        return User+ " would like to remove a sub-camera";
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
        // The payload must be a plain integer. For example, "3" removes camera 3, and any
        // non-numeric text makes int.Parse throw.
        roaming.RemoveCamera(int.Parse(Payload));
    }


    public string ShareName()
    {
        return "Remove Camera";
    }

    #endregion
}
