/*
 * Peer-to-peer chat session built on Smack chat2 Chat objects, plus two observable lists of file
 * transfers. Incoming traffic arrives through ProcessMessage and OnCarbonCopyReceived, which
 * remember the Chat of the last received message. SendChatMessageAsync tries that Chat first, then
 * the Chat assigned at construction, then the raw connection, and records the sent message. File
 * transfers live in DynamicData source lists that consumers observe through the Connect methods,
 * and Dispose clears both lists.
 */
using System;
using System.Threading.Tasks;
using DynamicData;
using NLog;
using CYTEREN.Utils;
using CYTEREN.Domain.Models.Chat;
using CYTEREN.Domain.Services.Chat.Models;
using org.jivesoftware.smack.packet;
using org.jxmpp.jid;

namespace CYTEREN.Domain.Services.Chat;

public class Peer2PeerChatSession : BaseChatSession,IDisposable
{

    #region Fields
    private readonly Logger _logger;
    private org.jivesoftware.smack.chat2.Chat? _chat;
    /// <summary>
    /// Set by ProcessMessage and preferred for replies; set to null once a send through it throws.
    /// </summary>
    private org.jivesoftware.smack.chat2.Chat? _chatOfLastReceivedMessage;

    /// <summary>
    /// Outgoing and incoming transfers are kept in separate lists so each can be observed and
    /// cleared on its own.
    /// </summary>
    private readonly ISourceList<FileTransferDetails> _outgoingFileTransferSourceList = new SourceList<FileTransferDetails>();
    private readonly ISourceList<FileTransferDetails> _incomingFileTransferSourceList = new SourceList<FileTransferDetails>();
    #endregion

    #region ctor
    internal Peer2PeerChatSession(ChatService chatService, BareJid ownJabberId, BareJid peerJabberId, string peerName, ChatSession chatSession, org.jivesoftware.smack.chat2.Chat? chat) :
        base(chatService, ownJabberId, peerJabberId, peerName, chatSession, false)
    {
        _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass(chatService.AgentName);
        AssignToChat(chat);
    }
    #endregion

    #region Private Methods

    private void AssignToChat(org.jivesoftware.smack.chat2.Chat? newChat)
    {
        _chat = newChat;
}

    #endregion

    #region Public Methods

    /// <summary>
    /// The message goes to LastReceivedJabberId when one is known, otherwise to PeerBareJid. It is
    /// recorded as sent only after one of the three send paths accepts it. The method returns 503
    /// when no connection is available or anything else throws, and 0 otherwise.
    /// </summary>
    public override async Task<int> SendChatMessageAsync(string messageText, string threadId = null)
    {
        int errorCode = 0;

        await Task.Run(() =>
        {
            try
            {

                var to = LastReceivedJabberId;

                if(to == null)
                {
                    to = PeerBareJid;
                }

                _logger.Trace($"Send chat message to {to}");

                var messageBuilder = StanzaBuilder.buildMessage(ChatService.StanzaIdSource.getNewStanzaId()).ofType(Message.Type.chat).setBody(messageText);
                if (!string.IsNullOrEmpty(threadId))
                {
                    messageBuilder.setThread(threadId);
                }

                var message = messageBuilder.build();

                message.setTo(to);

                TrackingUtils.TrackEvent(TrackedEvent.ChatMessageSent, "chatType", "peer2peer");

                var sent = false;

                 if(_chatOfLastReceivedMessage != null)
                 {
                     try { 
                     ChatService.LogPacket(true, message, "Peer2PeerChatSession.SendChatMessage");

                    _chatOfLastReceivedMessage.send(message);
                    sent = true;
                    }
                    catch(Exception)
                    {
                        // A Chat whose send throws is dropped, so later sends skip it and go
                        // straight to the next path.
                        _chatOfLastReceivedMessage= null;

                    }

                }
                if(!sent && _chat != null)
                {
                    try {
                        ChatService.LogPacket(true, message, "Peer2PeerChatSession.SendChatMessage");

                    _chat.send(message);
                    sent = true;
                    }
                    catch(Exception)
                    {
                        _chat = null;
                    }
                }
                // The last resort writes the stanza directly on the connection; without a
                // connection the message is neither sent nor recorded.
                if(!sent)
                {
                    var connection = ChatService.OpenFireConnection;
                    if(connection != null)
                    {
                        ChatService.LogPacket(true, message, "Peer2PeerChatSession.SendChatMessage");
                        connection.sendStanza(message);
                    }
                    else
                    {
                        _logger.Error("Could not send chat message.");
                        errorCode = 503;
                        return;
                    }
                }

                AddSentChatMessage(message.getStanzaId(), messageText, DateTime.Now);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Could not send chat message.");
                errorCode = 503;
            }

        });
        return errorCode;
    }

    /// <summary>
    /// Outbound carbons are copies of messages this account sent from another client and are
    /// recorded as sent at the current time. Inbound carbons are processed as received on _chat,
    /// which also makes _chat the reply target.
    /// </summary>
    internal void OnCarbonCopyReceived(Message message, bool outbound)
    {
        if(outbound)
        {
            AddSentChatMessage(message.getStanzaId(), message.getBody(), DateTime.Now);
        }
        else
        {
            ProcessMessage(_chat, message, true);
        }
    }

    /// <summary>
    /// A null message is ignored. The reply Chat is updated before the empty-body check, so
    /// keep-alive packets also change where replies go. Received messages always show PeerName as
    /// their sender name and pass false as the delay flag.
    /// </summary>
    internal void ProcessMessage(org.jivesoftware.smack.chat2.Chat? chat, Message? message, bool wasCarbonCopy = false)
    {
        if (message != null)
        {
            ChatService.LogPacket(false, message, "Peer2PeerChatSession.ProcessMessage");

            var messageError = message.getError();
            if (messageError != null)
            {
                _logger.Trace($"Received chat error: {messageError}");
            }

            _chatOfLastReceivedMessage = chat;
            var addr = message.getFrom();
            var text = message.getBody();


            // check if packet is just for "network is alive check"
            if(String.IsNullOrEmpty(text))
            {
                return;
            }

            // The local receive time is used unless a delay extension carries a date other than
            // DateTime.MinValue.
            var timestamp = DateTime.Now;
            if(message.getExtension("jabber:x:delay") is DelayExtension delayExtension)
            {
                var delayDate = delayExtension.GetDate();
                if(delayDate != DateTime.MinValue)
                {
                    timestamp = delayDate;
                    _logger.Trace("Is delayed message. Timestamp: {0}", timestamp);
                }
            }
            AddReceivedChatMessage(addr.asBareJid(), message.getStanzaId(), text, timestamp, PeerName, false);
        }
    }
    #endregion

    #region File Transfer
    public IObservable<IChangeSet<FileTransferDetails>> ConnectOutgoingFileTransferList()
    {
        return ConnectFileTransferList(_outgoingFileTransferSourceList);
    }

    internal void AddOutgoingFileTransfer(FileTransferDetails fileTransferDetails)
    {
        AddFileTransfer(_outgoingFileTransferSourceList, fileTransferDetails);
    }
    internal void RemoveOutgoingFileTransfer(FileTransferDetails fileTransferDetails)
    {
        RemoveFileTransfer(_outgoingFileTransferSourceList, fileTransferDetails);
    }
    public IObservable<IChangeSet<FileTransferDetails>> ConnectIncomingFileTransferList()
    {
        return ConnectFileTransferList(_incomingFileTransferSourceList);
    }

    internal void AddIncomingFileTransfer(FileTransferDetails fileTransferDetails)
    {
        AddFileTransfer(_incomingFileTransferSourceList, fileTransferDetails);
    }
    internal void RemoveIncomingFileTransfer(FileTransferDetails fileTransferDetails)
    {
        RemoveFileTransfer(_incomingFileTransferSourceList, fileTransferDetails);
    }

    /// <summary>
    /// Each Connect call returns a new change-set stream that starts with the list's current items.
    /// </summary>
    private static IObservable<IChangeSet<FileTransferDetails>> ConnectFileTransferList(IObservableList<FileTransferDetails> sourceList)
    {
        return sourceList.Connect();
    }

    /// <summary>
    /// Additions and removals go through Edit so subscribers receive each change as one change set.
    /// </summary>
    private static void AddFileTransfer(ISourceList<FileTransferDetails> sourceList, FileTransferDetails fileTransferDetails)
    {
        sourceList.Edit(innerList => innerList.Add(fileTransferDetails));
     }

    private static void RemoveFileTransfer(ISourceList<FileTransferDetails> sourceList, FileTransferDetails fileTransferDetails)
    {
        sourceList.Edit(innerList => innerList.Remove(fileTransferDetails));
    }

    private static void ClearFileTransferList(ISourceList<FileTransferDetails> sourceList)
    {
        sourceList.Edit(innerList => innerList.Clear());
    } 
    #endregion

    /// <summary>
    /// This hides rather than overrides the base Dispose. Because the class re-lists IDisposable,
    /// calls through that interface or through this type clear both lists, so subscribers see the
    /// removals before the base session is disposed.
    /// </summary>
    public new void Dispose()
    {
        ClearFileTransferList(_outgoingFileTransferSourceList);
        ClearFileTransferList(_incomingFileTransferSourceList);

        base.Dispose();
    }

}
