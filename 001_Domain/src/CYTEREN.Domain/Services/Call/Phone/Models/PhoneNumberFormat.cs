namespace CYTEREN.Domain.Services.Call.Phone.Models;

/// <summary>
/// The form a phone number is converted to (e.g. the caller id handed to TAPI).
/// </summary>
public enum PhoneNumberFormat
{
    Canonical,
    International,
    National,
    /// <summary>
    /// The format-taking ConvertPhoneNumber throws for this on canonical, national and MSN numbers.
    /// </summary>
    NationalOnly
}
