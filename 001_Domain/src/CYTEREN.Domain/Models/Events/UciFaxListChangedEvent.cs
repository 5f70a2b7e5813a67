/*
 * List event for the UCI fax list, carrying a new entry, deleted entry ids and moved entries. Both
 * lists start empty.
 */
using CYTEREN.Domain.Models.Uci.Lists;

namespace CYTEREN.Domain.Models.Events;

public class UciFaxListChangedEvent : EventBase
{
    public UciFaxListEntry NewEntry { get; set; }
    public List<string> DeletedEntryIds { get; set; }
    public List<UciFaxListEntry> MovedEntries { get; set; }

    public override EventType EventType => EventType.UciFaxListChangedEvent;
    public override EventTypeFilter EventFilter => EventTypeFilter.ListEvents;

    internal UciFaxListChangedEvent() : base()
    {
        DeletedEntryIds = new List<string>();
        MovedEntries = new List<UciFaxListEntry>();
    }
}
