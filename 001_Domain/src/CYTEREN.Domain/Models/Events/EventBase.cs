/*
 * Base for events; subclasses override EventType and EventFilter or get defaults.
 */
namespace CYTEREN.Domain.Models.Events
{
    public abstract class EventBase
    {
        public virtual EventType EventType { get; }

        public virtual EventTypeFilter EventFilter { get; }
    }
}
