/*
 * Calendar availability reported by a calendar source through ICalendarStateCallback.
 */
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model;

[DataContract(Name = "UccOfficeCalendarState")]
public enum UccOfficeCalendarState
{
    [EnumMember]
    UccOfficeCalendarStateFree = 0,

    [EnumMember]
    UccOfficeCalendarStateBusy = 1,

    [EnumMember]
    UccOfficeCalendarStateOutOfOffice = 2,

    [EnumMember]
    UccOfficeCalendarStateUnknown = 3,

    /// <summary>
    /// Alias that shares value 3 with the Unknown state, so the two compare equal.
    /// </summary>
    None = UccOfficeCalendarStateUnknown
}
