/*
 * Provides hang-up and join commands for a conference participant whose call is not currently
 * active. Both commands are always enabled, and they read the participant proxy when executed.
 * Hang-up picks quit, leave, conference hang-up or plain hang-up from the participant's
 * own-conference and admin flags. Joining either adds the participant directly or transfers a
 * consultation call, depending on whether a consultation reference is set.
 */
using ReactiveUI;
using Splat;
using CYTEREN.Domain.Services.Phone.Interfaces;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using System.Reactive;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.CallActions;

public class ConferenceInactiveCallActionViewModel : DisposableReactiveObject, ICallActionViewModel
{
    #region Fields

    private readonly IPhoneService _phoneService;

    private bool _disposed;

    private readonly CallGroupProxy _callGroupProxy;

    private readonly CallParticipantProxy _callParticipantProxy;

    #endregion


    #region Properties

    public ReactiveCommand<Unit, Unit> CommandHangupConferenceCall { get; }

    public ReactiveCommand<Unit, Unit> CommandJoinConference { get; }

    #endregion


    #region Construction

    public ConferenceInactiveCallActionViewModel(CallGroupProxy callGroupProxy, CallParticipantProxy callParticipantProxy, IPhoneService? phoneService = null)
    {
        _phoneService = phoneService ?? Splat.Locator.Current.GetService<IPhoneService>();
        _callGroupProxy = callGroupProxy;
        _callParticipantProxy = callParticipantProxy;

        CommandHangupConferenceCall = ReactiveCommand.Create(HangupConferenceCall);
        CommandJoinConference = ReactiveCommand.Create(JoinConference);
    }

    #endregion


    #region Functions

    /// <summary>
    /// Both decisions use the participant's own admin flag: own and admin quits, own and not admin
    /// leaves, not own and admin hangs up the whole conference, and otherwise a plain hang-up is
    /// done.
    /// </summary>
    private void HangupConferenceCall()
    {
        string callParticipantId = _callParticipantProxy.CallParticipantId;
        bool isConferenceAdmin = _callParticipantProxy.IsConferenceAdmin;
        if (_callParticipantProxy.IsOwnConferenceCall)
        {
            if (isConferenceAdmin)
            {
                _phoneService.QuitConferenceCall(callParticipantId);
            }
            else
            {
                _phoneService.LeaveConferenceCall(callParticipantId);
            }
        }
        else if (isConferenceAdmin)
        {
            _phoneService.HangupConferenceCall(callParticipantId);
        }
        else
        {
            _phoneService.HangupCall(callParticipantId);
        }
    }

    /// <summary>
    /// A null or empty consultation reference means a direct join by this participant's id.
    /// </summary>
    private void JoinConference()
    {
        if (string.IsNullOrEmpty(_callParticipantProxy.ConsultationCallReference))
        {
            _phoneService.JoinConference(_callParticipantProxy.CallParticipantId);
            return;
        }
        // With a consultation reference, the transfer is addressed by the group's primary
        // participant id, not by this participant's id.
        _phoneService.TransferToConferenceConsultationCall(_callGroupProxy.PrimaryCallParticipantProxy.CallParticipantId);
    }

    #endregion

    /// <summary>
    /// Disposes both commands once, on explicit disposal only, and always forwards to the base
    /// Dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                CommandHangupConferenceCall?.Dispose();
                CommandJoinConference?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
