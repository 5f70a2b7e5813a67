using CYTEREN.Domain.Models.Calls;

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

    public static OneHubForwardType ToOneHubForwardType(this UciForwardType uciForwardType) =>
        Enum.Parse<OneHubForwardType>(uciForwardType.ToString());
}
