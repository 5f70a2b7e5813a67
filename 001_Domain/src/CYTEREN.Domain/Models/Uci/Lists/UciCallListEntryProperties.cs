namespace CYTEREN.Domain.Models.Uci.Lists;

/// <summary>
/// The property a call list is ordered by.
/// </summary>
public enum UciCallListEntryProperties
{
    CdrStartTime
}
