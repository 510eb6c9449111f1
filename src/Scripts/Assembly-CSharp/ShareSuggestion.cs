/*
 * Defines a "Suggest" broadcast share that sends the fixed payload "Woohoo!" and, when one is
 * received, only writes that payload to the Unity log.
 */
using UnityEngine;

public class ShareSuggestion : MonoBehaviour, IShareHandler {

    public string ShareCommand { get { return "Suggest"; } }

    public void HandleShare(string Payload)
    {
        // Reported through LogError, and nothing else in the game is changed by this share.
        Debug.LogError("Running Payload: " + Payload);
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to do terrible things to you, all night long.";
    }

    public string ShareName()
    {
        return "Send A Suggestive Comment";
    }
        
	public string GetPayload()
	{
		return "Woohoo!";
	}

	public IShareType GetShareType ()
	{
		return IShareType.Broadcast;
	}

	public bool RemoveOnAccept ()
	{
		return false;
	}

	public bool CloseOnAccept ()
	{
		return false;
	}
}
