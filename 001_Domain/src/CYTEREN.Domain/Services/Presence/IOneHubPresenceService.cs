/*
 * Presence lookups for users and groups: always-redirects and current calls by id and target, a
 * live user presence state by subscription, and unsubscribing users or groups by id.
 */
using CYTEREN.Domain.Services.Presence.Models;
using CYTEREN.Domain.Services.Redirect.Models;

namespace CYTEREN.Domain.Services.Presence;

public interface IOneHubPresenceService
{
    Task<List<OneHubRedirect>> GetAlwaysRedirects(string id, PresenceTarget presenceTarget);
    Task<List<OneHubTelephonyDetail>> GetTelephonyDetails(string id, PresenceTarget presenceTarget);
    Task<OneHubUserPresenceState> SubscribeUserPresenceStateAsync(string userId);
    Task UnsubscribeGroupPresenceStatesAsync(string[] groupIds);
    Task UnsubscribeUserPresenceStatesAsync(string[] userIds);
}
