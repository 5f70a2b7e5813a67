namespace CYTEREN.Domain.Models.Phone;

/// <summary>
/// The form a phone number is converted to (e.g. the caller id handed to TAPI).
/// </summary>
public enum PhoneNumberFormat
{
    Canonical,
    International,
    National
}
