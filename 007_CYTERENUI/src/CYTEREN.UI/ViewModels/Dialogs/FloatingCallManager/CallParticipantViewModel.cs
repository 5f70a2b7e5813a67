/*
 * Presents one participant of a call group in the floating call manager. It wraps the domain
 * participant in a CallParticipantProxy and derives observable state from the proxy's and the
 * group's properties. The avatar is reloaded when the peer's avatar hash changes. CanAccept and
 * CanHangup are recalculated from call state and capability flags, and they gate the answer and
 * hang-up commands. Each command forwards to IPhoneService with this participant's id, choosing
 * the service call from the state at the moment it runs. Subscriptions and the copy command live
 * in one CompositeDisposable, which Dispose releases together with the other commands and the
 * proxy.
 */
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.User;
using CYTEREN.Localization;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Services.Avatars;
using CYTEREN.UI.Various;
using CYTEREN.Utils;
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Media;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager;

public class CallParticipantViewModel : DisposableReactiveObject
{
    private bool _disposed;

    private readonly IPhoneService _phoneService;
    private readonly IOneHubUserService _oneHubUserService;
    private readonly IAvatarService _avatarService;
    /// <summary>
    /// Holds the property-helper subscriptions and the copy-number command; the public commands are
    /// not added here and are disposed one by one in Dispose instead.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = [];
    /// <summary>
    /// Captured once from the domain participant and passed as the id to the phone-service calls
    /// below, except the transfer and group mute calls.
    /// </summary>
    private readonly string _callParticipantId;

    [ObservableAsProperty]
    public ImageSource Avatar { get; }
    [ObservableAsProperty]
    public bool CanHangup { get; }
    [ObservableAsProperty]
    public bool CanAccept { get; }


    public CallGroupProxy CallGroupProxy { get; }
    public CallParticipantProxy CallParticipantProxy { get; }
    public Func<List<ContextMenuEntry>> ContextMenuEntries { get; }

    public ReactiveCommand<Unit, Unit> MuteSpeakerCommand { get; }
    public ReactiveCommand<Unit, Unit> MuteMicrophoneCommand { get; }
    public ReactiveCommand<Unit, Unit> ReleaseConferenceSpeakerCommand { get; }
    public ReactiveCommand<Unit, Unit> ReleaseConferenceMicrophoneCommand { get; }
    public ReactiveCommand<Unit, Unit> RaiseHandCommand { get; }
    //Call commands
    public ReactiveCommand<Unit, Unit> CommandAnswerCall { get; }
    public ReactiveCommand<Unit, Unit> CommandHangupCall { get; }
    public ReactiveCommand<Unit, Unit> CommandToggleMicrophone { get; }

    public CallParticipantViewModel(
        CallGroupProxy callGroupProxy,
        CallParticipant callParticipant,
        IPhoneService phoneService = null,
        IOneHubMeService oneHubMeService = null,
        IOneHubUserService oneHubUserService = null,
        IAvatarService avatarService = null,
        IScheduler scheduler = null)
    {
        CallGroupProxy = callGroupProxy;
        _callParticipantId = callParticipant.CallParticipantId;
        CallParticipantProxy = new CallParticipantProxy(callParticipant);
        // A null argument falls back to the instance registered in Splat's Locator, so callers may
        // pass their own service or scheduler.
        _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();
        _oneHubUserService = oneHubUserService ?? Locator.Current.GetService<IOneHubUserService>();
        _avatarService = avatarService ?? Locator.Current.GetService<IAvatarService>();
        // Not kept in a field; only the CanAccept selector below captures it.
        oneHubMeService ??= Locator.Current.GetService<IOneHubMeService>();

        var commandCopyPhoneNumber = ReactiveCommand.Create(CopyPhoneNumber);
        _cleanUp.Add(commandCopyPhoneNumber);

        // Throttle waits for 100 ms of quiet, so a burst of hash changes loads only the last one.
        // SelectMany runs the async lookup, and results move to the UI scheduler before Avatar is
        // set. A passed scheduler replaces both the task-pool and main-thread schedulers.
        this.WhenAnyValue(x => x.CallParticipantProxy.PeerAvatarHash)
                    .Throttle(TimeSpan.FromMilliseconds(100), scheduler ?? RxApp.TaskpoolScheduler)
                    .SelectMany(GetAvatarAsync)
                    .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                    .ToPropertyEx(this, x => x.Avatar)
                    .DisposeWith(_cleanUp);

        // An open-door option or a busy call that can still be answered wins first. Otherwise
        // state decides: OnHold needs IsResumeCallPossible, Ringing needs an inbound direction
        // plus IsAnswerCallPossible, and ConferenceRinging is always acceptable.
        this.WhenAnyValue(
            x => x.CallParticipantProxy.CallState,
            x => x.CallParticipantProxy.IsAnswerCallPossible,
            x => x.CallParticipantProxy.IsOpenDoorPossible,
            x => x.CallParticipantProxy.IsResumeCallPossible,
            x => x.CallParticipantProxy.IsGrabVoicemailBoxCallPossible,
            (callState, isAnswerCallPossible, isOpenDoorPossible, isResumeCallPossible, isGrabVoicemailBoxCallPossible) =>
            {
                if (isOpenDoorPossible)
                {
                    return true;
                }

                if (IsCallbackOnBusyCall(callState, isAnswerCallPossible))
                {
                    return true;
                }

                // The permission and CallDirection are read inside the selector rather than
                // watched, so a change to either alone does not recompute CanAccept until one of
                // the five watched values changes.
                var checkSecondary = oneHubMeService.IsPermissionGranted("uci_autoprovisioning");

                return callState switch
                {
                    OneHubCallState.OnHold when isResumeCallPossible => true,
                    OneHubCallState.Ringing when CallParticipantProxy.CallDirection == OneHubCallDirection.Inbound && isAnswerCallPossible => true,
                    OneHubCallState.Conversation or OneHubCallState.Dialling when isAnswerCallPossible => true,
                    OneHubCallState.VoiceMailbox when isGrabVoicemailBoxCallPossible && checkSecondary => true,
                    OneHubCallState.ConferenceRinging => true,
                    _ => false
                };
            })
            .ToPropertyEx(this, x => x.CanAccept)
            .DisposeWith(_cleanUp);

        this.WhenAnyValue(
            x => x.CallParticipantProxy.CallState,
            x => x.CallGroupProxy.IsConferenceAdmin,
            x => x.CallParticipantProxy.IsOwnConferenceParticipant,
            (uciCallState, isConferenceAdmin, isOwnParticipant) =>
            {
                // In ConferenceHold, only a conference admin or the user's own participant may
                // hang up. Released and VoiceMailbox never can, and every other state can.
                return uciCallState switch
                {
                    OneHubCallState.ConferenceHold => isConferenceAdmin || isOwnParticipant,
                    OneHubCallState.Released or
                    OneHubCallState.VoiceMailbox => false,
                    _ => true,
                };
            })
            .ToPropertyEx(this, x => x.CanHangup)
            .DisposeWith(_cleanUp);

        var canToggleConferenceSpeaker = this.WhenAnyValue(
                             x => x.CallGroupProxy.IsConferenceAdmin);

        // Raise hand is enabled only for the user's own participant while it is conference-muted.
        var canToggleConferenceMicrophone = this.WhenAnyValue(
                             x => x.CallParticipantProxy.IsConferenceMuted,
                             x => x.CallParticipantProxy.IsOwnConferenceParticipant,
                             (isConferenceMuted, isOwnConferenceParticipant) =>
                             isConferenceMuted && isOwnConferenceParticipant);

        var canAccept = this.WhenAnyValue(x => x.CanAccept);

        var canHangup = this.WhenAnyValue(x => x.CanHangup);

        // Toggling the group microphone needs IsMutePossible, and is disabled while the call is
        // OnHold or ConferenceHold.
        var canToggleMicrophone = this.WhenAnyValue(
                             x => x.CallGroupProxy.IsMutePossible,
                             x => x.CallParticipantProxy.CallState,
                             (isMutePossible, callState) =>
                             isMutePossible &&
                             callState is not (
                             (OneHubCallState.OnHold or
                             OneHubCallState.ConferenceHold)));

        // The speaker and microphone mute commands have no canExecute; their methods check admin
        // or own-participant rights and do nothing otherwise.
        MuteSpeakerCommand = ReactiveCommand.CreateFromTask(MuteSpeakerAsync);
        MuteMicrophoneCommand = ReactiveCommand.CreateFromTask(MuteMicrophoneAsync);
        ReleaseConferenceSpeakerCommand = ReactiveCommand.CreateFromTask(ReleaseConferenceSpeakerAsync, canToggleConferenceSpeaker);
        ReleaseConferenceMicrophoneCommand = ReactiveCommand.CreateFromTask(ReleaseConferenceMicrophoneAsync, canToggleConferenceSpeaker);
        RaiseHandCommand = ReactiveCommand.CreateFromTask(RaiseHandAsync, canToggleConferenceMicrophone);

        CommandAnswerCall = ReactiveCommand.CreateFromTask(AnswerCallAsync, canAccept);
        CommandHangupCall = ReactiveCommand.CreateFromTask(HangupCallAsync, canHangup);
        CommandToggleMicrophone = ReactiveCommand.CreateFromTask(ToggleMicrophoneAsync, canToggleMicrophone);

        // The list is rebuilt on each invocation, but the copy command inside is one shared
        // instance owned by _cleanUp.
        ContextMenuEntries = () =>
        [
            new ContextMenuEntry(LocalizationResource.CommonMenuItemCopyPhoneNumber, ImageManager.GetImageUri("copy.svg", ImageCategory.Common), commandCopyPhoneNumber)
        ];
    }

    /// <summary>
    /// Returns the default avatar when the peer user id or hash is empty. Otherwise it uses the
    /// avatar service's entry for that hash, and on a miss downloads by user id and stores the
    /// result under the hash. A null avatar from either path also yields the default image.
    /// </summary>
    private async Task<ImageSource> GetAvatarAsync(string avatarHash)
    {
        var userName = CallParticipantProxy.PeerUserId;
        if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(avatarHash))
        {
            return ImageManager.GetAvatarImageSource(true);
        }
        if (_avatarService.TryGet(avatarHash, out var avatar))
        {
            return avatar?.Image ?? ImageManager.GetAvatarImageSource(true);
        }
        var avatarRaw = await _oneHubUserService.GetAvatarAsync(userName);
        avatar = await _avatarService.AddAsync(avatarHash, avatarRaw);
        return avatar?.Image ?? ImageManager.GetAvatarImageSource(true);
    }

    private void CopyPhoneNumber()
    {
        ClipboardUtils.PutClipboardText(CallParticipantProxy.PeerNumber);
    }

    private async Task MuteSpeakerAsync()
    {
        // Toggles listening by sending the negation of the current IsConferenceListening flag.
        if (CallGroupProxy.IsConferenceAdmin ||
            CallParticipantProxy.IsOwnConferenceParticipant)
        {
            await _phoneService.ListenToConferenceAsync(_callParticipantId, !CallParticipantProxy.IsConferenceListening);
        }
    }

    private async Task MuteMicrophoneAsync()
    {
        var isConferenceAdmin = CallGroupProxy.IsConferenceAdmin;

        // An admin holding left Ctrl calls OnlyOneCanSpeakInRoomAsync for this participant instead
        // of toggling its mute.
        if (isConferenceAdmin && ClipboardUtils.IsKeyPressed(KeyInterop.VirtualKeyFromKey(Key.LeftCtrl)))
        {
            await _phoneService.OnlyOneCanSpeakInRoomAsync(_callParticipantId);
        }
        else if (isConferenceAdmin || CallParticipantProxy.IsOwnConferenceParticipant)
        {
            await _phoneService.MuteToConferenceAsync(_callParticipantId, !CallParticipantProxy.IsConferenceMuted);
        }
    }

    private async Task ReleaseConferenceSpeakerAsync()
    {
        await _phoneService.AllHearInRoomAsync(_callParticipantId);
    }

    private async Task ReleaseConferenceMicrophoneAsync()
    {
        await _phoneService.AllCanSpeakInRoomAsync(_callParticipantId);
    }

    private async Task RaiseHandAsync()
    {
        await _phoneService.RaiseHandToConferenceAsync(_callParticipantId);
    }

    //Call commands
    private async Task AnswerCallAsync()
    {
        // Checks run in the same order as CanAccept: sending the door DTMF code comes first, then
        // resuming a held call.
        if (CallParticipantProxy.IsOpenDoorPossible)
        {
            await _phoneService.PlayDtmfAsync(_callParticipantId, CallParticipantProxy.DoorLineDtmfCode);
            return;
        }
        if (CallParticipantProxy.IsResumeCallPossible)
        {
            await _phoneService.ResumeAsync(_callParticipantId);
            return;
        }

        var callState = CallParticipantProxy.CallState;
        var consultationCallReference = CallParticipantProxy.ConsultationCallReference;
        var primaryParticipantId = CallGroupProxy.PrimaryCallParticipantProxy.CallParticipantId;
        switch (callState)
        {
            case OneHubCallState.ConferenceRinging:
                // With no consultation reference the participant joins the conference; otherwise
                // the transfer is issued for the group's primary participant id, not this one.
                if (string.IsNullOrEmpty(consultationCallReference))
                {
                    await _phoneService.JoinConferenceAsync(_callParticipantId);
                }
                else
                {
                    await _phoneService.TransferToConferenceConsultationCallAsync(primaryParticipantId);
                }
                break;
            case OneHubCallState.VoiceMailbox:
                await _phoneService.GrabVoicemailBoxCallerAsync(_callParticipantId);
                break;
            // Covers the remaining acceptable states, such as Ringing, Conversation, Dialling and
            // Busy.
            default:
                await _phoneService.AnswerCallAsync(_callParticipantId);
                break;
        }
    }

    private async Task HangupCallAsync()
    {
        var uciCallState = CallParticipantProxy.CallState;
        var isConferenceAdmin = CallParticipantProxy.IsConferenceAdmin;
        var isOwnConferenceParticipant = CallParticipantProxy.IsOwnConferenceParticipant;
        switch (uciCallState)
        {
            // The when guard applies to both states. A conference participant that is neither the
            // user's own nor administered falls through to the plain hang-up in default.
            case OneHubCallState.ConferenceHold or OneHubCallState.ConferenceRinging when isOwnConferenceParticipant || isConferenceAdmin:
                if (isOwnConferenceParticipant)
                {
                    // Own participant as admin quits the conference, own participant otherwise
                    // leaves it, and an admin acting on someone else's participant hangs that
                    // participant up.
                    if (isConferenceAdmin)
                        await _phoneService.QuitConferenceCallAsync(_callParticipantId);
                    else
                        await _phoneService.LeaveConferenceCallAsync(_callParticipantId);
                }
                else
                    await _phoneService.HangupConferenceCallAsync(_callParticipantId);
                break;
            // Both ConferenceDialling and CallbackOnBusy are ended by removing the
            // callback-on-busy request rather than by hanging up.
            case OneHubCallState.ConferenceDialling or OneHubCallState.CallbackOnBusy:
                await _phoneService.RemoveCallbackOnBusyAsync(_callParticipantId);
                break;
            default:
                await _phoneService.HangupCallAsync(_callParticipantId);
                break;
        }
    }

    private async Task ToggleMicrophoneAsync()
    {
        // Mute is applied to the whole group by group id, flipping the group's current IsMuted
        // value.
        await _phoneService.SetMuteAsync(CallGroupProxy.CallGroupId, !CallGroupProxy.IsMuted);
    }

    private bool IsCallbackOnBusyCall(OneHubCallState callState, bool isAnswerCallPossible) =>
    callState == OneHubCallState.Busy && isAnswerCallPossible;


    // IDisposable implementation
    protected override void Dispose(bool disposing)
    {
        // The flag makes repeated calls release nothing twice, while base.Dispose is still called
        // each time.
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp?.Dispose();
                MuteSpeakerCommand?.Dispose();
                MuteMicrophoneCommand?.Dispose();
                ReleaseConferenceSpeakerCommand?.Dispose();
                ReleaseConferenceMicrophoneCommand?.Dispose();
                RaiseHandCommand?.Dispose();
                //Call commands
                CommandAnswerCall?.Dispose();
                CommandHangupCall?.Dispose();
                CommandToggleMicrophone?.Dispose();
                CallParticipantProxy?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
