/*
 * Handles the "TOGGLECAMVIEW" broadcast, which flips the sub-camera view-all mode; the payload is
 * ignored, so each accepted share toggles the current state rather than setting a fixed one.
 */
using UnityEngine;

public class ShareToggleViewMode : MonoBehaviour, IShareHandler {

    public SubCameraUI SCU;
    
    public string ShareCommand { get { return "TOGGLECAMVIEW"; } }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to change view camera view mode";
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
        // The panel and its Roaming cameras are switched together so their modes stay in step.
        SCU.ToggleViewAllMode();
        SCU.Roaming.SwitchViewMode();
    }

    public string ShareName()
    {
        return "Toggle View All Cameras Mode";
    }
}
