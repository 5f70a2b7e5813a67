namespace CYTEREN.Domain.Models.Phone;

/// <summary>
/// Where a phone number comes from; the converter cleans it up accordingly.
/// </summary>
public enum PhoneNumberSource
{
    IsFromUnknownSource,
    IsUserInput,
    IsFromAddressbook,
    IsFromCRM,
    IsFromOffice,
    IsFromTapi,
    IsUciCallList,
    IsUciCallerId
}
