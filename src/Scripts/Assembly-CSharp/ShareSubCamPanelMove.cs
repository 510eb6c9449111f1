/*
 * Applies a shared "MOVESUBCAMS" broadcast by moving the sub-camera panel to an offset read from
 * the payload, giving the same offset to both the panel and its Roaming cameras so they stay
 * aligned.
 */
using UnityEngine;

public class ShareSubCamPanelMove : MonoBehaviour, IShareHandler {

    public SubCameraUI SubCamPanel;
    
    public string ShareCommand { get { return "MOVESUBCAMS"; } }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to move the sub-camera panel";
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
        // The payload is read as "x,y": for example "12.5,-40" becomes Vector2(12.5, -40), with
        // each part converted by float.Parse.
        string[] Offsets = Payload.Split(',');
        SubCamPanel.Offset = new Vector2(float.Parse(Offsets [0]), float.Parse(Offsets [1]));
        SubCamPanel.Roaming.Offset = new Vector2(float.Parse(Offsets [0]), float.Parse(Offsets [1]));
    }

    public string ShareName()
    {
        return "Move SubCam Panel";
    }
}
