/*
 * One contact row in the contact tab. It shows the participant's display name and offers a command
 * that asks the owning dialog to open a one-to-one chat with that participant.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using CYTEREN.Domain.Services.Chat.Models;

namespace CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs.Controls
{
    public class AddPeerToPeerChatSessionEntityFieldViewModel
    {
        private readonly AddChatSessionViewModel _addChatSession;
        private readonly ChatParticipant _chatParticipant;
        
        public string DisplayName => _chatParticipant.DisplayName;
        
        public ICommand CommandOpenChatSession { get; }
        
        public AddPeerToPeerChatSessionEntityFieldViewModel(AddChatSessionViewModel addChatSession, ChatParticipant chatParticipant)
        {
            _addChatSession = addChatSession;
            _chatParticipant = chatParticipant;
            
            // While the task runs, ReactiveCommand reports that it cannot execute, so a double
            // click does not open the session twice.
            CommandOpenChatSession = ReactiveCommand.CreateFromTask(OpenChatSessionAsync);
        }

        private async Task OpenChatSessionAsync()
        {
            var jabberId = _chatParticipant.JabberId;
            // Participants with a null or empty id do nothing, and the dialog stays open.
            if (string.IsNullOrEmpty(jabberId))
            {
                return;
            }

            await _addChatSession.OpenChatSessionAsync(jabberId);
        }
    }
}
