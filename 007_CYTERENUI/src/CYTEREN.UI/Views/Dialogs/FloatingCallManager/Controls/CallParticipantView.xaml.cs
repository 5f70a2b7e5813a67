/*
 * Wires a call participant's view model to its WPF controls each time the view is activated.
 * Opening the context menu hands the event to a helper along with the view model's menu entries.
 * Buttons are bound to view model commands, and participant data is pushed one-way into text
 * blocks, tooltips, the avatar image and a nested view host. Every subscription is added to the
 * activation disposable, so all of them are torn down together on deactivation.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.Helper;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Controls
{
    /// <summary>
    /// CallParticipantVew.xaml ist die Schnittstelle zwischen XAML und CallParticipantViewModel.
    /// </summary>
    public partial class CallParticipantView
    {
        #region Ctor

        public CallParticipantView()
        {
            // This creates the named XAML controls, such as ButtonChat and TextBlockName, that the
            // binding expressions below select by property.
            InitializeComponent();
            // The block runs on each activation, and registering everything with the disposable
            // keeps repeated activations from stacking duplicate subscriptions.
            this.WhenActivated(
                disposable =>
                    {
                        this.Events()
                            .ContextMenuOpening
                            .Subscribe(
                                e =>
                                {
                                    // The null-conditional passes null entries instead of throwing
                                    // when the menu opens before a view model is assigned.
                                    ContextMenuHelper.ShowContextMenu(e, this, ViewModel?.ContextMenuEntries );
                                })
                            .DisposeWith(disposable);

                        // Commands binden
                        this.BindCommand(
                            this.ViewModel,
                            viewModel => viewModel.MuteSpeakerCommand,
                            view => view.ButtonMuteSpeaker)
                            .DisposeWith(disposable);
                        // This binding and the one for ButtonMuteSpeaker above are the user's own
                        // controls; the moderator variants follow.
                        this.BindCommand(
                            this.ViewModel,
                            viewModel => viewModel.MuteMicrophoneCommand,
                            view => view.ButtonMuteMicrophone)
                            .DisposeWith(disposable);

                        // The moderator speaker button is bound to the same MuteSpeakerCommand as
                        // ButtonMuteSpeaker, so both buttons trigger one command and share its
                        // can-execute state.
                        this.BindCommand(
                            this.ViewModel,
                            viewModel => viewModel.MuteSpeakerCommand,
                            view => view.ButtonMuteSpeakerModerator)
                            .DisposeWith(disposable);
                        this.BindCommand(
                            this.ViewModel,
                            viewModel => viewModel.ChatCommand,
                            view => view.ButtonChat)
                            .DisposeWith(disposable);
                        this.BindCommand(
                            this.ViewModel,
                            viewModel => viewModel.RaiseHandCommand,
                            view => view.ButtonRaiseHand)
                            .DisposeWith(disposable);
                        // The moderator microphone button likewise shares MuteMicrophoneCommand
                        // with ButtonMuteMicrophone.
                        this.BindCommand(
                            this.ViewModel,
                            viewModel => viewModel.MuteMicrophoneCommand,
                            view => view.ButtonMuteMicrophoneModerator)
                            .DisposeWith(disposable);
                        // The two release commands have no non-moderator counterpart in this view.
                        this.BindCommand(
                            this.ViewModel,
                            viewModel => viewModel.ReleaseConferenceSpeakerCommand,
                            view => view.ButtonReleaseConferenceSpeakerModerator)
                            .DisposeWith(disposable);
                        this.BindCommand(
                            this.ViewModel,
                            viewModel => viewModel.ReleaseConferenceMicrophoneCommand,
                            view => view.ButtonReleaseConferenceMicrophoneModerator)
                            .DisposeWith(disposable);

                        // ViewModel-Zuweisungen mit der View verbinden
                        this.OneWayBind(
                                this.ViewModel,
                                viewModel => viewModel.Avatar,
                                view => view.ImageAvatar.ImageSource)
                            .DisposeWith(disposable);

                        // A null or empty PeerName falls back to the localized unknown text, so a
                        // PeerName of "" displays CommonUnknown rather than a blank name.
                        this.OneWayBind(
                                this.ViewModel,
                                viewModel => viewModel.CallParticipantProxy.PeerName,
                                view => view.TextBlockName.Text,
                                peerName => string.IsNullOrEmpty(peerName) ? LocalizationResource.CommonUnknown : peerName)
                            .DisposeWith(disposable);
                        // Unlike the name, the number has no fallback, so an empty PeerNumber
                        // leaves the text block empty.
                        this.OneWayBind(
                                this.ViewModel,
                                viewModel => viewModel.CallParticipantProxy.PeerNumber,
                                view => view.TextBlockNumber.Text)
                            .DisposeWith(disposable);
                        this.OneWayBind(
                                this.ViewModel,
                                viewModel => viewModel.CallParticipantProxy.OwnNumber,
                                view => view.TextBlockOwnNumber.Text)
                            .DisposeWith(disposable);
                        // OwnNumber is bound twice, so the tooltip always carries the same value
                        // as the visible text.
                        this.OneWayBind(
                                this.ViewModel,
                                viewModel => viewModel.CallParticipantProxy.OwnNumber,
                                view => view.TextBlockOwnNumber.ToolTip)
                            .DisposeWith(disposable);
                        this.OneWayBind(
                                this.ViewModel,
                                viewModel => viewModel.CallParticipantProxy.OwnName,
                                view => view.TextBlockOwnName.Text)
                            .DisposeWith(disposable);
                        // OwnName gets the same paired Text and ToolTip binding as OwnNumber.
                        this.OneWayBind(
                                this.ViewModel,
                                viewModel => viewModel.CallParticipantProxy.OwnName,
                                view => view.TextBlockOwnName.ToolTip)
                            .DisposeWith(disposable);
                        // The nested view host receives the CallAction view model, and ReactiveUI
                        // resolves the view that displays it.
                        this.OneWayBind(
                                this.ViewModel,
                                viewModel => viewModel.CallAction,
                                view => view.ViewHostCallAction.ViewModel)
                            .DisposeWith(disposable);

                        // WhenAnyValue emits the current ViewModel and every later replacement, so
                        // DataContext stays in step for plain XAML bindings that do not go through
                        // these typed bindings.
                        this.WhenAnyValue(x => x.ViewModel)
                            .BindTo(this, x => x.DataContext)
                            .DisposeWith(disposable);
                    });
        }
        #endregion
    }
}
