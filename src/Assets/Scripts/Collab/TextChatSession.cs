using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

// Text chat with one other collaboration user: a scrolling list of chat objects (lines of text, and shares
// offered by the other user with a button to accept them), a field to type into, and when sharing, one button
// per share command.
public class TextChatSession : MonoBehaviour {

    public CollabConnection Collab;
    public GameObject ChatObjectPrefab;    // one line of chat (Text in children)
    public GameObject ShareObjectPrefab;   // an offered share (Text and accept Button in children)
    public GameObject ShareButtonPrefab;   // one share command to send (Text and Button in children)
    public RectTransform ChatContent;
    public InputField MessageInput;
    public Text Title;
    public float ChatObjectHeight = 30f;

    public int PartnerID = -1;
    public string PartnerName = string.Empty;

    List<GameObject> ChatObjects = new List<GameObject>();

    public void Open(int Session, string Name)
    {
        if (Collab == null)
            Collab = CollabConnection.Instance;
        // History is kept when the same partner is reopened.
        if (Session != PartnerID)
        {
            foreach (GameObject G in ChatObjects)
                Destroy(G);
            ChatObjects.Clear();
        }
        PartnerID = Session;
        PartnerName = Name;
        if (Title != null)
            Title.text = Name;
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    GameObject MakeChatObject(GameObject Prefab, string Label)
    {
        GameObject G;
        if (Prefab != null)
        {
            G = Instantiate(Prefab, ChatContent);
        }
        else
        {
            // Without a prefab, a bare Text object stands in.
            G = new GameObject("ChatObject", typeof(RectTransform));
            G.transform.SetParent(ChatContent, false);
            G.AddComponent<Text>();
        }
        Text T = G.GetComponentInChildren<Text>();
        if (T != null)
            T.text = Label;
        ChatObjects.Add(G);
        // Every added object relays out the whole list.
        UpdateChatObjects();
        return G;
    }

    public void AddMessage(string From, string Message)
    {
        MakeChatObject(ChatObjectPrefab, From + ": " + Message);
    }

    // A share from the other user, run when accepted (MessageShareData.AcceptShare).
    public void AddShare(string From, CollabConnection.ShareQueueItem Item)
    {
        // The label comes from the handler, given the sender's name and the payload.
        GameObject G = MakeChatObject(ShareObjectPrefab, Item.Handler.ActionName(From, Item.Payload));
        MessageShareData MSD = G.GetComponent<MessageShareData>();
        if (MSD == null)
            MSD = G.AddComponent<MessageShareData>();
        MSD.ShareData = Item;
        MSD.CollabUI = Collab;
        MSD.TextChatUI = this;
        MSD.CloseOnAccept = Item.CloseOnAccept;
        MSD.RemoveOnAccept = Item.Handler.RemoveOnAccept();
        // Without a Button in the prefab, the share cannot be accepted by clicking.
        Button B = G.GetComponentInChildren<Button>();
        if (B != null)
            B.onClick.AddListener(MSD.AcceptShare);
    }

    // One button per share command; pressing one sends it to the partner.
    public void ShowShareOptions(List<IShareHandler> Handlers)
    {
        foreach (IShareHandler H in Handlers)
        {
            // Each listener keeps its own Handler and G.
            IShareHandler Handler = H;
            GameObject G = MakeChatObject(ShareButtonPrefab, Handler.ShareName());
            Button B = G.GetComponentInChildren<Button>();
            if (B == null)
                B = G.AddComponent<Button>();
            B.onClick.AddListener(delegate {
                Collab.SendShare(PartnerID, Handler);
                // Sending is one-shot: the button removes itself and the rest close up.
                RemoveChatObject(G);
                Destroy(G);
                UpdateChatObjects();
            });
        }
    }

    // Sends what is typed (button or submit).
    public void SendChat()
    {
        // Does nothing without text, input or partner. The "Me:" line is shown even when the send
        // is dropped for lack of a connection.
        if (MessageInput == null || MessageInput.text == string.Empty || PartnerID < 0)
            return;
        Collab.SendChat(PartnerID, MessageInput.text);
        MakeChatObject(ChatObjectPrefab, "Me: " + MessageInput.text);
        MessageInput.text = string.Empty;
    }

    public void RemoveChatObject(GameObject G)
    {
        ChatObjects.Remove(G);
    }

    // Stacks the chat objects downwards in the order they arrived.
    public void UpdateChatObjects()
    {
        // With a height of 30, the fifth object sits at y=-120 and the content is 150 tall.
        for (int i = 0; i < ChatObjects.Count; i++)
        {
            RectTransform R = ChatObjects[i].GetComponent<RectTransform>();
            if (R != null)
                R.anchoredPosition = new Vector2(0, -i * ChatObjectHeight);
        }
        if (ChatContent != null)
            ChatContent.sizeDelta = new Vector2(ChatContent.sizeDelta.x, ChatObjects.Count * ChatObjectHeight);
    }
}
