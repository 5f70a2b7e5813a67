/*
 * List event for the UCI monitor list. Its entries use the voice list entry type, and
 * DeletedEntryIds starts empty.
 */
using CYTEREN.Domain.Models.Uci.Lists;

namespace CYTEREN.Domain.Models.Events;

public class UciMonitorListChangedEvent : EventBase
{
    public UciVoiceListEntry NewEntry { get; set; }
    public List<string> DeletedEntryIds { get; set; }

    public override EventType EventType => EventType.UciMonitorListChangedEvent;
    public override EventTypeFilter EventFilter => EventTypeFilter.ListEvents;

    internal UciMonitorListChangedEvent() : base()
    {
        DeletedEntryIds = new List<string>();
    }
}
