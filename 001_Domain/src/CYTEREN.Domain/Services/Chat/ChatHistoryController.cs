using System;
using System.Collections.Generic;
using System.Linq;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Models.Chat;
using CYTEREN.Domain.Services.Chat.Models;

namespace CYTEREN.Domain.Services.Chat;

/// <summary>
/// The chat history of the logged-in user: the conversations with peers, their messages (each once) and when the
/// server's archive was read last. It is kept in memory from <see cref="OpenDatabase"/> to <see cref="CloseDatabase"/>.
/// </summary>
internal class ChatHistoryController : IDisposable
{
    private readonly NLog.Logger _logger;
    private readonly Dictionary<string, ChatSession> _chatSessions = new();
    /// <summary>
    /// Keyed by MessageHash, so a message added again is stored once. TryAdd keeps the first copy
    /// and ignores later ones with the same hash.
    /// </summary>
    private readonly Dictionary<string, ChatMessage> _chatMessagesByHash = new();
    /// <summary>
    /// MinValue means "never synchronized". Clear resets to it, so a newly opened history is
    /// synchronized from the start.
    /// </summary>
    private DateTime _lastSynchronizationTimestampUtc = DateTime.MinValue;
    private string _databaseName;

    internal ChatHistoryController(ChatService chatService, string agentName)
    {
        _logger = NLogConfigurator.GetLogger4CurrentClass(agentName ?? string.Empty);
    }

    internal bool UseChatHistory { get; set; }

    /// <summary>
    /// Both conditions are needed. Before OpenDatabase and after CloseDatabase, sessions come back
    /// null and added messages are dropped.
    /// </summary>
    private bool IsOpen => UseChatHistory && _databaseName != null;

    internal void OpenDatabase(string databaseName)
    {
        _logger.Debug(databaseName);
        // _chatSessions is the one lock for all state here, including _chatMessagesByHash and the
        // database name.
        lock (_chatSessions)
        {
            // Clearing before the name changes keeps one login's conversations and messages out of
            // the next.
            Clear();
            _databaseName = databaseName;
        }
    }

    internal void CloseDatabase()
    {
        _logger.Debug(_databaseName ?? string.Empty);
        lock (_chatSessions)
        {
            Clear();
            _databaseName = null;
        }
    }

    private void Clear()
    {
        _chatSessions.Clear();
        _chatMessagesByHash.Clear();
        _lastSynchronizationTimestampUtc = DateTime.MinValue;
    }

    internal DateTime GetLastSynchronizationTimestampUtc() => _lastSynchronizationTimestampUtc;

    internal void UpdateLastSynchronizationTimestampUtc(DateTime lastSynchronizationTimestampUtc)
    {
        _lastSynchronizationTimestampUtc = lastSynchronizationTimestampUtc;
    }

    /// <summary>The conversation with the peer; a new one is made (hidden if asked) when there is none.</summary>
    internal ChatSession TryGetChatSession(string peerJabberId, bool createHidden, bool isInitializing)
    {
        lock (_chatSessions)
        {
            if (!IsOpen)
            {
                return null;
            }

            if (!_chatSessions.TryGetValue(peerJabberId, out var chatSession))
            {
                // The hidden flag applies only when the session is created; an existing session is
                // returned as it is.
                chatSession = _chatSessions[peerJabberId] = new ChatSession(peerJabberId, createHidden);
            }

            return chatSession;
        }
    }

    internal List<string> GetPeerJabberIds()
    {
        lock (_chatSessions)
        {
            return _chatSessions.Keys.ToList();
        }
    }

    internal void AddMessage(ChatMessage chatMessage)
    {
        lock (_chatSessions)
        {
            if (IsOpen)
            {
                _chatMessagesByHash.TryAdd(chatMessage.MessageHash, chatMessage);
            }
        }
    }

    /// <summary>The newest messages first, of one peer or of all (no peer given), holding the search text if one is given.</summary>
    internal List<ChatMessage> GetMessages(string peerJabberId, string searchString, int offset, int count)
    {
        lock (_chatSessions)
        {
            // Filtering and newest-first ordering happen before Skip/Take, so offset counts into
            // the newest-first matches. With offset 25 and count 25 this gives matches 26 to 50. A
            // null or empty peer or search string matches everything, and text matching ignores
            // case using the current culture.
            return _chatMessagesByHash.Values
                .Where(m => string.IsNullOrEmpty(peerJabberId) || m.PeerJabberId == peerJabberId)
                .Where(m => string.IsNullOrEmpty(searchString) || m.MessageText.Contains(searchString, StringComparison.CurrentCultureIgnoreCase))
                .OrderByDescending(m => m.Timestamp)
                .Skip(offset)
                .Take(count)
                .ToList();
        }
    }

    public void Dispose()
    {
        CloseDatabase();
    }
}
