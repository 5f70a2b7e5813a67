using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model;

/// <summary>
/// Values are explicit and CallStateNone is -1. A zero-initialized field, including
/// default(UccCall).CallState, therefore reads as CallStateIncoming, not CallStateNone.
/// </summary>
[DataContract(Name = "UccCallState")]
public enum UccCallState
{
    [EnumMember]
    CallStateNone = -1,

    [EnumMember]
    CallStateIncoming = 0,

    [EnumMember]
    CallStateOutgoing = 1,

    [EnumMember]
    CallStateRinging = 2,

    [EnumMember]
    CallStateRingback = 3,

    [EnumMember]
    CallStateConnected = 4,

    [EnumMember]
    CallStateParked = 5,

    [EnumMember]
    CallStateConferenceActive = 6,

    [EnumMember]
    CallStateLoginLogout = 7, // Agent login/logout service call

    [EnumMember]
    CallStateMusicOnHoldTest = 8, // (Conference) Music on hold test, only for Conference

    [EnumMember]
    CallStateVoicemailLinked = 9, // Linked voicemail call

    [EnumMember]
    CallStateVoicemailMain = 10, // Own mailbox call

    [EnumMember]
    CallStateConsult = 11, // Consult call in progress

    [EnumMember]
    CallStateConferenceConsult = 12, // Conference consult call in progress

    [EnumMember]
    CallStateConferenceInactive = 13, // Conference parked call

    [EnumMember]
    CallStateCCBS = 14, // Camp on busy subscriber

    [EnumMember]
    CallStateHangup = 15
}
