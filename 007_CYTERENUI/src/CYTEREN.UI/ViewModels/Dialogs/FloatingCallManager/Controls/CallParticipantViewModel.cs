/*
 * Presents one participant of a call group in the floating call manager. It exposes the
 * participant's avatar, the current call action, a copy-number context menu entry and conference
 * controls as commands. Two Rx pipelines watch the CallParticipantProxy and feed the read-only
 * Avatar and CallAction properties on the UI scheduler. The commands send conference requests to
 * the phone service for this participant's id, gated on whether the call group user is conference
 * admin or the call is the user's own. Dispose tears down both pipelines and every command, then
 * disposes the participant proxy and the current call action.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Models.Uci.FunctionKeys;
using CYTEREN.Domain.Services.Phone.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Localization;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Utils;
using CYTEREN.UI.Various;
using CYTEREN.Utils;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls
{
    public class CallParticipantViewModel : DisposableReactiveObject
    {
        #region -- Services --

        private readonly IPhoneService _phoneService;
        private readonly IUciCallService _uciCallService;

        #endregion

        #region -- Fields --

        private bool _disposed;

        /// <summary>
        /// Each handle keeps its pipeline alive; disposing it stops further updates to Avatar or
        /// CallAction respectively.
        /// </summary>
        private readonly IDisposable _avatarSubscribe;
        private readonly IDisposable _callActionSubscribe;

        /// <summary>
        /// Held in a field because it is reachable only through the context menu entry, yet it
        /// still has to be disposed with the other commands.
        /// </summary>
        private readonly ReactiveCommand<Unit, Unit> _copyPhoneNumberCommand;

        private readonly CallGroupProxy _callGroupProxy;

        private readonly ImageSource _defaultAvatar;

        private readonly ICallActionViewModel _defaultCallAction;

        #endregion

        #region -- Properties --

        [ObservableAsProperty]
        public ImageSource Avatar { get; }

        [ObservableAsProperty]
        public ICallActionViewModel CallAction { get; }

        public CallParticipantProxy CallParticipantProxy { get; private set; }

        public List<ContextMenuEntry> ContextMenuEntries { get; }

        public ReactiveCommand<Unit, Unit> MuteSpeakerCommand { get; }

        public ReactiveCommand<Unit, Unit> MuteMicrophoneCommand { get; }

        public ReactiveCommand<Unit, Unit> ReleaseConferenceSpeakerCommand { get; }

        public ReactiveCommand<Unit, Unit> ReleaseConferenceMicrophoneCommand { get; }

        public ReactiveCommand<Unit, Unit> ChatCommand { get; }

        public ReactiveCommand<Unit, Unit> RaiseHandCommand { get; }

        #endregion

        #region -- Constructors --

        public CallParticipantViewModel(CallGroupProxy callGroupProxy, CallParticipantProxy callParticipantProxy,
            IPhoneService phoneService = null, IUciCallService uciCallService = null, IScheduler scheduler = null)
        {
            _callGroupProxy = callGroupProxy;
            CallParticipantProxy = callParticipantProxy;

            // Missing services are resolved from the Splat locator, so callers may pass only the
            // two proxies. An injected scheduler replaces both the taskpool and the main-thread
            // scheduler in the pipelines below.
            _phoneService = phoneService ?? Splat.Locator.Current.GetService<IPhoneService>();
            _uciCallService = uciCallService ?? Splat.Locator.Current.GetService<IUciCallService>();

            _copyPhoneNumberCommand = ReactiveCommand.Create(CopyPhoneNumber);

            ContextMenuEntries = new List<ContextMenuEntry>
            {
                new(LocalizationResource.CommonMenuItemCopyPhoneNumber, ImageManager.GetIconUri("copy.svg"), _copyPhoneNumberCommand)
            };

            // Avatar hash changes are throttled for 100 ms. If the hash changes three times within
            // that window, only the last value is turned into an image by GetAvatarAsync, and the
            // result is marshalled to the UI scheduler before it reaches Avatar.
            _avatarSubscribe = this.WhenAnyValue(x => x.CallParticipantProxy.PeerAvatarHash)
                .Throttle(TimeSpan.FromMilliseconds(100), scheduler ?? RxApp.TaskpoolScheduler)
                .SelectMany(GetAvatarAsync)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.Avatar);

            // CallAction is rebuilt by CallUtils whenever the participant's UCI call state or its
            // ability to answer changes. A null result is dropped, so the previously shown action
            // stays in place.
            _callActionSubscribe = this.WhenAnyValue(x => x.CallParticipantProxy.UciCallState, x => x.CallParticipantProxy.IsAnswerCallPossible,
                                                                      (uciCallState, isAnswerCallPossible) =>
                                                                      {
                                                                          return CallUtils.CreateCallAction(callGroupProxy, CallParticipantProxy, uciCallState, isAnswerCallPossible);
                                                                      })
                                       .WhereNotNull()
                                       .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                                       .ToPropertyEx(this, x => x.CallAction);

            // Raising a hand is allowed only while this participant is muted in the conference and
            // the call is the user's own. Muted with a call that is not the user's own yields
            // false.
            IObservable<bool> canRaiseHand = this.WhenAnyValue(x => x.CallParticipantProxy.IsConferenceMuted, x => x.CallParticipantProxy.IsOwnConferenceCall,
                                                               (isConferenceMuted, isOwnConferenceCall) => isConferenceMuted && isOwnConferenceCall);

            MuteSpeakerCommand = ReactiveCommand.Create(MuteSpeaker);

            MuteMicrophoneCommand = ReactiveCommand.Create(MuteMicrophone);

            ReleaseConferenceSpeakerCommand = ReactiveCommand.Create(ReleaseConferenceSpeaker);

            ReleaseConferenceMicrophoneCommand = ReactiveCommand.Create(ReleaseConferenceMicrophone);

            // The constant false can-execute observable keeps the chat command disabled in the
            // view.
            ChatCommand = ReactiveCommand.Create(Chat, Observable.Return(false));

            RaiseHandCommand = ReactiveCommand.Create(RaiseHand, canRaiseHand);
        }

        #endregion

        #region -- Private methods --

        /// <summary>
        ///     Gets the avatar as ImageSource
        /// </summary>
        private async Task<ImageSource> GetAvatarAsync(string avatarHash)
        {
            // A null or empty hash skips the service and falls back to the default avatar image.
            if (!string.IsNullOrEmpty(avatarHash))
            {
                return await _uciCallService.GetImageSourceOfHashAsync(avatarHash);
            }

            return ImageManager.GetAvatarImageSource(true);
        }

        private void CopyPhoneNumber()
        {
            // The peer number is copied exactly as stored on the proxy.
            ClipboardUtils.PutClipboardText(CallParticipantProxy.PeerNumber);
        }

        /// <summary>
        ///     Turns on and off the speaker of this participant
        /// </summary>
        private void MuteSpeaker()
        {
            // Only the conference admin or the owner of this call may toggle listening, and the
            // new state is the inverse of the current one: a listening participant (true) is sent
            // false. For anyone else the command does nothing.
            if (_callGroupProxy.IsConferenceAdmin || CallParticipantProxy.IsOwnConferenceCall)
            {
                _phoneService.ListenToConference(CallParticipantProxy.CallParticipantId, !CallParticipantProxy.IsConferenceListening);
            }
        }

        /// <summary>
        ///     Toggles mute and unmute the microphone of this participant
        /// </summary>
        private void MuteMicrophone()
        {
            // Special case if admin tries to control microphone from a participant in room pressing CTRL key 
            if (_callGroupProxy.IsConferenceAdmin && ClipboardUtils.IsKeyPressed(KeyInterop.VirtualKeyFromKey(Key.LeftCtrl)))
            {
                // Only the left Ctrl key is checked. With it held, the admin makes this
                // participant the sole speaker of its room instead of toggling the microphone.
                _phoneService.OnlyOneCanSpeakInRoom(CallParticipantProxy.CallParticipantId);
            }
            else if (_callGroupProxy.IsConferenceAdmin || CallParticipantProxy.IsOwnConferenceCall)
            {
                // Without Ctrl, or for a non-admin who owns the call, the mute state is flipped:
                // IsConferenceMuted true sends false, and false sends true.
                _phoneService.MuteToConference(CallParticipantProxy.CallParticipantId, !CallParticipantProxy.IsConferenceMuted);
            }
        }

        /// <summary>
        ///     Releases speaker of all participants in the room where this participant
        ///     is located.
        /// </summary>
        private void ReleaseConferenceSpeaker()
        {
            if (_callGroupProxy.IsConferenceAdmin)
            {
                // The participant's id identifies the room whose members all get their speaker
                // released. Non-admins get no effect.
                _phoneService.AllHearInRoom(CallParticipantProxy.CallParticipantId);
            }
        }

        /// <summary>
        ///     Releases microphones of all participants in the same room where
        ///     this participant is located
        /// </summary>
        private void ReleaseConferenceMicrophone()
        {
            if (_callGroupProxy.IsConferenceAdmin)
            {
                // The same room lookup as ReleaseConferenceSpeaker, applied to the microphones of
                // everyone in the room.
                _phoneService.AllCanSpeakInRoom(CallParticipantProxy.CallParticipantId);
            }
        }

        /// <summary>
        ///     Placeholder that is supposed to open a chat wth this participant. Currently useless, because chat
        ///     currently only works with jabberIds, but we need a way to resolve a phone number to a jabber ID.
        /// </summary>
        private void Chat()
        {
        }

        /// <summary>
        ///     Indicates with a kind of animation at each participant that
        ///     participant has a question to the admin
        /// </summary>
        private void RaiseHand()
        {
            // There is no check here, because RaiseHandCommand runs this only while canRaiseHand
            // is true.
            _phoneService.RaiseHandToConference(CallParticipantProxy.CallParticipantId);
        }

        #endregion

        #region -- Overrides --

        protected override void Dispose(bool disposing)
        {
            // The flag makes a second Dispose skip releasing resources, though base.Dispose below
            // still runs on every call.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Pipelines and commands go first, so nothing pushes new values into Avatar or
                    // CallAction once the proxy below is disposed.
                    _avatarSubscribe?.Dispose();
                    _callActionSubscribe?.Dispose();
                    _copyPhoneNumberCommand?.Dispose();
                    MuteSpeakerCommand?.Dispose();
                    MuteMicrophoneCommand?.Dispose();
                    ReleaseConferenceSpeakerCommand?.Dispose();
                    ReleaseConferenceMicrophoneCommand?.Dispose();
                    ChatCommand?.Dispose();
                    RaiseHandCommand?.Dispose();
 
                    // This view model disposes the proxy it was given and the last call action
                    // created for it; the proxy reference is cleared afterwards.
                    CallParticipantProxy?.Dispose();
                    CallAction?.Dispose();

                    CallParticipantProxy = null;
                }

                _disposed = true;
            }
            
            base.Dispose(disposing);
        }

        #endregion
    }
}
