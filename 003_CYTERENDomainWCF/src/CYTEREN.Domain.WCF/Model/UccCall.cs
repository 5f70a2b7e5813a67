using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model;

/// <summary>
/// Struct with public mutable fields: changing a copy taken from an event leaves the event
/// unchanged. In default(UccCall) every string is null and ConnectedTimestamp is DateTime.MinValue.
/// </summary>
[DataContract(Name = "UccCall")]
[KnownType(typeof(UccCallState))]
public struct UccCall
{
    [DataMember]
    public bool IsCaller; // Caller or Callee?

    [DataMember]
    public string OwnNumber; // Phone number of local user

    [DataMember]
    public string OwnName; // Name of local user

    [DataMember]
    public string PeerNumber; // Peer phone number

    [DataMember]
    public string PeerNumberOutlook; // Peer phone number as shown in Outlook

    [DataMember]
    public string PeerName; // Peer name

    [DataMember]
    public DateTime ConnectedTimestamp;

    [DataMember]
    public bool IsInternalCall;

    [DataMember]
    public string UciCallId;

    [DataMember]
    public UccCallState CallState;
}
