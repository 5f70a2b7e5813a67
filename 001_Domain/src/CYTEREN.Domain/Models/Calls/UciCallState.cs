namespace CYTEREN.Domain.Models.Calls;

/// <summary>
/// The state of a call participant; after CallStateNone in the order of the UCI call states.
/// </summary>
public enum UciCallState
{
    CallStateNone,
    CallStateOutgoing,
    CallStateRingback,
    CallStateIncoming,
    CallStateRinging,
    CallStateConnected,
    CallStateParked,
    CallStateConsult,
    CallStateConferenceActive,
    CallStateConferenceInactive,
    CallStateHangup,
    CallStateConferenceConsult,
    CallStateCalling,
    CallStateTalking,
    CallStateCCBS,
    CallStateLoginLogout,
    CallStateVoicemailMain,
    CallStateVoicemailLinked
}
