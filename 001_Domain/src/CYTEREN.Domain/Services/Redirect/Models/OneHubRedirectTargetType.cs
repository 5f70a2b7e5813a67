namespace CYTEREN.Domain.Services.Redirect.Models;

public enum OneHubRedirectTargetType
{
    Mailbox,
    Number,
    PhoneNumber,
    Phonenumber,
    Voicemail
}
