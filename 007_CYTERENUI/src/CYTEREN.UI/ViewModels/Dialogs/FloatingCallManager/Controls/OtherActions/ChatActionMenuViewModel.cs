/*
 * Backs the chat entry of the call group action menu. It holds a draft message for a chat partner
 * identified by a jabber id and offers a send command that is enabled only while the draft is
 * non-empty. A successful send clears the draft through SendChatMessageResult, which in turn
 * disables the command again.
 */
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Services.Chat.Interfaces;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions.Base;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions
{
    public partial class ChatActionMenuViewModel : CallGroupActionMenuViewModel
    {
        #region -- Services --

        private readonly IChatService _chatService;

        #endregion

        #region -- Fields --

        private bool _disposed;
        private readonly string _jabberId;

        #endregion

        #region -- Properties --

        [Reactive]
        public string ChatMessageToSend { get; set; }

        public ReactiveCommand<Unit, Unit> CommandSendMessage { get; }

        #endregion

        private readonly NLog.Logger _logger = NLogConfigurator.GetLogger4CurrentClass();

        #region -- Constructors --

        public ChatActionMenuViewModel(string jabberId, IChatService chatService = null)
        {
            // Without an injected service, IChatService is resolved from the Splat locator.
            _chatService = chatService ?? Splat.Locator.Current.GetService<IChatService>();
            _jabberId = jabberId;

            // Only null and empty text count as invalid, so text made up only of whitespace still
            // enables sending.
            var isMessageValid = this.WhenAnyValue(x => x.ChatMessageToSend).Select(messageText => !string.IsNullOrEmpty(messageText));

            CommandSendMessage = ReactiveCommand.Create(SendChatMessage, isMessageValid);
        }

        #endregion

        #region -- Overrides --

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    CommandSendMessage?.Dispose();
                }

                _disposed = true;
            }
            
            base.Dispose(disposing);
        }

        private void SendChatMessageResult(bool isSuccessful)
        {
            // A failed send keeps the draft text unchanged.
            if (isSuccessful)
                ChatMessageToSend = string.Empty;
        }

        #endregion
    }
}
