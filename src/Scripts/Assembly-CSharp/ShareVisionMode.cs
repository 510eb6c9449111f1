/*
 * Handles the "VISIONMODE" broadcast by turning the payload into a one-line visionmode script and
 * handing it to ScriptQueue.
 */
using UnityEngine;

public class ShareVisionMode : MonoBehaviour, IShareHandler {

    public string ShareCommand { get { return "VISIONMODE"; } }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to set your vision mode";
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
        return "None";
    }

    public IShareType GetShareType()
    {
        return IShareType.Broadcast;
    }

    public void HandleShare(string Payload)
    {
        // Escaping turns quotes, ampersands and angle brackets into XML entities, so a quote in
        // the payload does not end the Name attribute early.
        string VisionScript = "<visionmode Name=\"" + System.Security.SecurityElement.Escape(Payload) + "\" />";
        ScriptQueue.AddScript(VisionScript);
    }

    public string ShareName()
    {
        return "Set Vision Mode";
    }
}
