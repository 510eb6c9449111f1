/*
 * Applies a shared "RESIZESUBCAMS" broadcast by setting the roaming cameras' screen size from the
 * payload.
 */
using UnityEngine;

public class ShareSubCamResize : MonoBehaviour, IShareHandler {

    public RoamingCameras Roaming;
    
    public string ShareCommand { get { return "RESIZESUBCAMS"; } }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to Resize the sub-camera panel";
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
        // The whole payload is one number: for example "0.25" sets CamScreenSize to 0.25f, and
        // float.Parse throws on text that is not a number or on null.
        Roaming.CamScreenSize = float.Parse(Payload);
    }

    public string ShareName()
    {
        return "Resize SubCam Panel";
    }
}
