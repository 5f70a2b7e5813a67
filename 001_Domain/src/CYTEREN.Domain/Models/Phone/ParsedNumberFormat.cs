namespace CYTEREN.Domain.Models.Phone;

/// <summary>
/// What the phone number converter recognised a dialled number as.
/// </summary>
public enum ParsedNumberFormat
{
    IsEmpty,
    IsUnknown,
    IsInvalidNumber,
    IsServiceNumber,
    IsFunctionKeyId,
    IsAsteriskCode,
    IsDtmfCode,
    IsInternalNumber,
    IsMsn,
    IsNationalNumber,
    IsInternationalNumber,
    IsCanonicalNumber
}
