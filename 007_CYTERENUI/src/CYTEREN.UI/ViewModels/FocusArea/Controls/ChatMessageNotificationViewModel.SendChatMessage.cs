/*
 * Sends the typed message to the notification's Jabber ID and, once the send is done, runs the
 * success handler.
 */
using CYTEREN.Utils;

namespace CYTEREN.UI.ViewModels.FocusArea.Controls;

public partial class ChatMessageNotificationViewModel
{
    private void SendChatMessage()
    {
        _chatService.SendMessageAsync(Notification.JabberId, ChatMessageToSend)
            .Await(WhenSendChatMessageIsSuccessfulExecute);
    }
}
