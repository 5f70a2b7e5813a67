using System;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.UI.Various;

namespace CYTEREN.UI.Services.Notifications.Models;

/// <summary>
/// Provides access to chat message notification.
/// </summary>
public class ChatMessageNotification : INotification
{
    private readonly ChatMessage _chatMessage;

    public ChatMessageNotification(ChatMessage chatMessage)
    {
        _chatMessage = chatMessage;
        // Every chat notification gets the same chat icon, resolved once here. All other
        // properties read from the wrapped message on each access.
        ImageUri = ImageManager.GetImageUri("chat.svg", ImageCategory.Chat);
    }

    /// <summary>
    /// Gets the image for the notification.
    /// </summary>
    public Uri ImageUri { get; }

    /// <summary>
    /// Id is the message hash and may be null, so it cannot be relied on to tell chat notifications
    /// apart.
    /// </summary>
    public string? Id => _chatMessage.MessageHash;

    /// <summary>
    /// Gets title to display.
    /// </summary>
    public string Title => _chatMessage.DisplayName;

    public string Message => _chatMessage.MessageText;

    public string JabberId => _chatMessage.PeerJabberId;
    public DateTime Timestamp => _chatMessage.Timestamp;
}
