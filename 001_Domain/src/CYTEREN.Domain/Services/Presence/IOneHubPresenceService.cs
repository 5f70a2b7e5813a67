using CYTEREN.Domain.Services.Presence.Models;
using CYTEREN.Domain.Services.Redirect.Models;

namespace CYTEREN.Domain.Services.Presence;

public interface IOneHubPresenceService
{
    Task<List<OneHubRedirect>> GetAlwaysRedirects(string value, PresenceTarget presenceTarget);
    Task<List<OneHubTelephonyDetail>> GetTelephonyDetails(string value, PresenceTarget presenceTarget);
    Task<OneHubUserPresenceState> SubscribeUserPresenceStateAsync(string id);
    Task UnsubscribeGroupPresenceStatesAsync(string[] value);
    Task UnsubscribeUserPresenceStatesAsync(string[] value);
}
