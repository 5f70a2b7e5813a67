// Stand-in for the vendor's UCI client library (IKVM-converted Java): the Java enums of
// de.cyteren.integration.uci.java.v30.values. Constants in Java order: the callers cast ordinal() to their own enums.
using java.lang;

namespace de.cyteren.integration.uci.java.v30.values
{
    public sealed class CallState : Enum
    {
        public static readonly CallState OUTGOING = new(), RINGBACK = new(), INCOMING = new(), RINGING = new(),
            CONNECTED = new(), PARKED = new(), CONSULT = new(), CONFERENCE_ACTIVE = new(), CONFERENCE_INACTIVE = new(),
            HANGUP = new(), CONFERENCE_CONSULT = new(), CALLING = new(), TALKING = new(), CCBS = new(), LOGIN_LOGOUT = new(),
            VOICEMAIL_MAIN = new(), VOICEMAIL_LINKED = new();
        private CallState() { }
    }

    public sealed class CallInfoState : Enum
    {
        public static readonly CallInfoState RINGING = new(), CONNECTED = new();
        private CallInfoState() { }
    }

    public sealed class ForwardType : Enum
    {
        public static readonly ForwardType NONE = new(), CALL_FORWARD_UNCONDITIONAL = new(), CALL_TRANSFER = new();
        private ForwardType() { }
    }

    public sealed class CcbsCallState : Enum
    {
        public static readonly CcbsCallState INACTIVE = new(), AVAILABLE = new();
        private CcbsCallState() { }
    }

    public sealed class CcbsAccountState : Enum
    {
        public static readonly CcbsAccountState FREE = new(), BUSY = new();
        private CcbsAccountState() { }
    }

    /// <summary>QUEUE_PAUSE: a queue agent that pauses at its queue (the client's TelephonyUserState.QueuePause, by ordinal).</summary>
    public sealed class TelephonyUserState : Enum
    {
        public static readonly TelephonyUserState UNAVAILABLE = new(), AVAILABLE = new(), RINGING = new(), BUSY = new(), QUEUE_PAUSE = new();
        private TelephonyUserState() { }
    }

    public sealed class ChatPresenceState : Enum
    {
        public static readonly ChatPresenceState UNAVAILABLE = new(), AVAILABLE = new(), AWAY = new(), DO_NOT_DISTURB = new();
        private ChatPresenceState() { }
    }

    public sealed class CallDirection : Enum
    {
        public static readonly CallDirection INBOUND = new(), OUTBOUND = new(), BOTH = new();
        private CallDirection() { }
    }

    public sealed class CallResult : Enum
    {
        public static readonly CallResult NORMAL = new(), MISSED = new(), BOTH = new();
        private CallResult() { }
    }

    public sealed class OrderDirection : Enum
    {
        public static readonly OrderDirection ASCENDING = new(), DESCENDING = new();
        private OrderDirection() { }
    }

    public sealed class CallListEntryProperties : Enum
    {
        public static readonly CallListEntryProperties startTime = new(), duration = new(), callerNumber = new(), calledNumber = new();
        private CallListEntryProperties() { }
    }

    public sealed class FaxListEntryProperties : Enum
    {
        public static readonly FaxListEntryProperties receptionTime = new(), callerNumber = new(), calledNumber = new();
        private FaxListEntryProperties() { }
    }

    public sealed class VoicemailListEntryProperties : Enum
    {
        public static readonly VoicemailListEntryProperties id = new(), startTime = new(), duration = new(), callerNumber = new();
        private VoicemailListEntryProperties() { }
    }

    public sealed class MonitorListEntryProperties : Enum
    {
        public static readonly MonitorListEntryProperties monitortimestart = new(), duration = new();
        private MonitorListEntryProperties() { }
    }

    public sealed class FaxFolder : Enum
    {
        public static readonly FaxFolder NEW = new(), OLD = new(), PRIVATE = new(), OUTBOX = new();
        private FaxFolder() { }
    }

    public sealed class VoicemailFolder : Enum
    {
        public static readonly VoicemailFolder INBOX = new(), OLD = new(), PRIVATE = new();
        private VoicemailFolder() { }
    }

    public sealed class FaxState : Enum
    {
        public static readonly FaxState QUEUED = new(), SENDING = new(), SENT = new(), FAILED = new(), BUSY = new(),
            NO_ANSWER = new();
        private FaxState() { }
    }

    public sealed class FunctionKeyType : Enum
    {
        public static readonly FunctionKeyType LDG = new(), NUMBER = new();
        private FunctionKeyType() { }
    }

    public sealed class FunctionKeyState : Enum
    {
        public static readonly FunctionKeyState IDLE = new(), RINGING = new(), BUSY = new();
        private FunctionKeyState() { }
    }

    public sealed class QueueCallState : Enum
    {
        public static readonly QueueCallState waiting = new(), connected = new(), exited = new();
        private QueueCallState() { }
    }

    public sealed class RedirectSettingType : Enum
    {
        public static readonly RedirectSettingType ALWAYS = new(), BUSY = new(), NO_ANSWER = new();
        private RedirectSettingType() { }
        /// <summary>
        /// Only this class declares values(), while in Java every enum has a static values()
        /// method.
        /// </summary>
        public static RedirectSettingType[] values() => values<RedirectSettingType>();
    }

    public sealed class RedirectSettingDestinationType : Enum
    {
        public static readonly RedirectSettingDestinationType NUMBER = new(), MAILBOX = new();
        private RedirectSettingDestinationType() { }
    }

    public sealed class RedirectSettingProperties : Enum
    {
        public static readonly RedirectSettingProperties calledNumber = new(), type = new();
        private RedirectSettingProperties() { }
    }

    public sealed class UserDataSearchType : Enum
    {
        public static readonly UserDataSearchType BY_ACCOUNT_ID = new(), BY_JABBER_ID = new(), BY_PHONE_NUMBER = new(),
            BY_NAME = new();
        private UserDataSearchType() { }
    }

    public sealed class SoftPhoneNatType : Enum
    {
        public static readonly SoftPhoneNatType NO = new(), YES = new();
        private SoftPhoneNatType() { }
    }
}
