/*
 * Own-state event carrying the UCI line configuration: country and area codes, the public access
 * prefix, the internal number length, service numbers and number ranges. All values are set by the
 * constructor. Only InternalNumberLength can be changed afterwards.
 */
using System.Collections.Generic;
using CYTEREN.Domain.Models.Phone;

namespace CYTEREN.Domain.Models.Events;

public class UciGlobalLineConfigurationEvent : EventBase
{
    public override EventType EventType => EventType.UciGlobalLineConfigurationEvent;
    public override EventTypeFilter EventFilter => EventTypeFilter.OwnStateAndSettingsEvents;

    public string CountryCode { get; }
    public string AreaCode { get; }
    public string PublicAccessPrefix { get; }
    public int InternalNumberLength { get; set; }
    public List<string> ServiceNumbers { get; }
    public List<UciNumberRange> UciNumberRanges { get; }

    public UciGlobalLineConfigurationEvent(string countryCode, string areaCode, string publicAccessPrefix, int internalNumberLength, List<string> serviceNumbers, List<UciNumberRange> uciNumberRanges)
    {
        CountryCode = countryCode;
        AreaCode = areaCode;
        PublicAccessPrefix = publicAccessPrefix;
        InternalNumberLength = internalNumberLength;
        // Both lists are stored as given, so later changes the caller makes to them show up in
        // this event.
        ServiceNumbers = serviceNumbers;
        UciNumberRanges = uciNumberRanges;
    }
}
