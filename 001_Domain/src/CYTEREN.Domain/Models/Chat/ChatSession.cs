/*
 * Records a peer's JID and whether the chat with that peer is hidden. Only internal code can
 * change the hidden flag.
 */
namespace CYTEREN.Domain.Models.Chat;

public class ChatSession
{
    public string PeerJabberId { get; }
    public bool IsHidden { get; private set; }

    internal ChatSession(string peerJabberId, bool isHidden)
    {
        PeerJabberId = peerJabberId;
        IsHidden = isHidden;
    }

    internal void SetIsHidden(bool isHidden)
    {
        IsHidden = isHidden;
    }
}
