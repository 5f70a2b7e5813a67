namespace CYTEREN.Domain.Services.Common;

/// <summary>
/// The order a list filter asks for; none and default keep the newest entries first.
/// </summary>
public enum ListSort
{
    /// <summary>
    /// None is the zero value, so an unset field reads as None.
    /// </summary>
    None,
    Default,
    Newer,
    Elapsed,
    TimeAsc,
    Ascending,
    Descending
}
