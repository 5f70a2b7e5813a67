/*
 * Copies a chat message's sender name, text, peer Jabber ID and time into a notification at
 * construction. Later changes to the message object do not show up here.
 */
using CYTEREN.Domain.Models.Chat;
using CYTEREN.UI.Various;
using System;
using INotification = CYTEREN.UI.Services.Notifications.Models.INotification;

namespace CYTEREN.UI.Models.Notifications
{
    public class ChatMessageNotification : INotification
    {
        public Uri ImageUri { get; }
        public string Title { get; }
        public string Message { get; }
        public string JabberId { get; }
        public DateTime Timestamp { get; }

        public ChatMessageNotification(ChatMessage chatMessage)
        {
            // Every chat notification gets the same chat icon, whoever the sender is.
            ImageUri = ImageManager.GetIconUri("chat.svg", false);
            Title = chatMessage.DisplayName;
            Message = chatMessage.MessageText;
            JabberId = chatMessage.PeerJabberId;
            Timestamp = chatMessage.Timestamp;
        }
    }
}
