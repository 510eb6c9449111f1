/*
 * Share handler for TOGGLETOOLBAR, broadcast with a fixed "0" payload. Handling ignores the
 * payload and toggles the assigned icon toolbar.
 */
using UnityEngine;

public class ShareIconToolbar : MonoBehaviour, IShareHandler {

    /// <summary>
    /// Must be set before a share arrives, because HandleShare calls Toggle on it directly.
    /// </summary>
    public IconToolbar ICT;

    #region IShareHandler implementation

    public string ShareCommand
    {
        get { return "TOGGLETOOLBAR"; }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to toggle the Icon Toolbar";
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

        ICT.Toggle();
    }

    #endregion

    public string ShareName()
    {
        return "Toggle Icon Toolbar";
    }
}
