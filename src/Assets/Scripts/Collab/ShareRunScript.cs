/*
 * Shares scripts between users. The sender's payload is the string returned by
 * ScriptQueue.ProcessAll(true), and a receiver who accepts queues that text with
 * ScriptQueue.AddScript.
 */
using UnityEngine;

public class ShareRunScript : MonoBehaviour, IShareHandler {

    #region IShareHandler Implementation

    public string ShareCommand
    {
        get { return "RUNSCRIPT"; }
    }

    public void HandleShare(string Payload)
    {
        ScriptQueue.AddScript(Payload);
    }

    public string ActionName(string User, string Payload)
    {
        // Only the sender's name is used here, and Payload is not appended to the message.
        return User + " is sending you a script: ";
    }

    public string ShareName()
    {
        return "Run Script Request";
    }

    public string GetPayload()
    {
        return ScriptQueue.ProcessAll(true);
    }

    public IShareType GetShareType()
    {
        return IShareType.Broadcast;
    }

    public bool RemoveOnAccept()
    {
        return false;
    }

    public bool CloseOnAccept()
    {
        return false;
    }

    #endregion

}
