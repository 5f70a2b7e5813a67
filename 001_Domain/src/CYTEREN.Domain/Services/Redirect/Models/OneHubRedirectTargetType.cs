namespace CYTEREN.Domain.Services.Redirect.Models;

/// <summary>Where a redirect sends the calls; the UI names each by several names.</summary>
public enum OneHubRedirectTargetType
{
    PhoneNumber,
    Number = PhoneNumber,
    Phonenumber = PhoneNumber,
    Mailbox,
    Voicemail = Mailbox
}
