/*
 * Event with no payload, tagged AnyDeviceChangedEvent and filtered as a hardware event.
 */
namespace CYTEREN.Domain.Models.Events
{
    public class AnyDeviceChangedEvent : EventBase
    {
        public override EventType EventType => EventType.AnyDeviceChangedEvent;
        public override EventTypeFilter EventFilter => EventTypeFilter.HardwareEvents;
    }
}
