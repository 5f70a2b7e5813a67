/*
 * Exposes hang-up, resume-or-answer and mute-toggle commands for a participant in an active call,
 * and each command passes the participant's id to the phone service. The resume-or-answer and mute
 * commands are enabled or disabled from the participant proxy's flags through WhenAnyValue, so
 * button state follows the proxy's change notifications. Hang-up reads the participant's call
 * state and conference role when it runs, then picks one of the service's quit, leave, conference
 * hang-up or plain hang-up calls. The phone service comes from the constructor, or from Splat's
 * locator when none is passed.
 */
using ReactiveUI;
using Splat;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Phone.Interfaces;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using System;
using System.Reactive;
using System.Reactive.Linq;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.CallActions;

public class ActiveCallActionViewModel : DisposableReactiveObject, ICallActionViewModel
{
    #region Fields

    private readonly IPhoneService _phoneService;

    private bool _disposed;

    #endregion


    #region Properties

    public CallGroupProxy CallGroupProxy { get; }

    public CallParticipantProxy CallParticipant { get; }

    public ReactiveCommand<Unit, Unit> HangupCallCommand { get; }

    public ReactiveCommand<Unit, Unit> ResumeOrAnswerCallCommand { get; }

    public ReactiveCommand<Unit, Unit> ToggleMuteMicrophoneCommand { get; }

    #endregion


    #region Construction

    public ActiveCallActionViewModel(CallGroupProxy callGroupProxy, CallParticipantProxy callParticipant, IPhoneService? phoneService = null)
    {
        // Uses the injected service when given; otherwise resolves it from the global Splat
        // locator.
        _phoneService = phoneService ?? Splat.Locator.Current.GetService<IPhoneService>();
        CallGroupProxy = callGroupProxy;
        CallParticipant = callParticipant;
        // This observes the nested path, so the command follows IsMutePossible on the participant
        // proxy and is disabled while it is false.
        IObservable<bool> canToggleMute = this.WhenAnyValue(x => x.CallParticipant.IsMutePossible);
        // Combines both flags through CanResumeOrAnswerCall, so the command is enabled when either
        // is true. For example, resume false and answer true gives true.
        IObservable<bool> canResumeOrAnswer = this.WhenAnyValue(x => x.CallParticipant.IsResumeCallPossible, x => x.CallParticipant.IsAnswerCallPossible, CanResumeOrAnswerCall);

        HangupCallCommand = ReactiveCommand.Create(HangupCall);
        ResumeOrAnswerCallCommand = ReactiveCommand.Create(ResumeOrAnswerCall, canResumeOrAnswer);
        ToggleMuteMicrophoneCommand = ReactiveCommand.Create(ToggleMuteMicrophone, canToggleMute);
    }

    #endregion


    #region Command functions

    private bool CanResumeOrAnswerCall(bool isResumeCallPossible, bool isAnswerCallPossible)
    {
        return isResumeCallPossible || isAnswerCallPossible;
    }

    private void HangupCall()
    {
        // The state is read when the command executes, not when it is constructed, so it reflects
        // the call as it is at click time.
        UciCallState uciCallState = CallParticipant.UciCallState;
        switch (uciCallState)
        {
            // Conference calls take the role-dependent path whether or not they are held.
            case UciCallState.CONFERENCE:
            case UciCallState.CONFERENCE_HOLD:
                HangupConferenceCall();
                break;
            case UciCallState.ESTABLISHED:
            case UciCallState.ESTABLISHED_HOLD:
                _phoneService.HangupCall(CallParticipant.CallParticipantId);
                break;
            // Every non-conference state, including unknown ones, hangs up only this participant
            // by id.
            default:
                _phoneService.HangupCall(CallParticipant.CallParticipantId);
                break;
        }
    }

    /// <summary>
    /// For the participant's own conference, an admin quits the conference and a non-admin leaves
    /// it. For any other conference, the group's admin flag decides: an admin hangs up the
    /// conference, and otherwise only this participant is hung up.
    /// </summary>
    private void HangupConferenceCall()
    {
        if (CallParticipant.IsOwnConferenceCall)
        {
            if (CallParticipant.IsConferenceAdmin)
            {
                _phoneService.QuitConferenceCall(CallParticipant.CallParticipantId);
            }
            else
            {
                _phoneService.LeaveConferenceCall(CallParticipant.CallParticipantId);
            }
            return;
        }

        if (CallGroupProxy.IsConferenceAdmin)
        {
            _phoneService.HangupConferenceCall(CallParticipant.CallParticipantId);
        }
        else
        {
            _phoneService.HangupCall(CallParticipant.CallParticipantId);
        }
    }

    /// <summary>
    /// Resume takes precedence, so when both flags are true only Resume is called. When neither is
    /// true nothing happens.
    /// </summary>
    private void ResumeOrAnswerCall()
    {
        if (CallParticipant.IsResumeCallPossible)
        {
            _phoneService.Resume(CallParticipant.CallParticipantId);
        }
        else if (CallParticipant.IsAnswerCallPossible)
        {
            _phoneService.AnswerCall(CallParticipant.CallParticipantId);
        }
    }

    /// <summary>
    /// Sends the inverse of the current IsMuted value; for example, IsMuted true results in
    /// SetMute(id, false).
    /// </summary>
    private void ToggleMuteMicrophone() =>
        _phoneService.SetMute(CallParticipant.CallParticipantId, !CallParticipant.IsMuted);

    #endregion


    /// <summary>
    /// The _disposed flag makes the commands get disposed at most once, and only on explicit
    /// disposal. The base Dispose is still called on every invocation.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                HangupCallCommand?.Dispose();
                ResumeOrAnswerCallCommand?.Dispose();
                ToggleMuteMicrophoneCommand?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
