/*
 * Reports the server connection state to clients subscribed to server connection events; its type
 * and filter are fixed.
 */
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model.Events;

[DataContract(Name = "UccServerConnectionStateEvent")]
[KnownType(typeof(UccServerConnectionState))]
public class UccServerConnectionStateEvent : UccEventBase
{
    [DataMember]
    public UccServerConnectionState ConnectionState { get; set; }

    /// <summary>
    /// A separate flag set by the constructor, independent of ConnectionState.
    /// </summary>
    [DataMember]
    public bool UciConnected { get; set; }

    [DataMember]
    public override UccEventType EventType { get => UccEventType.UccServerConnectionStateEvent; set { } }

    [DataMember]
    public override UccEventTypeFilter EventFilter { get => UccEventTypeFilter.UccServerConnectionEvents; set { } }

    public UccServerConnectionStateEvent(UccServerConnectionState connectionState, bool uciConnected)
    {
        ConnectionState = connectionState;
        UciConnected = uciConnected;
    }
}
