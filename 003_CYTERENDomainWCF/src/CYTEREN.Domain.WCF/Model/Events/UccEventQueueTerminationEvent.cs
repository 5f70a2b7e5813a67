/*
 * Internal marker event whose setters discard values; ProcessEvents treats it as a signal to check
 * whether it can exit.
 */
namespace CYTEREN.Domain.WCF.Model.Events;

internal class UccEventQueueTerminationEvent : UccEventBase
{
    public override UccEventType EventType { get => UccEventType.UccEventQueueTerminationEvent; set { } }

    public override UccEventTypeFilter EventFilter { get => UccEventTypeFilter.UccEventsInternal; set { } }

    public UccEventQueueTerminationEvent()
    { 
    }
}
