/*
 * Names every kind of event in alphabetical order. Each value's number is its place in the list,
 * so inserting a name shifts the number of every name after it.
 */
namespace CYTEREN.Domain.Models.Events
{
    /// <summary>
    /// The kind of an event; receivers choose the events they get by these types.
    /// </summary>
    public enum EventType
    {
        AnyDeviceChangedEvent,
        /// <summary>
        /// The ringer service asks for this event to start or stop ringing. It asks for
        /// UciConnectionStateEvent so that it stops once the connection is lost.
        /// </summary>
        AudioStateEvent,
        EventReceiverChangedEvent,
        HeadsetActionEvent,
        InterruptUciConnectionEvent,
        RestConnectionStateEvent,
        RestHttpConfigurationEvent,
        SipCallStateEvent,
        SipIncomingCallEvent,
        SipRegistrationStateEvent,
        UciCallListChangedEvent,
        UciCallStateEvent,
        UciCcbsEvent,
        UciConferenceCallStateEvent,
        UciConnectionStateEvent,
        UciFaxListChangedEvent,
        UciGlobalLineConfigurationEvent,
        UciMessageWaitingEvent,
        UciMonitorListChangedEvent,
        UciSoftPhoneConfigurationEvent,
        UciVoicemailListChangedEvent,
        XmppConfigurationEvent
    }
}
