/*
 * Groups one peer's chat messages under a timestamp. The title comes from the display name of the
 * first incoming message.
 */
using System;
using System.Collections.Generic;

namespace CYTEREN.Domain.Services.Chat.Models;

public class ChatMessageCollection
{
    public string Title { get; internal set; }
    public string PeerJabberId { get; }
    public DateTime Timestamp { get; }
    public List<ChatMessage> ChatMessages { get; } = new();

    internal ChatMessageCollection(string peerJabberId, DateTime timestamp)
    {
        PeerJabberId = peerJabberId;
        Timestamp = timestamp;
    }

    /// <summary>
    /// The title is set only while it is still empty and only from an incoming message. An inbound
    /// message with an empty display name leaves the title open for the next one.
    /// </summary>
    internal void AddChatMessage(ChatMessage chatMessage)
    {
        ChatMessages.Add(chatMessage);

        if (!string.IsNullOrEmpty(Title)) return;
        if (chatMessage.Outbound) return;
        Title = chatMessage.DisplayName;
    }
}
