/*
 * Declares the chat service contract. Peer-to-peer chat sessions, multi-user chat sessions and
 * message search results come out as DynamicData change-set streams. Opening sessions, sending
 * messages, marking messages seen, moving files and setting the own presence are separate calls.
 * Sending a message and setting the presence report their outcome as a bool.
 */
using DynamicData;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.Domain.Models.Events;

namespace CYTEREN.Domain.Services.Chat;

public interface IChatService
{
    string OwnXmppUserId { get; }

    /// <summary>
    /// Peer-to-peer sessions arrive as a change set keyed by string, while the multi-user and
    /// search streams below carry unkeyed list changes.
    /// </summary>
    IObservable<IChangeSet<Peer2PeerChatSession, string>> ConnectPeer2PeerChatSessions();
    Task<Peer2PeerChatSession> OpenPeer2PeerChatSessionAsync(string jabberId, bool showChatSession = false, bool isInitializing = false);
    Task<MultiUserChatSession> CreateTemporaryMultiUserChatAsync(string subject);
    IObservable<IChangeSet<MultiUserChatSession>> ConnectMultiUserChatSessions();
    IObservable<IChangeSet<ChatMessageCollection>> ConnectSearchResults();
    /// <summary>
    /// Returns nothing, so a caller gets no results from this call itself.
    /// </summary>
    void SearchMessages(BaseChatSession? chatSession, string searchString, int count = 25);
    List<ChatParticipant> GetAllAvailableChatParticipants();
    Task SetSessionMessageSeenAsync(string jabberId, string messageHash);
    Task<bool> SendMessageAsync(string jabberId, string message);
    FileTransferDetails SendFile(Peer2PeerChatSession chatSession, string localFileFullPath);
    FileTransferDetails ReceiveFile(Peer2PeerChatSession chatSession, FileTransferDetails fileTransferDetails);
    void RejectFile(Peer2PeerChatSession chatSession, FileTransferDetails fileTransferDetails);
    void SetAutoAcceptImageFiles(bool autoAcceptImageFiles);
    void SetReceivedFilesFolder(string receivedFilesFolder);
    Task<bool> SetOwnPresenceAsync(XmppPresenceState presenceState, string presenceMessage);
}
