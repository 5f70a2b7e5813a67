namespace CYTEREN.Domain.Models.Uci.Account;

/// <summary>
/// What an account search term is matched against: the chat id, the phone number (OUT_DEVICE_NO) or everything.
/// </summary>
public enum UciUserDataSearchType
{
    /// <summary>
    /// Member order fixes the numeric values at 0, 1 and 2.
    /// </summary>
    BY_JABBER_ID,
    OUT_DEVICE_NO,
    CompleteData
}
