/*
 * Holds one conversation's messages in a DynamicData source list and offers them as streams: the
 * newest message, whether any message is unseen, and the raw change sets. Messages come in through
 * AddSentChatMessage and AddReceivedChatMessage, which skip a message whose hash is already held
 * unless forced. In a one-to-one conversation each added message also goes to the chat service's
 * history controller, and older messages can be paged back in from there. The hidden flag, peer
 * name and subject each have their own stream, and the class is also a queue of async actions,
 * with queueing begun in its constructor.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Models.Chat;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.Domain.Services.Common.Utils;
using org.jxmpp.jid;

namespace CYTEREN.Domain.Services.Chat;

/// <summary>
/// A conversation with one peer or in one chat room: its messages, each once.
/// Messages of a conversation with a peer go to the chat history too.
/// </summary>
public abstract class BaseChatSession : AsyncQueue<Func<Task>>
{
    private readonly BareJid _ownBareJid;
    private readonly ChatSession _chatSession;
    private readonly bool _isMultiUserChat;
    private readonly ISourceList<ChatMessage> _chatMessages = new SourceList<ChatMessage>();
    /// <summary>
    /// Starts from the stored conversation's hidden flag, or false when there is none, and replays
    /// the current value to new subscribers.
    /// </summary>
    private readonly BehaviorSubject<bool> _isHiddenChanged;
    /// <summary>
    /// A plain subject: the name set in the constructor is emitted before anyone can subscribe, and
    /// late subscribers get no current value.
    /// </summary>
    private readonly Subject<string> _peerNameChanged = new();
    private readonly Subject<string> _subjectChanged = new();
    private string _peerName;
    private string _subject;

    protected BaseChatSession(ChatService chatService, BareJid ownBareJid, BareJid peerBareJid, string peerName, ChatSession chatSession,
        bool isMultiUserChat)
    {
        ChatService = chatService;
        _ownBareJid = ownBareJid;
        PeerBareJid = peerBareJid;
        PeerName = peerName;
        _chatSession = chatSession;
        // With no stored conversation, showing or hiding changes only this stream.
        _isHiddenChanged = new BehaviorSubject<bool>(chatSession?.IsHidden ?? false);
        _isMultiUserChat = isMultiUserChat;
        BeginQueueing();
    }

    internal ChatService ChatService { get; }

    public BareJid PeerBareJid { get; }

    public string PeerJabberId => PeerBareJid.toString();

    public string PeerName
    {
        get => _peerName;
        internal set
        {
            _peerName = value;
            _peerNameChanged.OnNext(value);
        }
    }

    public IObservable<string> HasPeerNameChanged => _peerNameChanged.AsObservable();

    public string Subject
    {
        get => _subject;
        protected set
        {
            _subject = value;
            _subjectChanged.OnNext(value);
        }
    }

    public IObservable<string> HasSubjectChanged => _subjectChanged.AsObservable();

    public bool IsHidden => _isHiddenChanged.Value;

    public IObservable<bool> IsHiddenChanged => _isHiddenChanged.AsObservable();

    /// <summary>The newest message of the conversation, if any.</summary>
    public ChatMessage? LastChatMessage => _chatMessages.Items.OrderBy(chatMessage => chatMessage.Timestamp).LastOrDefault();

    /// <summary>
    /// Emits the newest message on every change to the list, not only when the newest message
    /// itself changes.
    /// </summary>
    public IObservable<ChatMessage?> LastChatMessageChanged => _chatMessages.Connect().Select(_ => LastChatMessage);

    /// <summary>
    /// AutoRefreshOnObservable re-emits when any held message's seen flag changes, so marking a
    /// message as seen updates the unread state even though the list itself does not change.
    /// </summary>
    public IObservable<bool> HasNewMessagesChanged =>
        _chatMessages.Connect().AutoRefreshOnObservable(chatMessage => chatMessage.HasSeenChanged).Select(_ => HasNewMessages);

    /// <summary>The address the last message came from.</summary>
    public Jid LastReceivedJabberId { get; private set; }

    public IObservable<IChangeSet<ChatMessage>> Connect()
    {
        return _chatMessages.Connect();
    }

    public abstract Task<int> SendChatMessageAsync(string messageText, string threadId = null);

    public async Task<ErrorCode> SendChatMessageAsync(string messageText) => (ErrorCode)await SendChatMessageAsync(messageText, null);

    public void ShowChatSession()
    {
        _chatSession?.SetIsHidden(false);
        _isHiddenChanged.OnNext(false);
    }

    public void HideChatSession()
    {
        _chatSession?.SetIsHidden(true);
        _isHiddenChanged.OnNext(true);
    }

    /// <summary>Adds up to count older messages of the conversation from the chat history; false when there were none.</summary>
    public async Task<bool> LoadMoreMessagesFromHistoryAsync(int count)
    {
        // A chat room never stores its messages in the history, so there is nothing there to page
        // back in.
        if (_isMultiUserChat)
        {
            return false;
        }

        // The offset is the number of messages already held, so each call asks for the next older
        // page. For example, with 20 held and a count of 10, the history returns entries 21 to 30,
        // newest first.
        var olderMessages = await Task.Run(() => ChatService.ChatHistoryController.GetMessages(PeerJabberId, null, _chatMessages.Count, count));
        var added = false;
        lock (_chatMessages)
        {
            // Messages whose hash is already held are skipped, so a page that overlaps the held
            // messages adds only the new ones.
            foreach (var chatMessage in olderMessages.Where(m => _chatMessages.Items.All(held => held.MessageHash != m.MessageHash)))
            {
                _chatMessages.Add(chatMessage);
                added = true;
            }
        }

        return added;
    }

    /// <summary>
    /// Forced adds can leave several held messages with the same hash, so each of them is marked.
    /// </summary>
    internal void SetMessageSeen(string messageHash)
    {
        foreach (var chatMessage in _chatMessages.Items.Where(chatMessage => chatMessage.MessageHash == messageHash))
        {
            chatMessage.SetSeen(true);
        }
    }

    public bool HasNewMessages => _chatMessages.Items.Any(chatMessage => !chatMessage.Seen);

    public void SetAllMessagesSeen()
    {
        foreach (var chatMessage in _chatMessages.Items)
        {
            chatMessage.SetSeen(true);
        }
    }

    internal void AddSentChatMessage(string stanzaId, string messageText, DateTime timestamp)
    {
        AddChatMessage(new ChatMessage(_ownBareJid, PeerBareJid, stanzaId, messageText, true, timestamp, true, ChatService.DisplayName), false);
    }

    /// <summary>Adds a received message; one that is there already is added again only if forced.</summary>
    internal void AddReceivedChatMessage(BareJid from, string stanzaId, string messageText, DateTime timestamp, string displayName, bool force)
    {
        // Recorded even when the message turns out to be a duplicate and is not added.
        LastReceivedJabberId = from;
        AddChatMessage(new ChatMessage(_ownBareJid, from, stanzaId, messageText, false, timestamp, false, displayName), force);
    }

    private void AddChatMessage(ChatMessage chatMessage, bool force)
    {
        lock (_chatMessages)
        {
            // Passing force lets a message in as a second copy even when its hash is already held.
            if (!force && _chatMessages.Items.Any(m => m.MessageHash == chatMessage.MessageHash))
            {
                return;
            }

            _chatMessages.Add(chatMessage);
        }

        // Runs outside the lock and only for a message that was actually added, and only in a
        // one-to-one conversation.
        if (!_isMultiUserChat)
        {
            ChatService.ChatHistoryController.AddMessage(chatMessage);
        }
    }

    /// <summary>
    /// Runs one queued action and completes when that action completes.
    /// </summary>
    protected override async Task HandleQueuedObjectAsync(Func<Task> queuedObject)
    {
        await queuedObject();
    }
}
