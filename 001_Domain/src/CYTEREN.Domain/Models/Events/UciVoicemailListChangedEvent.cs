/*
 * List event for the UCI voicemail list, carrying a new entry, deleted entry ids and moved
 * entries. Both lists start empty.
 */
using CYTEREN.Domain.Models.Uci.Lists;

namespace CYTEREN.Domain.Models.Events;

public class UciVoicemailListChangedEvent : EventBase
{
    public UciVoiceListEntry NewEntry { get; set; }
    public List<string> DeletedEntryIds { get; set; }
    public List<UciVoiceListEntry> MovedEntries { get; set; }

    public override EventType EventType => EventType.UciVoicemailListChangedEvent;
    public override EventTypeFilter EventFilter => EventTypeFilter.ListEvents;

    internal UciVoicemailListChangedEvent() : base()
    {
        DeletedEntryIds = new List<string>();
        MovedEntries = new List<UciVoiceListEntry>();
    }
}
