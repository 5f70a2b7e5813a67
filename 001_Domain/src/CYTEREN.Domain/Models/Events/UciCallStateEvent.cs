/*
 * Call event carrying the current state of one UCI call.
 */
using de.cyteren.integration.uci.java.v30.types;

namespace CYTEREN.Domain.Models.Events;

public class UciCallStateEvent : EventBase
{
    public override EventType EventType => EventType.UciCallStateEvent;
    public override EventTypeFilter EventFilter => EventTypeFilter.CallEvents;
    public Call Call { get; set; }

    public UciCallStateEvent()
    {
    }
}
