/*
 * Redirects as a change stream keyed by redirect id, switched on or off by id, and retargeted with
 * a timeout to either a phone number or a mailbox.
 */
using CYTEREN.Domain.Services.Redirect.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Redirect;

public interface IOneHubRedirectService
{
    IObservable<IChangeSet<OneHubRedirect, string>> Connect();
    Task DisableRedirectAsync(string redirectId);
    Task EnableRedirectAsync(string redirectId);
    Task UpdateRedirectAsync(string redirectId, string destinationPhoneNumber, TimeSpan timeout);
    Task UpdateRedirectAsync(string redirectId, OneHubMailbox destinationMailbox, TimeSpan timeout);
}
