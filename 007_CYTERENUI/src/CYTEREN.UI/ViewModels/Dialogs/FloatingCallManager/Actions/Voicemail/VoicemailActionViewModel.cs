/*
 * Voicemail call action that is visible only while the call state is AvailableEntered. Its own
 * command does nothing, and the actual transfer runs through the VoicemailActionMenuViewModel it
 * creates and owns.
 */
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Voicemail;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Voicemail
{
    public class VoicemailActionViewModel : CallActionViewModel, ISelectableAction
    {
        private bool _disposed;

        public VoicemailActionViewModel(CallGroupProxy callGroupProxy) : base(callGroupProxy)
        {
            // One menu per action, built for the same call group and disposed together with this
            // action.
            MenuViewModel = new VoicemailActionMenuViewModel(callGroupProxy);
            Command = CommandUtils.CreateEmptyCommand();
        }

        /// <summary>
        /// Index value 2 that this action reports for ICallActionViewModel.
        /// </summary>
        public override int Index => 2;

        public DisposableReactiveObject MenuViewModel { get; }

        public override ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Command { get; }

        protected override bool DetermineVisibility(OneHubCallState callState, CallParticipantProxy callParticipantProxy)
        {
            // Every other state, and the participant argument, is ignored.
            return callState == OneHubCallState.AvailableEntered;
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Disposes the owned menu and the empty command, then base.Dispose ends the
                    // IsVisible subscription.
                    MenuViewModel?.Dispose();
                    Command?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
