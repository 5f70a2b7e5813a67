namespace CYTEREN.Domain.Models.Uci.Lists;

/// <summary>
/// In the order of the UCI call results.
/// </summary>
public enum UciCallResult
{
    CdrNormal,
    CdrMissed,
    CdrResultBoth
}
