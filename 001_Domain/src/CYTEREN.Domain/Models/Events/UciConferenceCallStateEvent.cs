/*
 * Call event carrying the current state of a UCI conference call.
 */
using de.cyteren.integration.uci.java.v30.types;

namespace CYTEREN.Domain.Models.Events;

public class UciConferenceCallStateEvent : EventBase
{
    public override EventType EventType => EventType.UciConferenceCallStateEvent;
    public override EventTypeFilter EventFilter => EventTypeFilter.CallEvents;
    public ConferenceCall ConferenceCall { get; set; }

    public UciConferenceCallStateEvent()
    {
    }
}
