/*
 * Shows one call participant's card and wires it to its view model. On each activation the
 * constructor binds buttons to commands, maps names, numbers and the avatar into text and image
 * elements, and routes the context-menu event to a shared helper. Every subscription is tied to
 * the activation's disposable, so all are dropped when the view deactivates and rebuilt on the
 * next activation.
 */
using System;
using CYTEREN.Localization;
using CYTEREN.UI.Helper;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using System.Reactive.Linq;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager
{
    /// <summary>
    /// Interaction logic for CallParticipantView.xaml
    /// </summary>
    public partial class CallParticipantView : ReactiveUserControl<CallParticipantViewModel>
    {
        public CallParticipantView()
        {
            InitializeComponent();
            // Everything inside this block runs again on each activation, so bindings are not
            // duplicated across activations.
            this.WhenActivated(disposable =>
            {
                // The menu entries are read when the menu opens, not at binding time; a missing
                // view model passes null entries to the helper.
                ControlCallParticipant.Events().ContextMenuOpening.Subscribe(e => ContextMenuHelper.ShowContextMenu(e, this, ViewModel?.ContextMenuEntries)).DisposeWith(disposable);

                this.BindCommand(ViewModel, vm => vm.MuteSpeakerCommand, v => v.ButtonMuteSpeaker).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.MuteMicrophoneCommand, v => v.ButtonMuteMicrophone).DisposeWith(disposable);
                // The moderator mute buttons share the same commands as the plain mute buttons, so
                // both drive identical logic and enablement.
                this.BindCommand(ViewModel, vm => vm.MuteSpeakerCommand, v => v.ButtonMuteSpeakerModerator).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.RaiseHandCommand, v => v.ButtonRaiseHand).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.MuteMicrophoneCommand, v => v.ButtonMuteMicrophoneModerator).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.ReleaseConferenceSpeakerCommand, v => v.ButtonReleaseConferenceSpeakerModerator).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.ReleaseConferenceMicrophoneCommand, v => v.ButtonReleaseConferenceMicrophoneModerator).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.CommandToggleMicrophone, v => v.ButtonMicrophone).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.CommandAnswerCall, v => v.ButtonAnswer).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.CommandHangupCall, v => v.ButtonHangup).DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.Avatar, view => view.ImageAvatar.ImageSource).DisposeWith(disposable);
                // An empty peer name shows the localized "unknown" text unless the call is on
                // hold. For example, empty name and Ringing shows "unknown", while empty name and
                // Hold shows the empty name.
                this.WhenAnyValue(x => x.ViewModel.CallParticipantProxy.PeerName, x => x.ViewModel.CallParticipantProxy.CallState,
                        (peerName, callState) => string.IsNullOrEmpty(peerName) && callState != Domain.Services.Call.Models.OneHubCallState.Hold ? LocalizationResource.CommonUnknown : peerName)
                        .BindTo(this, x => x.TextBlockName.Text)
                        .DisposeWith(disposable);
                // Uses the same rule as the name text so the tooltip always matches what is
                // displayed.
                this.WhenAnyValue(x => x.ViewModel.CallParticipantProxy.PeerName, x => x.ViewModel.CallParticipantProxy.CallState,
                        (peerName, callState) => string.IsNullOrEmpty(peerName) && callState != Domain.Services.Call.Models.OneHubCallState.Hold ? LocalizationResource.CommonUnknown : peerName)
                        .BindTo(this, x => x.TextBlockName.ToolTip)
                        .DisposeWith(disposable);
                this.OneWayBind(ViewModel, viewModel => viewModel.CallParticipantProxy.PeerNumber, view => view.TextBlockNumber.Text).DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.CallParticipantProxy.OwnNumber, view => view.TextBlockOwnNumber.Text).DisposeWith(disposable);
                this.OneWayBind(ViewModel, viewModel => viewModel.CallParticipantProxy.OwnNumber, view => view.TextBlockOwnNumber.ToolTip).DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.CallParticipantProxy.OwnName, view => view.TextBlockOwnName.Text).DisposeWith(disposable);
                this.OneWayBind(ViewModel, viewModel => viewModel.CallParticipantProxy.OwnName, view => view.TextBlockOwnName.ToolTip).DisposeWith(disposable);

                // The condition is true when the call is ringing or cannot be accepted, and the
                // inverse hint then hides the background image. It stays visible only for a
                // non-ringing call that can be accepted.
                this.WhenAnyValue(x => x.ViewModel.CallParticipantProxy.CallState, x => x.ViewModel.CanAccept, (callState, canAccept) => callState == Domain.Services.Call.Models.OneHubCallState.Ringing || !canAccept)
                        .BindTo(this, x => x.ImageBackground.Visibility, BooleanToVisibilityHint.Inverse, new BooleanToVisibilityTypeConverter())
                        .DisposeWith(disposable);

                // Mirroring the view model into DataContext lets plain XAML bindings in the markup
                // resolve against the same object as these code bindings.
                this.WhenAnyValue(x => x.ViewModel)
                        .BindTo(this, x => x.DataContext)
                        .DisposeWith(disposable);
            });
        }
    }
}
