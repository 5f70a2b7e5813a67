namespace CYTEREN.Domain.Services.Call.Phone.Models;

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
