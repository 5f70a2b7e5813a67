/*
 * Sends a set of redial list entries to clients subscribed to list events, together with the
 * request id and the availability flag supplied by the sender.
 */
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model.Events;

[DataContract(Name = "UccRedialListChangedEvent")]
[KnownType(typeof(UccCallListEntry))]
public class UccRedialListChangedEvent : UccEventBase
{
    /// <summary>
    /// Stored exactly as passed to the constructor and may be null.
    /// </summary>
    [DataMember]
    public string? RequestId { get; set; }

    [DataMember]
    public bool MoreDataAvailable { get; set; }

    [DataMember]
    public List<UccCallListEntry>? CallListEntries { get; set; }

    [DataMember]
    public override UccEventType EventType { get => UccEventType.UccRedialListChangedEvent; set { } }

    [DataMember]
    public override UccEventTypeFilter EventFilter { get => UccEventTypeFilter.UccListEvents; set { } }

    public UccRedialListChangedEvent(List<UccCallListEntry>? callListEntries, string? requestId, bool moreDataAvailable)
    {
        CallListEntries = callListEntries;
        RequestId = requestId;
        MoreDataAvailable = moreDataAvailable;
    }
}
