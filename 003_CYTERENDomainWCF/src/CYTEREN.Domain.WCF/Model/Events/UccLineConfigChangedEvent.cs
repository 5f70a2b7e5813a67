/*
 * Event carrying the line's numbering configuration to clients subscribed to
 * own-state-and-settings events; its type and filter are fixed.
 */
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model.Events;

[DataContract(Name = "UccLineConfigChangedEvent")]
[KnownType(typeof(UccLineConfigNumberRange))]
public class UccLineConfigChangedEvent : UccEventBase
{
    [DataMember]
    public string? PublicAccessPrefix { get; set; }

    [DataMember]
    public string? CountryCode { get; set; }

    /// <summary>
    /// The constructor does not set this property, so it stays null unless it is assigned
    /// afterwards.
    /// </summary>
    [DataMember]
    public string? Country { get; set; }

    [DataMember]
    public string? AreaCode { get; set; }

    [DataMember]
    public int InternalNumberLength { get; set; }

    [DataMember]
    public List<UccLineConfigNumberRange>? NumberRanges { get; set; }

    /// <summary>
    /// The setter discards values, so deserialised data cannot change the event type or filter.
    /// </summary>
    [DataMember]
    public override UccEventType EventType { get => UccEventType.UccLineConfigChangedEvent; set { } }

    [DataMember]
    public override UccEventTypeFilter EventFilter { get => UccEventTypeFilter.UccOwnStateAndSettingsEvents; set { } }

    public UccLineConfigChangedEvent(string? publicAccessPrefix, string? countryCode, string? areaCode, int internalNumberLength, List<UccLineConfigNumberRange>? numberRanges)
    {
        PublicAccessPrefix = publicAccessPrefix;
        CountryCode = countryCode;
        AreaCode = areaCode;
        InternalNumberLength = internalNumberLength;
        NumberRanges = numberRanges;
    }
}
