/*
 * One call-detail record sent to clients: the parties and numbers involved, when the call
 * happened, how long it took, its direction and its result. The DataContract and DataMember names
 * form the wire contract, so changing a Name value changes what clients see.
 */
using System;
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model;

[DataContract(Name = "UccCallListEntry")]
[KnownType(typeof(UccCdrCallDirection))]
[KnownType(typeof(UccCdrCallResult))]
public class UccCallListEntry
{
    [DataMember]
    public string Id { get; set; }
    [DataMember]
    public bool IsGroupCall { get; set; }
    [DataMember]
    public string GroupName { get; set; }
    [DataMember]
    public string Name { get; set; }
    [DataMember]
    public string PhoneNumber { get; set; }
    [DataMember]
    public string CalledNumber { get; set; }
    [DataMember]
    public DateTime Timestamp { get; set; }
    [DataMember]
    public TimeSpan Duration { get; set; }
    [DataMember]
    public bool Inbound { get; set; }
    [DataMember]
    public UccCdrCallResult CallResult { get; set; }
}
