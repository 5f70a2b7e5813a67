/*
 * Keep-alive event with a fixed type and filter; its setters ignore assigned values and its
 * internal constructor limits creation to this assembly.
 */
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model.Events;

[DataContract(Name = "UccKeepAliveEvent")]
public class UccKeepAliveEvent : UccEventBase
{
    [DataMember]
    public override UccEventType EventType { get => UccEventType.UccKeepAliveEvent; set { } }

    [DataMember]
    public override UccEventTypeFilter EventFilter { get => UccEventTypeFilter.UccKeepAliveEvents; set { } }

    internal UccKeepAliveEvent()
    {
    }
}
