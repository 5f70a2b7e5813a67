namespace CYTEREN.Domain.Models.Uci.FunctionKeys;

/// <summary>
/// What a function key search term is matched against; any other value searches by name and number.
/// </summary>
public enum UciFunctionKeySearchType
{
    /// <summary>
    /// Each member names the one field matched.
    /// </summary>
    SearchByAccountId,
    SearchByEMail,
    SearchByJabberId
}
