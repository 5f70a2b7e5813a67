/*
 * Destination of a redirect: a mailbox or a phone number, as RedirectTargetType tells.
 */
namespace CYTEREN.Domain.Services.Redirect.Models;

public class OneHubRedirectTarget
{
    public OneHubMailbox Mailbox { get; set; }
    public string PhoneNumber { get; set; }
    public OneHubRedirectTargetType RedirectTargetType { get; set; }
}
