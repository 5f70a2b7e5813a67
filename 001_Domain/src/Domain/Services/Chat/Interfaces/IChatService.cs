using DynamicData;
using CYTEREN.Domain.Models.Chat;
using CYTEREN.Domain.Models.Events;

namespace CYTEREN.Domain.Services.Chat.Interfaces;

public interface IChatService
{
    IObservable<IChangeSet<Peer2PeerChatSession>> ConnectPeer2PeerChatSessions();
    Task<Peer2PeerChatSession> OpenPeer2PeerChatSessionAsync(string jabberId, bool showChatSession = false, bool isInitializing = false);
    Task<MultiUserChatSession> CreateTemporaryMultiUserChatAsync(string subject);
    List<ChatParticipant> GetAllAvailableChatParticipants();
    FileTransferDetails SendFile(Peer2PeerChatSession chatSession, string localFileFullPath);
    FileTransferDetails ReceiveFile(Peer2PeerChatSession chatSession, FileTransferDetails fileTransferDetails, string destinationFolder);
    void RejectFile(Peer2PeerChatSession chatSession, FileTransferDetails fileTransferDetails);
    Task SetOwnPresenceAsync(XmppPresenceState presenceState);
}
