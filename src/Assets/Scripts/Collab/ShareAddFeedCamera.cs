/*
 * Share handler for the ADDFEED command: it builds the request text, sends a fixed payload of "0"
 * as a broadcast, and, when a share arrives, passes its payload to the assigned SubCameraUI to add
 * a feed camera.
 */
using UnityEngine;

public class ShareAddFeedCamera : MonoBehaviour, IShareHandler {

    public SubCameraUI SCU;

    #region IShareHandler Implementation

    public string ShareCommand
    {
        get { return "ADDFEED"; }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to add a sub-camera";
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

    /// <summary>
    /// The payload string is passed through unparsed, so any format checking is left to
    /// AddFeedCamera.
    /// </summary>
    public void HandleShare(string Payload)
    {
        SCU.AddFeedCamera(Payload);

    }

    public string ShareName()
    {
        return "Add Security Feed Camera";
    }

    #endregion
}
