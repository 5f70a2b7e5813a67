/*
 * Wraps a UccCall snapshot as the call-state-changed event, with a fixed type and the call-event
 * filter. The KnownType attribute lets the serializer accept the UccCall payload.
 */
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model.Events;

[DataContract(Name = "UccCallStateChangedEvent")]
[KnownType(typeof(UccCall))]
public class UccCallStateChangedEvent : UccEventBase
{
    [DataMember]
    public UccCall CallEventParams { get; set; }
    /// <inheritdoc />
    [DataMember]
    public override UccEventType EventType { get => UccEventType.UccCallStateChangedEvent; set { } }
    /// <inheritdoc />
    [DataMember]
    public override UccEventTypeFilter EventFilter { get => UccEventTypeFilter.UccCallEvents; set { } }

    /// <summary>
    /// The call is stored exactly as passed, so a null argument gives an event without payload.
    /// </summary>
    public UccCallStateChangedEvent(UccCall callEventParams)
    {
        CallEventParams = callEventParams;
    }
}
