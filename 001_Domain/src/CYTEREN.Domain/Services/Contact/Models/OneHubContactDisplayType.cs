namespace CYTEREN.Domain.Services.Contact.Models;

public enum OneHubContactDisplayType
{
    AllPhoneNumbers,
    DisplayTextFirst,
    DisplayTextLast,
    DisplayTextMobile,
    DisplayTextOther,
    DisplayTextPrivate,
    DisplayTextWork,
    EMAIL,
    TELEPHONE,
    TELEPHONE_MOBILE,
    TELEPHONE_PRIVATE,
    TELEPHONE_WORK,

    /// <summary>Any other attribute, shown as plain text (company, title, note, ...).</summary>
    Text
}
