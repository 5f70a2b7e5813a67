/*
 * Connection event carrying a cause text and a numeric code. Only code inside the assembly can
 * construct it, but both values stay publicly settable afterwards.
 */
namespace CYTEREN.Domain.Models.Events
{
    public class InterruptUciConnectionEvent : EventBase
    {
        public string InterruptCause { get; set; }

        public int InterruptCode { get; set; }

        public override EventType EventType => EventType.InterruptUciConnectionEvent;
        public override EventTypeFilter EventFilter => EventTypeFilter.ConnectionEvents;

        internal InterruptUciConnectionEvent(string interruptCause, int interruptCode)
        {
            InterruptCause = interruptCause;
            InterruptCode = interruptCode;
        }
    }
}
