/*
 * A selectable participant row in the group tab. IsSelected raises change notifications, which the
 * tab uses to re-sort and to re-check the create command. GetJabberId returns the id to invite.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Chat.Models;

namespace CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs.Controls
{
    public class AddTemporaryMultiUserChatSessionEntityFieldViewModel : ReactiveObject
    {
        private readonly ChatParticipant _chatParticipant;
        
        [Reactive]
        public bool IsSelected { get; set; }
        public string DisplayName => _chatParticipant.DisplayName;
        
        public AddTemporaryMultiUserChatSessionEntityFieldViewModel(ChatParticipant chatParticipant)
        {
            _chatParticipant = chatParticipant;
        }

        public string GetJabberId()
        {
            return _chatParticipant.JabberId;
        }
    }
}
