/*
 * Forwards this contact entry's message and share buttons to Collab, using the server user ID
 * looked up from Name rather than the stored UserID or SessionID.
 */
using UnityEngine;

public class CollabContactUI : MonoBehaviour {

    public int SessionID;
    public string Name;
    public int UserID;
    public CollabConnection Collab;
    public GameObject ShareIcon;
    public GameObject MessageIcon;

    public void MessageUser()
    {
        Collab.MessageWith(CollabConnection.GetServerUserIDFromName(Name));
    }

    public void ShareWithUser()
    {
        Collab.ShareWith(CollabConnection.GetServerUserIDFromName(Name));
    }

}
