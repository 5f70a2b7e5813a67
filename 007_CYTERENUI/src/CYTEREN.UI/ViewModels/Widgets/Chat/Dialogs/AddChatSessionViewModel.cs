/*
 * Dialog for starting a chat. It fetches the participant list from the chat service once and gives
 * it to two tabs, one for a single contact and one for a group. The tabs call back into the two
 * methods here. Each method opens or creates the session through the chat service and then closes
 * the dialog with a null result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs.Controls;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs
{
    public class AddChatSessionViewModel : DialogViewModel
    {
        private readonly IChatService _chatService;
        
        public override DialogType DialogType => DialogType.Close;
        /// <summary>
        /// A new properties object is built each time this is read.
        /// </summary>
        public override DialogProperties? DialogProperties => new()
        {
            Title = LocalizationResource.TitleAddChatSession,
            Width = 462,
            Height = 646
        };
        
        public List<AddChatSessionTabViewModel> AddChatSessionChoices { get; }
        
        public AddChatSessionViewModel(IChatService? chatService = null)
        {
            _chatService = chatService ?? Locator.Current.GetService<IChatService>();
            // The list is null when no service was resolved. Both tabs receive that same list
            // instance.
            var chatParticipants = _chatService?.GetAllAvailableChatParticipants();
            
            AddChatSessionChoices = new List<AddChatSessionTabViewModel>
            {
                new AddPeerToPeerChatSessionTabViewModel(this, chatParticipants),
                new AddTemporaryMultiUserChatSessionTabViewModel(this, chatParticipants)
            };
        }

        /// <summary>
        /// If opening the session throws, the exception propagates before CloseDialog, so the
        /// dialog stays open.
        /// </summary>
        public async Task OpenChatSessionAsync(string jabberId)
        {
            await _chatService.OpenPeer2PeerChatSessionAsync(jabberId, true);
            CloseDialog(null);
        }

        public async Task OpenTemporaryMultiUserChatAsync(string subject, List<string> jabberIds)
        {
            // The metric is recorded before the chat is created, so it is counted even when
            // creation fails.
            Tracking.TrackMetrics("AddChatGroup");
            var temporaryMultiUserChat = await _chatService.CreateTemporaryMultiUserChatAsync(subject);
            // All invitations are sent concurrently, and the method waits for every one of them. A
            // failure propagates and skips closing the dialog.
            await Task.WhenAll(jabberIds.Select(jabberId => temporaryMultiUserChat.InviteToMultiUserChatSessionAsync(jabberId)));
            
            temporaryMultiUserChat.UpdateTemporaryMultiUserChatSubject(jabberIds).Await();

            CloseDialog(null);
        }
    }
}
