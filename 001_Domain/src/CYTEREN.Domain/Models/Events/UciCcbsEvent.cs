/*
 * Call event carrying one UCI completion-of-busy call record.
 */
using de.cyteren.integration.uci.java.v30.types;

namespace CYTEREN.Domain.Models.Events;

public class UciCcbsEvent : EventBase
{
    public override EventType EventType => EventType.UciCcbsEvent;
    public override EventTypeFilter EventFilter => EventTypeFilter.CallEvents;
    public CcbsCall CcbsCall { get; set; }

    public UciCcbsEvent()
    {
    }
}
