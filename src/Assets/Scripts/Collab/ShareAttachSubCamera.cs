/*
 * Broadcasts a request to attach a sub-camera. When a receiver accepts it, the payload picks a
 * roaming camera by index and passes a selection to that camera's SortButtons on its sort canvas.
 */
using UnityEngine;

public class ShareAttachSubCamera : MonoBehaviour, IShareHandler {

    public RoamingCameras Roaming;

    #region IShareHandler Implementation

    public string ShareCommand
    {
        get { return "ATTACHSUBCAM"; }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to attach a sub-camera to another asset";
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
        // The payload is an index and a selection string separated by a comma. For example, "2,x"
        // calls SelectObject(0, "x") on camera 2's sorter. A non-numeric index makes int.Parse
        // throw.
        string[] parts = Payload.Split(',');
        int cameraid = int.Parse(parts[0]);
        SortButtons sorter = Roaming.cameras[cameraid].SortCanvas.GetComponent<SortButtons>();
        sorter.SelectObject(0, parts[1]);
    }

    public string ShareName()
    {
        return "Attach SubCam to Asset";
    }

    #endregion
}
