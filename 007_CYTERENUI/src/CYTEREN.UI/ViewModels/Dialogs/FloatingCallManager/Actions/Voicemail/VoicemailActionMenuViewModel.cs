/*
 * Menu behind the voicemail call action that lists the available mailboxes and transfers the call
 * group's primary participant to one of them. The mailbox list is fetched once when the menu is
 * constructed. The transfer command takes the mailbox id as its parameter.
 */
using System.Collections.Generic;
using System.Reactive;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.Domain.Services.Voicemail;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using ReactiveUI;
using System.Threading.Tasks;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Voicemail
{
    public class VoicemailActionMenuViewModel : DisposableReactiveObject
    {
        private bool _disposed;
        private readonly IPhoneService _phoneService;
        private readonly CallGroupProxy _callGroupProxy;

        /// <summary>
        /// Snapshot taken in the constructor; mailboxes added or removed later do not appear until
        /// a new menu is built.
        /// </summary>
        public List<OneHubMailbox> Mailboxes { get; }

        public ReactiveCommand<string, System.Reactive.Unit> CommandTransferToMailbox { get; }

        public VoicemailActionMenuViewModel(CallGroupProxy callGroupProxy,
            IOneHubVoicemailService? oneHubVoicemailService = null,
            IPhoneService? phoneService = null)
        {
            _phoneService = ValidateUtils.EnsureService(phoneService);
            oneHubVoicemailService = ValidateUtils.EnsureService(oneHubVoicemailService);

            _callGroupProxy = callGroupProxy;
            Mailboxes = oneHubVoicemailService.GetMailboxes();

            // The command parameter is the mailbox id, passed straight through to the transfer
            // call.
            CommandTransferToMailbox = ReactiveCommand.CreateFromTask<string>(TransferToMailboxAsync);
        }

        private async Task TransferToMailboxAsync(string mailboxId)
        {
            // The primary participant id is read when the command executes, not when the menu is
            // created, so it follows changes in the call group.
            await _phoneService.TransferToVoicemailBoxAsync(_callGroupProxy.PrimaryCallParticipantId, mailboxId);
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Disposing the command ends its execution observables; the guard keeps a
                    // repeat call from doing it twice.
                    CommandTransferToMailbox?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
