namespace CYTEREN.Domain.Models.Uci.Lists;

/// <summary>
/// The property a fax list is ordered by.
/// </summary>
public enum UciFaxListEntryProperties
{
    FaxReceptionTime
}
