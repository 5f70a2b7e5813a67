namespace CYTEREN.Domain.Models.Uci.Lists;

/// <summary>
/// In the order of the UCI call directions.
/// </summary>
public enum UciCallDirection
{
    CdrInbound,
    CdrOutbound,
    CdrDirectionBoth
}
