/*
 * Dialog that hosts one chat session's content. Opening it marks every message in that session as
 * seen and clears the peer's chat notifications. Disposing it disposes the content and the
 * content's field view model.
 */
using CYTEREN.Localization;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Services.Notifications;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.UI.ViewModels.Widgets.Chat.Controls;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs
{
    public class ChatConversationViewModel : DialogViewModel
    {
        private readonly INotificationService _notificationService;
        private bool _disposed;
        
        public override DialogProperties? DialogProperties => new()
        {
            Title = LocalizationResource.CommonChat,
            Width = 550,
            MinWidth = 375,
            Height = 650,
            MinHeight = 375
        };
        
        public ChatSessionContentViewModel ChatSessionContent { get; }

        public ChatConversationViewModel(ChatSessionContentViewModel chatSessionContent, INotificationService? notificationService = null)
        {
            _notificationService = notificationService ?? Locator.Current.GetService<INotificationService>();
            ChatSessionContent = chatSessionContent;
            // Messages count as seen as soon as the dialog is constructed, not when it is first
            // shown.
            UpdateSeenMessages();
        }

        /// <summary>
        /// If the content or its field view model is null, no messages are marked.
        /// ClearChatNotifications is still called, with a null peer id.
        /// </summary>
        private void UpdateSeenMessages()
        {
            var chatSessionFieldViewModel = ChatSessionContent?.ChatSessionFieldViewModel;
            chatSessionFieldViewModel?.ChatSession.SetAllMessagesSeen();
            _notificationService.ClearChatNotifications(chatSessionFieldViewModel?.PeerJabberId);
        }
        
        protected override void Dispose(bool disposing)
        {
            if(!_disposed)
            {
                if (disposing)
                {
                    // The field view model is disposed before the content that holds it.
                    ChatSessionContent.ChatSessionFieldViewModel?.Dispose();
                    ChatSessionContent?.Dispose();
                }

                _disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
