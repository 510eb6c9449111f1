/*
 * Share handler for CLOSESELECTED, broadcast with a fixed "0" payload. Handling ignores the
 * payload and queues a closeselected tag on ScriptQueue.
 */
using UnityEngine;

public class ShareCloseSelected : MonoBehaviour, IShareHandler {

    #region IShareHandler Implementation
    public string ShareCommand
    {
        get { return "CLOSESELECTED"; }
    }

    public string ActionName(string User, string Payload)
    {
        // Unlike the other handlers, this text leaves out the requesting user's name.
        return "Close the currently selected asset window";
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
        ScriptQueue.AddScript("<closeselected />");
    }
    
    public string ShareName()
    {
        return "Close Window";
    }
    #endregion
}
