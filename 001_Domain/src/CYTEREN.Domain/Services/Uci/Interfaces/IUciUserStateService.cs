/*
 * Manages presence. It holds the own avatar hash and has observables for any user's state, the own
 * state and the own name. It sets telephony do-not-disturb and the chat presence message, fetches
 * states for one or many accounts with optional subscription, unsubscribes some or all, and reads
 * call infos per account.
 */
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Models.Uci.UserState;
using CYTEREN.Domain.Services.Events.Interfaces;

namespace CYTEREN.Domain.Services.Uci.Interfaces;

public interface IUciUserStateService : IEventReceiver
{
    IObservable<bool> IsConnected { get; }
    string? OwnAvatarHash { get; }
    IObservable<UciUserState?> UciUserStateChanged { get; }
    IObservable<UciUserState?> OwnUciUserStateChanged { get; }
    IObservable<string?> OwnUserNameChanged { get; }

    Task SetTelephonyDndAsync(bool dnd);
    Task<UciUserState?> GetOwnUserStateAsync();
    /// <summary>
    /// Requests made with subscribeUciUserState set pair with the two unsubscribe methods below.
    /// </summary>
    Task<List<UciUserState>> GetUciUserStatesAsync(IEnumerable<int> accountIds, bool subscribeUciUserState);
    Task<UciUserState?> GetUciUserStateAsync(int accountId, bool subscribeUciUserState);
    Task UnsubscribeUserStatesByAccountIdAsync(List<int> accountIds);
    Task UnsubscribeAllUserStatesAsync();
    Task SetChatPresenceMessageAsync(string chatPresenceMessage);

    Task<List<UciCallInfo>?> GetCallInfosAsync(int accountId);
}
