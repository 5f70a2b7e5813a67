namespace CYTEREN.Domain.Services.Common;

/// <summary>
/// The time span of a list: none and all show every entry, today the entries since midnight, last seven the past week.
/// </summary>
public enum TimeFilter
{
    /// <summary>
    /// None is the zero value, so an unset filter reads as None.
    /// </summary>
    None,
    Today,
    LastSeven,
    All
}
