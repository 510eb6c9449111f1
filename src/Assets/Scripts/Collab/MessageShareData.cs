/*
 * Backs one chat entry that offers a received share. Accepting runs the share's handler with its
 * payload. Right-clicking while the pointer is over the entry dismisses it without running the
 * handler.
 */
using UnityEngine;

public class MessageShareData : MonoBehaviour {

    public CollabConnection.ShareQueueItem ShareData;
    public CollabConnection CollabUI;
    public TextChatSession TextChatUI;
    /// <summary>
    /// Set and cleared by the pointer enter and exit callbacks, so a right-click only dismisses the
    /// entry while the pointer is over it.
    /// </summary>
    bool mouseOver;
    public bool CloseOnAccept;
    public bool RemoveOnAccept;

    // Update is called once per frame
    public void Update () {
        if (mouseOver && Input.GetMouseButtonDown(1))
        {
            // Unregister the entry from the chat and refresh the layout before the object is
            // destroyed.
            TextChatUI.RemoveChatObject(this.gameObject);
            TextChatUI.UpdateChatObjects();
            RemoveThis();
        }
    }

    public void OnMouseEnterUI()
    {
        mouseOver = true;
    }

    public void OnMouseExitUI()
    {
        mouseOver = false;
    }

    public void AcceptShare()
    {
        ShareData.Handler.HandleShare(ShareData.Payload);
        if (RemoveOnAccept)
        {
            TextChatUI.RemoveChatObject(this.gameObject);
            TextChatUI.UpdateChatObjects();
            RemoveThis();
        }
        // Closing reads the flag on ShareData, while removal above uses this component's own
        // RemoveOnAccept field.
        if (ShareData.CloseOnAccept)
        {
            TextChatUI.gameObject.SetActive(false);
        }
    }

    public void RemoveThis()
    {
        Destroy(this.gameObject);
    }

}
