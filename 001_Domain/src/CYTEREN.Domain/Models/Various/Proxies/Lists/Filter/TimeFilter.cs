namespace CYTEREN.Domain.Services.Common;

/// <summary>
/// The time span of a list; the value is the number of days back from today.
/// </summary>
public enum TimeFilter
{
    LastSeven = 7
}
