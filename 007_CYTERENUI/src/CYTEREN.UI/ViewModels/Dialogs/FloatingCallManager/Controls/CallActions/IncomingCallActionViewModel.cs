/*
 * Provides answer and reject commands for an incoming call. Answering normally accepts the call,
 * but in the VOICEMAIL state it grabs the caller from the voicemail box instead. That path is
 * enabled only when the grab flag is set and the connection service grants the auto-provisioning
 * permission. Rejecting is a plain hang-up by participant id.
 */
using ReactiveUI;
using Splat;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Phone.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using System;
using System.Reactive;
using System.Reactive.Linq;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.CallActions;

public class IncomingCallActionViewModel : DisposableReactiveObject, ICallActionViewModel
{
    #region Fields

    private readonly IUciConnectionService _uciConnectionService;

    private readonly IPhoneService _phoneService;

    private bool _disposed;

    #endregion


    #region Properties

    public CallParticipantProxy CallParticipant { get; }

    public ReactiveCommand<Unit, Unit> AnswerCallCommand { get; }

    public ReactiveCommand<Unit, Unit> RejectCallCommand { get; }

    #endregion


    #region Construction

    public IncomingCallActionViewModel(CallParticipantProxy callParticipant, IUciConnectionService? uciConnectionService = null, IPhoneService? phoneService = null)
    {
        CallParticipant = callParticipant;
        _uciConnectionService = uciConnectionService ?? Splat.Locator.Current.GetService<IUciConnectionService>();
        _phoneService = phoneService ?? Splat.Locator.Current.GetService<IPhoneService>();
        // The command's enabled state is recomputed only when one of the two flags changes. The
        // call state and the permission are read inside the combiner at that moment.
        IObservable<bool> canAnswerCall = this.WhenAnyValue(x => x.CallParticipant.IsAnswerCallPossible, x => x.CallParticipant.IsGrabVoicemailBoxCallPossible, CanAnswerCall);

        AnswerCallCommand = ReactiveCommand.Create(AnswerCall, canAnswerCall);
        RejectCallCommand = ReactiveCommand.Create(RejectCall);
    }

    #endregion


    #region Functions

    /// <summary>
    /// In VOICEMAIL state, the answer flag is ignored. For example, with grab true and the
    /// permission denied, the result is false. In any other state, only the answer flag counts.
    /// </summary>
    private bool CanAnswerCall(bool isAnswerCallPossible, bool isGrabVoicemailBoxCallPossible)
    {
        if (CallParticipant.UciCallState == UciCallState.VOICEMAIL)
        {
            return isGrabVoicemailBoxCallPossible && _uciConnectionService.IsPermissionGranted("uci_autoprovisioning");
        }
        return isAnswerCallPossible;
    }

    /// <summary>
    /// Uses the same state test as CanAnswerCall, so the action taken matches the rule that enabled
    /// it.
    /// </summary>
    private void AnswerCall()
    {
        if (CallParticipant.UciCallState == UciCallState.VOICEMAIL)
        {
            _phoneService.GrabVoicemailBoxCaller(CallParticipant.CallParticipantId);
        }
        else
        {
            _phoneService.AnswerCall(CallParticipant.CallParticipantId);
        }
    }

    /// <summary>
    /// Rejecting an incoming call uses the same hang-up call as the other action view models.
    /// </summary>
    private void RejectCall() =>
        _phoneService.HangupCall(CallParticipant.CallParticipantId);

    #endregion


    /// <summary>
    /// Disposes both commands once, on explicit disposal, then always calls the base Dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                AnswerCallCommand?.Dispose();
                RejectCallCommand?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
