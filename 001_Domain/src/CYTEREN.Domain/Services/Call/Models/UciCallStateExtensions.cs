using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Services.Call.Phone.Models;

namespace CYTEREN.Domain.Services.Call.Models;

/// <summary>The newer layer's names of the UCI call states and forward types.</summary>
public static class UciCallStateExtensions
{
    public static OneHubCallState ToOneHubCallState(this UciCallState uciCallState) => uciCallState switch
    {
        UciCallState.CallStateOutgoing => OneHubCallState.Dialing,
        UciCallState.CallStateRingback => OneHubCallState.Proceeding,
        UciCallState.CallStateIncoming => OneHubCallState.Inbound,
        UciCallState.CallStateRinging => OneHubCallState.Ringing,
        UciCallState.CallStateConnected => OneHubCallState.Talking,
        UciCallState.CallStateParked => OneHubCallState.OnHold,
        UciCallState.CallStateConsult => OneHubCallState.BasicCallOnHold,
        UciCallState.CallStateConferenceActive => OneHubCallState.Conference,
        UciCallState.CallStateConferenceInactive => OneHubCallState.ConferenceOnHold,
        UciCallState.CallStateConferenceConsult => OneHubCallState.ConferenceHold,
        UciCallState.CallStateCalling => OneHubCallState.ConferenceRinging,
        UciCallState.CallStateTalking => OneHubCallState.Conversation,
        UciCallState.CallStateHangup => OneHubCallState.Hangup,
        UciCallState.CallStateCCBS => OneHubCallState.CallbackOnBusy,
        UciCallState.CallStateLoginLogout => OneHubCallState.DtmfCollection,
        UciCallState.CallStateVoicemailMain => OneHubCallState.VoiceMailbox,
        UciCallState.CallStateVoicemailLinked => OneHubCallState.VoiceMailbox,
        _ => OneHubCallState.NotKnownYet
    };

    /// <summary>
    /// The participant's state under the name that the screens reading a participant test: a ringing call in either
    /// direction, a call being placed whose outcome is not known yet, a held call and the two connected calls of a
    /// consultation, a busy call that offers a callback.
    /// </summary>
    public static OneHubCallState ToOneHubCallState(this CallParticipant callParticipant) => callParticipant.UciCallState switch
    {
        not UciCallState.CallStateCCBS when callParticipant.IsCallbackOnBusyPossible => OneHubCallState.Busy,
        UciCallState.CallStateOutgoing => OneHubCallState.NotKnownYet,
        UciCallState.CallStateRingback or UciCallState.CallStateIncoming or UciCallState.CallStateRinging => OneHubCallState.Ringing,
        UciCallState.CallStateConnected => OneHubCallState.Connected,
        UciCallState.CallStateParked when !string.IsNullOrEmpty(callParticipant.ConsultationCallReference) => OneHubCallState.UserHoldConsultation,
        UciCallState.CallStateConsult when callParticipant.IsConsultationCall => OneHubCallState.UserTransferConsultation,
        UciCallState.CallStateConsult => OneHubCallState.UserApproveConsultation,
        var uciCallState => uciCallState.ToOneHubCallState()
    };

    /// <summary>
    /// The call group's state under the name that the call manager, the quick call manager and the notifications test:
    /// split by what the group's primary participant says (busy, forwarded, consultation) and whether the own user runs
    /// the conference.
    /// </summary>
    public static OneHubCallState ToOneHubCallState(this CallGroup callGroup)
    {
        var primary = callGroup.PrimaryCallParticipant;
        var isBusy = primary?.IsCallbackOnBusyPossible == true;
        var isConsultationPrimary = primary?.IsConsultationCall == true;
        return callGroup.UciCallState switch
        {
            UciCallState.CallStateHangup when isBusy => OneHubCallState.TransferIncoming,
            UciCallState.CallStateOutgoing or UciCallState.CallStateRingback when isBusy => OneHubCallState.Busy,
            UciCallState.CallStateCCBS => OneHubCallState.BusyCallback,
            UciCallState.CallStateOutgoing => OneHubCallState.Dialling,
            UciCallState.CallStateRinging when primary?.UciForwardType is not (null or UciForwardType.Undefined or UciForwardType.None) =>
                OneHubCallState.AvailableEntered,
            UciCallState.CallStateConnected => callGroup.IsConsultationCall ? OneHubCallState.Talking : OneHubCallState.Dialing,
            UciCallState.CallStateConsult => isConsultationPrimary ? OneHubCallState.InternalHold : OneHubCallState.BasicCallOnHold,
            UciCallState.CallStateConferenceConsult => isConsultationPrimary ? OneHubCallState.DtmfCollection : OneHubCallState.Idle,
            UciCallState.CallStateConferenceActive => callGroup.IsConferenceAdmin ? OneHubCallState.Conference : OneHubCallState.ConnectedActive,
            UciCallState.CallStateConferenceInactive => callGroup.IsConferenceAdmin ? OneHubCallState.ConferenceOnHold : OneHubCallState.Connected,
            UciCallState.CallStateLoginLogout => OneHubCallState.Established,
            UciCallState.CallStateVoicemailLinked => OneHubCallState.OK,
            var uciCallState => uciCallState.ToOneHubCallState()
        };
    }

    public static OneHubForwardType ToOneHubForwardType(this UciForwardType uciForwardType) =>
        Enum.Parse<OneHubForwardType>(uciForwardType.ToString());
}
