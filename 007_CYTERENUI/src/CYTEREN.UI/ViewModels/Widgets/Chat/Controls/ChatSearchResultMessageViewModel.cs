/*
 * Turns a chat message from a search result into a read-only display item. The constructor copies
 * the sender name, time of day, text and direction, and marks the text as a file or plain message.
 */
using System;
using System.Windows;
using CYTEREN.Domain.Models.Chat;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.UI.Models.Chat;
using CYTEREN.UI.Various;

namespace CYTEREN.UI.ViewModels.Widgets.Chat.Controls
{
    public class ChatSearchResultMessageViewModel
    {
        public string Name { get; }
        public TimeSpan Time { get; }
        public string MessageText { get; }
        public bool Outbound { get; }
        public ChatMessageTextType ChatMessageTextType { get; private set; }

        public ChatSearchResultMessageViewModel(ChatMessage chatMessage)
        {
            Name = chatMessage.DisplayName;
            // Only the time of day is kept, so a timestamp at 14:05:30 becomes 14:05:30 on any
            // date.
            Time = chatMessage.Timestamp.TimeOfDay;
            MessageText = chatMessage.MessageText;
            Outbound = chatMessage.Outbound;

            SetChatMessageType(chatMessage.MessageText);
        }

        private void SetChatMessageType(string text)
        {
            if (!text.StartsWith("file:///"))
            {
                ChatMessageTextType = ChatMessageTextType.Default;
                return;
            }

            ChatMessageTextType = ChatMessageTextType.File;
        }
    }
}
