namespace CYTEREN.Domain.Models.Uci.Lists;

/// <summary>
/// In the order of the UCI fax folders.
/// </summary>
public enum UciFaxFolder
{
    FaxNew,
    FaxOld,
    FaxPrivate,
    FaxOutbox
}
