/*
 * Performs the instant conference-or-consult action for one call participant, choosing the phone
 * request from the participant's current call state.
 */
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Phone.Interfaces;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions.Base;
using Splat;
using System.Collections.Generic;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions;

public class ConferenceConsultActionViewModel : CallGroupInstantActionViewModel
{
    private readonly IPhoneService? _phoneService;
    private readonly CallParticipant _callParticipant;

    public ConferenceConsultActionViewModel(CallParticipant callParticipant, IPhoneService phoneService = null)
    {
        _callParticipant = callParticipant;
        _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();
    }

    /// <summary>
    /// In consultation, the participant and its ConsultationCallReference are conferenced together;
    /// in a conference or conference consultation, the participant is transferred to the conference
    /// consultation call; any other state does nothing.
    /// </summary>
    public override void Action()
    {
        switch (_callParticipant.UciCallState)
        {
            case UciCallState.InConsultation:
                List<string> participantIds = new List<string> { _callParticipant.CallParticipantId, _callParticipant.ConsultationCallReference };
                _phoneService.Conference(participantIds);
                break;
            case UciCallState.InConference or UciCallState.InConferenceConsultation:
                _phoneService.TransferToConferenceConsultationCall(_callParticipant.CallParticipantId);
                break;
        }
    }

    /// <summary>
    /// Holds no subscriptions or commands, so there is nothing to release.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
    }
}
