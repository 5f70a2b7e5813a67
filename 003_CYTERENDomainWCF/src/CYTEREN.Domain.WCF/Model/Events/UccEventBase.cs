using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model.Events;

/// <summary>
/// Every concrete event must be listed as a KnownType, or serializing it through a UccEventBase
/// reference fails. The setters are required because DataMember properties need one.
/// </summary>
[DataContract(Name = "UccEventBase")]
[KnownType(typeof(UccKeepAliveEvent))]
[KnownType(typeof(UccServerConnectionStateEvent))]
[KnownType(typeof(UccNewCallEvent))]
[KnownType(typeof(UccCallStateChangedEvent))]
[KnownType(typeof(UccCallRemovedEvent))]
[KnownType(typeof(UccCdrListChangedEvent))]
[KnownType(typeof(UccRedialListChangedEvent))]
[KnownType(typeof(UccLineConfigChangedEvent))]
[KnownType(typeof(UccEventType))]
[KnownType(typeof(UccEventTypeFilter))]
public abstract class UccEventBase
{
    /// <summary>
    /// Returns the message type of the UccEvent instance
    /// </summary>
    [DataMember]
    public abstract UccEventType EventType { get; set; }

    /// <summary>
    /// The UccEvent should only be forwarded, if the client has registered for the particular UccEventTypeFilter
    /// </summary>
    [DataMember] 
    public abstract UccEventTypeFilter EventFilter { get; set; }
}
