namespace CYTEREN.Domain.Models.Uci.Redirect;

/// <summary>
/// In the order of the UCI redirect destination types.
/// </summary>
public enum UciRedirectSettingDestinationType
{
    /// <summary>
    /// Cast from the UCI ordinal; keep this order and only append.
    /// </summary>
    Number,
    Mailbox
}
