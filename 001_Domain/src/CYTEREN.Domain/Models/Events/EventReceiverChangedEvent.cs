/*
 * Internal event announcing a change in event receiver registration; it carries the IEventReceiver
 * and the RegisterReceiver flag exactly as given, and both are fixed at construction.
 */
using CYTEREN.Domain.Services.Events.Interfaces;

namespace CYTEREN.Domain.Models.Events
{
    public class EventReceiverChangedEvent : EventBase
    {
        public IEventReceiver EventReceiver { get; }

        public bool RegisterReceiver { get; }

        public EventReceiverChangedEvent(IEventReceiver eventReceiver, bool registerReceiver)
        {
            EventReceiver = eventReceiver;
            RegisterReceiver = registerReceiver;
        }

        public override EventType EventType => EventType.EventReceiverChangedEvent;
        public override EventTypeFilter EventFilter => EventTypeFilter.InternalEvents;
    }
}
