/*
 * Groups the messages of one search hit under the collection's title and timestamp. Each message
 * is wrapped in a ChatMessageViewModel once, at construction, into a fixed list, while Title and
 * Timestamp read through to the collection on every access.
 */
using CYTEREN.Domain.Services.Chat.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYTEREN.UI.ViewModels.Widgets.Chat.Controls
{
    public class ChatSearchResultViewModel
    {
        private readonly ChatMessageCollection _messageCollection;

        public string Title => _messageCollection.Title;
        public DateTime Timestamp => _messageCollection.Timestamp;
        public List<ChatMessageViewModel> ChatSearchResultMessages { get; }

        public ChatSearchResultViewModel(ChatMessageCollection messageCollection)
        {
            _messageCollection = messageCollection;
            ChatSearchResultMessages = messageCollection.ChatMessages.Select(msg =>
                new ChatMessageViewModel(msg)).ToList();
        }
    }
}
