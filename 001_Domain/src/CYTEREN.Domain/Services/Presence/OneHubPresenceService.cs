/*
 * Turns UCI user states into presence states: a subscription fetches the server's state for a
 * numeric account id, builds a OneHubUserPresenceState and feeds it the current values and later
 * changes. Chat and telephony states are mapped to this layer's enums. Subscriptions live in a
 * concurrent dictionary by id until they are unsubscribed, which disposes them and tells the UCI
 * service.
 */
using System.Collections.Concurrent;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.UserState;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Presence.Models;
using CYTEREN.Domain.Services.Redirect;
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.Presence;

/// <summary>
/// The presence of users (chat state, do-not-disturb, telephony, redirect always) from the UCI user states the server
/// reports; a subscribed state follows the server's changes until it is unsubscribed.
/// </summary>
public class OneHubPresenceService : IOneHubPresenceService
{
    /// <summary>
    /// Holds one presence state and its feeding subscriptions per id; a repeated subscribe returns
    /// the stored state instead of subscribing again.
    /// </summary>
    private readonly ConcurrentDictionary<string, (OneHubUserPresenceState State, IDisposable Subscription)> _userPresenceStates = new();
    private IUciUserStateService? _uciUserStateService;
    private IOneHubRedirectService? _oneHubRedirectService;
    private IOneHubMeService? _oneHubMeService;

    public OneHubPresenceService(IUciUserStateService? uciUserStateService = null, IOneHubRedirectService? oneHubRedirectService = null,
        IOneHubMeService? oneHubMeService = null)
    {
        _uciUserStateService = uciUserStateService;
        _oneHubRedirectService = oneHubRedirectService;
        _oneHubMeService = oneHubMeService;
    }

    /// <summary>
    /// Resolved on first use when none was passed in, then kept; the redirect and me services are
    /// resolved the same way inside GetAlwaysRedirects.
    /// </summary>
    private IUciUserStateService UciUserStateService => _uciUserStateService ??= ValidateUtils.EnsureService<IUciUserStateService>(null);

    /// <summary>
    /// The own always-redirects; the server tells of other users' and groups' only whether one is on.
    /// </summary>
    public async Task<List<OneHubRedirect>> GetAlwaysRedirects(string id, PresenceTarget presenceTarget)
    {
        _oneHubMeService ??= ValidateUtils.EnsureService<IOneHubMeService>(null);
        if (presenceTarget != PresenceTarget.User || !_oneHubMeService.IsUserMe(id))
        {
            return new List<OneHubRedirect>();
        }

        _oneHubRedirectService ??= ValidateUtils.EnsureService<IOneHubRedirectService>(null);
        // Waits for the first change set the redirect service emits and takes the current item of
        // each change in it; if the stream completes without one, FirstOrDefaultAsync gives null
        // and an empty list is returned.
        var redirects = await _oneHubRedirectService.Connect().Take(1).Select(changes => changes.Select(change => change.Current)).FirstOrDefaultAsync();
        return redirects?.Where(redirect => redirect.RedirectType == OneHubRedirectType.RedirectAlways && !redirect.IsGroupRedirect).ToList()
               ?? new List<OneHubRedirect>();
    }

    public async Task<List<OneHubTelephonyDetail>> GetTelephonyDetails(string id, PresenceTarget presenceTarget)
    {
        // An id that is not an integer yields an empty list without asking the server; so does a
        // null result.
        var callInfos = int.TryParse(id, out var accountId) ? await UciUserStateService.GetCallInfosAsync(accountId) : null;
        // Only Ringing maps to Ringing; every other UCI call state counts as established. The
        // duration in seconds becomes StartTimestamp, e.g. 90 seconds read at 10:00:00 gives
        // 09:58:30.
        return callInfos?.Select(callInfo => new OneHubTelephonyDetail(callInfo.Description, callInfo.Number,
                callInfo.State == UciCallInfoState.Ringing ? OneHubCallState.Ringing : OneHubCallState.Established,
                TimeSpan.FromSeconds(callInfo.Duration), callInfo.IsAnonymous))
            .ToList() ?? new List<OneHubTelephonyDetail>();
    }

    public async Task<OneHubUserPresenceState> SubscribeUserPresenceStateAsync(string userId)
    {
        if (_userPresenceStates.TryGetValue(userId, out var subscribed))
        {
            return subscribed.State;
        }

        // Null is returned for a non-numeric id or when the server gives no state; nothing is
        // stored then, so a later call tries again.
        var uciUserState = int.TryParse(userId, out var accountId) ? await UciUserStateService.GetUciUserStateAsync(accountId, true) : null;
        if (uciUserState is null)
        {
            return null;
        }

        var presenceState = new OneHubUserPresenceState { Id = userId };
        // StartWith pushes each current value at once, so the state is filled before it is
        // returned.
        var subscription = new CompositeDisposable(
            uciUserState.ChatPresenceChanged.StartWith(uciUserState.ChatPresence).Subscribe(chatPresence => presenceState.ChatState = ToChatState(chatPresence)),
            uciUserState.ChatPresenceMessageChanged.StartWith(uciUserState.ChatPresenceMessage).Subscribe(message => presenceState.ChatStateMessage = message),
            uciUserState.DoNotDisturbChanged.StartWith(uciUserState.DoNotDisturb).Subscribe(doNotDisturb => presenceState.DoNotDisturb = doNotDisturb),
            uciUserState.RedirectAlwaysChanged.StartWith(uciUserState.RedirectAlways).Subscribe(redirectAlways => presenceState.RedirectEnabled = redirectAlways),
            uciUserState.TelephonyStateChanged.StartWith(uciUserState.TelephonyState).Subscribe(telephonyState => presenceState.TelephonyState = ToTelephonyState(telephonyState)));

        // Two concurrent calls for one id can both get here; the one whose add fails disposes its
        // own subscriptions and returns the stored state, so an id keeps one state.
        if (!_userPresenceStates.TryAdd(userId, (presenceState, subscription)))
        {
            subscription.Dispose();
            return _userPresenceStates[userId].State;
        }

        return presenceState;
    }

    public async Task UnsubscribeGroupPresenceStatesAsync(string[] groupIds)
    {
        // Group ids go through the same dictionary and the same UCI unsubscribe as user ids.
        await UnsubscribeUserPresenceStatesAsync(groupIds);
    }

    public async Task UnsubscribeUserPresenceStatesAsync(string[] userIds)
    {
        foreach (var userId in userIds)
        {
            // Ids that were not subscribed are skipped here but are still sent to the UCI service
            // below.
            if (_userPresenceStates.TryRemove(userId, out var subscribed))
            {
                subscribed.Subscription.Dispose();
            }
        }

        // Non-numeric ids map to 0 and are dropped, as is an id of 0 itself; e.g. ids 12, x and 0
        // send only 12.
        await UciUserStateService.UnsubscribeUserStatesByAccountIdAsync(
            userIds.Select(id => int.TryParse(id, out var accountId) ? accountId : 0).Where(accountId => accountId != 0).ToList());
    }

    /// <summary>
    /// ExtendedAway becomes Xa; any XMPP state not listed maps to Unavailable.
    /// </summary>
    private static OneHubChatState ToChatState(XmppPresenceState xmppPresenceState) => xmppPresenceState switch
    {
        XmppPresenceState.Available => OneHubChatState.Available,
        XmppPresenceState.FreeForChat => OneHubChatState.Chat,
        XmppPresenceState.Away => OneHubChatState.Away,
        XmppPresenceState.ExtendedAway => OneHubChatState.Xa,
        XmppPresenceState.DoNotDisturb => OneHubChatState.Dnd,
        _ => OneHubChatState.Unavailable
    };

    /// <summary>
    /// Active becomes Established and QueuePause becomes Break; any other UCI state maps to
    /// Unavailable.
    /// </summary>
    private static OneHubTelephonyState ToTelephonyState(TelephonyUserState telephonyUserState) => telephonyUserState switch
    {
        TelephonyUserState.Available => OneHubTelephonyState.Available,
        TelephonyUserState.Ringing => OneHubTelephonyState.Ringing,
        TelephonyUserState.Active => OneHubTelephonyState.Established,
        TelephonyUserState.QueuePause => OneHubTelephonyState.Break,
        _ => OneHubTelephonyState.Unavailable
    };
}
