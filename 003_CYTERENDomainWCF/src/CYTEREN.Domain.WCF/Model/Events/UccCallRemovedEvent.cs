/*
 * Carries the identifier of a call that has gone away. EventType and EventFilter always return the
 * call-removed type and the call-event filter. Their empty setters drop any value a sender
 * supplies.
 */
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model.Events;

[DataContract(Name = "UccCallRemovedEvent")]
public class UccCallRemovedEvent : UccEventBase
{
    [DataMember]
    public string CallId { get; set; }
    /// <inheritdoc />
    [DataMember]
    public override UccEventType EventType { get => UccEventType.UccCallRemovedEvent; set { } }
    /// <inheritdoc />
    [DataMember]
    public override UccEventTypeFilter EventFilter { get => UccEventTypeFilter.UccCallEvents; set { } }

    public UccCallRemovedEvent(string callId)
    {
        CallId = callId;
    }
}
