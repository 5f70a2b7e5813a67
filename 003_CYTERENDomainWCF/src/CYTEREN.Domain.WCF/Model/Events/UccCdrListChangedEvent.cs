/*
 * Reports a change to the call-detail list in one of three shapes: a new entry, an updated entry,
 * or a list of deleted ids, and the other properties stay null. Type and filter are fixed to the
 * list-event values, and their empty setters discard incoming values.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model.Events;

[DataContract(Name = "UccCdrListChangedEvent")]
[KnownType(typeof(UccCallListEntry))]
public class UccCdrListChangedEvent : UccEventBase
{
    [DataMember]
    public UccCallListEntry NewEntry { get; set; }
    [DataMember]
    public UccCallListEntry UpdatedEntry { get; set; }
    [DataMember]
    public List<string> DeletedEntryIds { get; set; }
    /// <inheritdoc />
    [DataMember]
    public override UccEventType EventType { get => UccEventType.UccCdrListChangedEvent; set { } }
    /// <inheritdoc />
    [DataMember]
    public override UccEventTypeFilter EventFilter { get => UccEventTypeFilter.UccListEvents; set { } }

    /// <summary>
    /// isUpdate picks the slot. With the default false the entry lands in NewEntry, and with true
    /// it lands in UpdatedEntry. DeletedEntryIds stays null in both cases.
    /// </summary>
    public UccCdrListChangedEvent(UccCallListEntry callListEntry, bool isUpdate = false)
    {
        if (isUpdate)
        {
            UpdatedEntry = callListEntry;
        }
        else
        {
            NewEntry = callListEntry;
        }
    }

    /// <summary>
    /// Only DeletedEntryIds is set, and both entry properties remain null.
    /// </summary>
    public UccCdrListChangedEvent(List<string> deletedCallListEntryIds)
    {
        DeletedEntryIds = deletedCallListEntryIds;
    }
}
