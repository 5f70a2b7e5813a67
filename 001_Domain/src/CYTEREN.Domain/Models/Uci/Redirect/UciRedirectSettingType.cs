namespace CYTEREN.Domain.Models.Uci.Redirect;

/// <summary>
/// In the order of the UCI redirect setting types.
/// </summary>
public enum UciRedirectSettingType
{
    /// <summary>
    /// Cast from the UCI ordinal; reordering misreads every setting.
    /// </summary>
    Always,
    Busy,
    NoAnswer
}
