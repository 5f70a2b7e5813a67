/*
 * Backs a voicemail menu that lists the cached mailboxes and transfers the participant's call to a
 * mailbox chosen by id. MailboxInfos is fetched once at construction and is not refreshed here.
 */
using System.Collections.Generic;
using System.Reactive;
using ReactiveUI;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Phone.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using Splat;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions
{
    public class VoicemailActionMenuViewModel : Base.CallGroupActionMenuViewModel
    {
        private readonly string _callParticipantId;
        private readonly IPhoneService _phoneService;

        private bool _disposed;

        public List<UciMailbox> MailboxInfos { get; }
        public ReactiveCommand<string, Unit> TransferToMailboxCommand { get; }

        public VoicemailActionMenuViewModel(string callParticipantId, IUciVoicemailListService uciVoicemailListService = null, IPhoneService phoneService = null)
        {
            _callParticipantId = callParticipantId;

            uciVoicemailListService = uciVoicemailListService ?? Locator.Current.GetService<IUciVoicemailListService>();
            _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();

            // Stays null when no voicemail list service resolves, so anything binding to it must
            // handle null.
            MailboxInfos = uciVoicemailListService?.GetCachedMailboxes();

            TransferToMailboxCommand = ReactiveCommand.Create<string>(TransferToVoicemailBox);
        }

        /// <summary>
        /// The mailbox id arrives as the command parameter. With no phone service, the transfer is
        /// silently skipped.
        /// </summary>
        private void TransferToVoicemailBox(string mailboxId)
        {
            _phoneService?.TransferToVoicemailBox(_callParticipantId, mailboxId);
        }

        /// <summary>
        /// Only the command needs disposing, and the guard limits that to one time while
        /// base.Dispose runs on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    TransferToMailboxCommand?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
