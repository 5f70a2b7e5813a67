namespace CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;

/// <summary>
/// The time span of a list; the value is the number of days back from today.
/// </summary>
public enum TimeFilter
{
    LastSeven = 7
}
