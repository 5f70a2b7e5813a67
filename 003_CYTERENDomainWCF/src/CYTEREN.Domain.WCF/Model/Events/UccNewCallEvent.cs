/*
 * Carries a new call's details to clients subscribed to call events; because UccCall is a struct,
 * the property holds its own copy of the value passed in.
 */
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model.Events;

[DataContract(Name = "UccNewCallEvent")]
[KnownType(typeof(UccCall))]
public class UccNewCallEvent : UccEventBase
{
    [DataMember]
    public UccCall CallEventParams { get; set; }

    [DataMember]
    public override UccEventType EventType { get => UccEventType.UccNewCallEvent; set { } }

    [DataMember]
    public override UccEventTypeFilter EventFilter { get => UccEventTypeFilter.UccCallEvents; set { } }

    public UccNewCallEvent(UccCall callEventParams)
    { 
        CallEventParams = callEventParams;
    }
}
