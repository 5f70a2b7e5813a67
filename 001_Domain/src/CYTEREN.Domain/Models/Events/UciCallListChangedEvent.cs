/*
 * List event describing changes to the UCI call list: a new entry, an updated entry, and the ids
 * of deleted entries.
 */
using CYTEREN.Domain.Models.Uci.Lists;

namespace CYTEREN.Domain.Models.Events;

public class UciCallListChangedEvent : EventBase
{
    public UciCallListEntry NewEntry { get; set; }
    public UciCallListEntry UpdatedEntry { get; set; }
    public List<string> DeletedEntryIds { get; set; }

    public override EventType EventType => EventType.UciCallListChangedEvent;
    public override EventTypeFilter EventFilter => EventTypeFilter.ListEvents;

    internal UciCallListChangedEvent() : base()
    {
        // DeletedEntryIds starts as an empty list, while NewEntry and UpdatedEntry start as null.
        DeletedEntryIds = new List<string>();
    }
}
