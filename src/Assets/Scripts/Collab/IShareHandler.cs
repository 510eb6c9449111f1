// One kind of command that can be shared with the collaboration group.
// CollabConnection dispatches received commands by ShareCommand.
public interface IShareHandler
{
    string ShareCommand { get; }

    string ActionName(string User, string Payload);

    bool RemoveOnAccept();

    bool CloseOnAccept();

    string GetPayload();

    IShareType GetShareType();

    void HandleShare(string Payload);

    string ShareName();
}
