/*
 * Keeps the signed-in user's state and the states of other accounts in step with a UCI server,
 * through its request proxy and its event callbacks. Lookups count one subscription for each
 * account id and fetch only the ids that are not cached yet. Server events update the cached
 * objects in place and publish them through replay subjects. Connecting reloads the own user.
 * Disconnecting, or unsubscribing from all, resets the own state, marks every cached state offline
 * and then empties both the cache and the subscription counts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using java.util;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Models.Uci.UserState;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.Utils;

namespace CYTEREN.Domain.Services.Uci
{
    public class UciUserStateService : UciService<UciUserStateEvents, UciUserStateRequests>, IUciUserStateService, IEventReceiver, UciUserStateEvents
    {
        #region private members

        /// <summary>
        /// A single instance, updated in place and never replaced, so every OnNext and the cache
        /// entry for the own account hand out the same reference.
        /// </summary>
        private readonly UciUserState _ownUserState;

        /// <summary>
        /// A ReplaySubject with a buffer of one gives each new subscriber the last published value
        /// right away.
        /// </summary>
        private readonly ISubject<UciUserState> _uciUserStateChanged;
        private readonly ISubject<UciUserState> _ownUciUserStateChanged;
        private readonly ISubject<string> _ownUserNameChanged;

        /// <summary>
        /// All reads and writes here also take _lock, so a check followed by an update on it
        /// happens as one step.
        /// </summary>
        private readonly ConcurrentDictionary<int, UciUserState> _cachedUciUserStatesByAccountId;
        /// <summary>
        /// Counts the lookups per account id that have not yet been matched by an unsubscribe. It
        /// is a plain Dictionary, so every access is made under _lock.
        /// </summary>
        private readonly Dictionary<int, int> _userStateSubscriptions;
        private readonly object _lock;

        #endregion

        #region public members

        public string OwnAvatarHash => _ownUserState.AvatarHash;

        public IObservable<UciUserState> UciUserStateChanged => _uciUserStateChanged.AsObservable();

        public IObservable<UciUserState> OwnUciUserStateChanged => _ownUciUserStateChanged.AsObservable();

        public IObservable<string> OwnUserNameChanged => _ownUserNameChanged.AsObservable();

        #endregion

        public UciUserStateService(IUciConnectionService uciConnectionService = null,
            IEventService eventService = null, string agentName = null)
            : base(uciConnectionService, eventService, agentName)
        {
            _ownUserState = new UciUserState();

            _uciUserStateChanged = new ReplaySubject<UciUserState>(1);
            _ownUciUserStateChanged = new ReplaySubject<UciUserState>(1);
            _ownUserNameChanged = new ReplaySubject<string>(1);

            _cachedUciUserStatesByAccountId = new ConcurrentDictionary<int, UciUserState>();
            _userStateSubscriptions = new Dictionary<int, int>();
            _lock = new object();
            
            BeginQueueing();
        }

        #region public API

        public async Task SetTelephonyDndAsync(bool dnd)
        {
            await Task.Run(() =>
            {
                try
                {
                    Logger.Trace($"Set DND: {dnd}");
                    // If Requests is null, nothing is sent and no error is raised. Exceptions from
                    // the proxy are only logged.
                    Requests?.setDoNotDisturbSetting(dnd);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            });
        }

        public async Task<UciUserState> GetOwnUserStateAsync()
        {
            // Queries the server again on every call, then returns the shared instance that the
            // update has just refreshed.
            await UpdateOwnUserAsync();
            return _ownUserState;
        }

        /// <summary>
        /// Cached states come first in the result, followed by the fetched ones. For example, with
        /// ids [1,2,3] and only 1 cached, the result is [state1] plus whatever a single request for
        /// [2,3] returns. If that request fails, only [state1] is returned.
        /// </summary>
        public async Task<List<UciUserState>> GetUciUserStatesAsync(IEnumerable<int> accountIds, bool subscribeUciUserState)
        {
            return await Task.Run(() =>
            {
                Logger.Trace("");

                // The lock is held across the remote request, so concurrent lookups and event
                // updates wait until it ends.
                lock (_lock)
                {
                    var uciUserStates = new List<UciUserState>();
                    var accountIdsToFetch = new List<int>();

                    foreach (var accountId in accountIds)
                    {
                        // Every id counts as one more subscription, whether it is cached or not,
                        // and a duplicate id counts twice.
                        AddOrUpdateUserStateSubscriptions(accountId);

                        if (!_cachedUciUserStatesByAccountId.TryGetValue(accountId, out var uciUserState))
                        {
                            accountIdsToFetch.Add(accountId);
                            continue;
                        }

                        Logger.Debug($"Get cached uci user state with account id {accountId}.");
                        uciUserStates.Add(uciUserState);
                    }

                    // subscribeUciUserState reaches the server only for the ids being fetched.
                    // Cached ids are not asked for again.
                    var validUciUserStates = TryGetUciUserStates(accountIdsToFetch, subscribeUciUserState);
                    if (validUciUserStates != null)
                    {
                        uciUserStates.AddRange(validUciUserStates);
                    }

                    return uciUserStates;
                }
            });
        }

        public async Task<UciUserState> GetUciUserStateAsync(int accountId, bool subscribeUciUserState)
        {        
            return await Task.Run(() =>
            {
                lock (_lock)
                {
                    AddOrUpdateUserStateSubscriptions(accountId);

                    if (!_cachedUciUserStatesByAccountId.TryGetValue(accountId, out var uciUserState))
                    {
                        var uciUserStates = TryGetUciUserStates(new List<int>{ accountId }, subscribeUciUserState);
                        // This is null if Requests is null or the request threw, yet the
                        // subscription count was already raised above.
                        return uciUserStates?.FirstOrDefault();
                    }

                    Logger.Trace($"Return cached uci user state with account id {accountId}.");
                    return uciUserState;
                }
            });
        }

        /// <summary>
        /// Returns null when there is no proxy or the call throws. Otherwise it wraps each element
        /// of the Java list, casting it to UserState.
        /// </summary>
        private List<UciUserState> TryGetUciUserStates(List<int> accountIds, bool subscribeUciUserState)
        {
            Logger.Debug($"Account ids {string.Join(',', accountIds)}.");

            try
            {
                var uciUserStates =
                    Requests?.getUserStatesByAccountId(UciUtils.ConvertToJavaIntegerList(accountIds),
                        subscribeUciUserState);

                if (uciUserStates == null)
                {
                    return null;
                }

                var validUciUserStates = new List<UciUserState>();
                for (var i = 0; i < uciUserStates.size(); i++)
                {
                    var userState = new UciUserState((UserState)uciUserStates.get(i));

                    // TryAdd keeps an entry that already exists. If an id shows up twice in
                    // accountIds, the second wrapper is returned but not cached, and later events
                    // update only the first one.
                    TryCacheUciUserState(userState);
                    validUciUserStates.Add(userState);
                }

                return validUciUserStates;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        public async Task UnsubscribeUserStatesByAccountIdAsync(List<int> accountIds)
        {
            await Task.Run(() =>
            {
                try
                {
                    // An id with a count of 1 is unsubscribed, a higher count is only lowered by
                    // one, and an id with no count is unsubscribed anyway. For example, two
                    // lookups of id 5 give a count of 2: the first unsubscribe lowers it to 1 and
                    // sends nothing, and the second one sends the request.
                    var accountIdsToUnsubscribe = GetAccountIdsToUnsubscribe(accountIds);
                    if (!accountIdsToUnsubscribe.Any())
                    {
                        return;
                    }

                    // When Requests is null no request is sent, but the ids are still removed from
                    // the cache and from the counts.
                    Requests?.unsubscribeUserStatesByAccountId(UciUtils.ConvertToJavaIntegerList(accountIdsToUnsubscribe));
                    accountIdsToUnsubscribe.ForEach(RemoveCacheUciUserStateByAccountId);
                }
                catch (Exception e)
                {
                    // If the request throws, the ids that had a count of 1 keep that count and
                    // stay cached.
                    Logger.Debug(e.Message);
                }
            });
        }

        public async Task SetChatPresenceMessageAsync(string chatPresenceMessage)
        {
            await Task.Run(() =>
            {
                try
                {
                    Logger.Trace($"Set chat presence message: {chatPresenceMessage}");
                    Requests?.setChatPresenceMessage(chatPresenceMessage);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            });
        }

        public async Task<List<UciCallInfo>> GetCallInfosAsync(int accountId)
        {
            return await Task.Run(() =>
            {
                try
                {
                    Logger.Trace($"Get call info for account id {accountId}");
                    var infos = Requests?.getCallInfoByAccountId(accountId);
                    var callInfos = new List<UciCallInfo>();

                    // Null means there is no proxy, while an empty server list gives an empty
                    // result.
                    if (infos == null)
                    {
                        return null;
                    }

                    for (var i = 0; i < infos.size(); i++)
                    {
                        var callInfo = new UciCallInfo((CallInfo)infos.get(i));
                        callInfos.Add(callInfo);
                    }

                    return callInfos;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return null;
                }
            });
        }

        /// <summary>
        /// The request runs on the caller's thread and not inside Task.Run. Clearing also resets
        /// and publishes the own user state.
        /// </summary>
        public async Task UnsubscribeAllUserStatesAsync()
        {
            try
            {
                Requests?.unsubscribeAllUserStates();
                await ClearCachedUciUserStatesAsync();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #endregion

        #region events

        /// <summary>
        /// A UCI event callback. Updates are handed to Enqueue rather than run inline, and the own
        /// account goes to its own handler.
        /// </summary>
        public void userStateChanged(UserState userState)
        {
            Logger.Trace($"Account id: {userState.getAccountId()}");

            if (userState.getAccountId() == _ownUserState.AccountId)
            {
                Enqueue(() => UpdateOwnUserStateAsync(userState));
                return; 
            }

            // Events for accounts that are not cached are dropped later in
            // UpdateCachedUciUserStateAsync.
            Enqueue(() => UpdateCachedUciUserStateAsync(userState));
        }
        public void accountRemoved(int i) { }

        #endregion

        #region overrides

        protected override void OnConnect()
        {
            base.OnConnect();
            // Loads the own state and user name once the connection is up.
            Enqueue(UpdateOwnUserAsync);
        }

        protected override void OnDisconnect()
        {
            base.OnDisconnect();
            // Resets everything that was cached once the connection is lost.
            Enqueue(ClearCachedUciUserStatesAsync);
        }

        #endregion

        #region private methods

        private async Task UpdateOwnUserAsync()
        {
            try
            {
                // Without a proxy, an empty UserState is used, so subscribers still get a value.
                var userState = Requests?.getUserState() ?? new UserState();
                var userName = Requests?.getUserName() ?? string.Empty;
                await UpdateOwnUserStateAsync(userState);

                // The user name is published only after the own state update has finished.
                _ownUserNameChanged.OnNext(userName);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private async Task UpdateOwnUserStateAsync(UserState userState)
        {
            await Task.Run(() =>
            {
                // The update happens in place, so every holder of this reference, the cache
                // included, sees the new values.
                _ownUserState.Update(userState);
                _ownUciUserStateChanged.OnNext(_ownUserState);

                Logger.Trace($"Own account ID: {_ownUserState.AccountId}");
                Logger.Debug($"Own user state changed. Telephony: {_ownUserState.TelephonyState}, presence: {_ownUserState.ChatPresence}, " +
                             $"dnd: {_ownUserState.DoNotDisturb}, redirect always: {_ownUserState.RedirectAlways}");

                // Active or Ringing asks NativeUtils to block the screensaver. Any other state
                // passes false.
                PreventScreensaverDuringCall(_ownUserState.TelephonyState);

                // After the first time, this TryAdd does nothing. The cached entry for the own id
                // is still this same instance.
                TryCacheUciUserState(_ownUserState);
            });
        }

        private void TryCacheUciUserState(UciUserState uciUserState)
        {
            Logger.Debug($"Account id {uciUserState.AccountId}, {uciUserState.TelephonyState}, {uciUserState.ChatPresence}");

            lock (_lock)
            {
                // TryAdd never replaces an entry that already exists.
                _cachedUciUserStatesByAccountId.TryAdd(uciUserState.AccountId, uciUserState);
            }
        }

        private async Task UpdateCachedUciUserStateAsync(UserState userState)
        {
            await Task.Run(() =>
            {
                lock (_lock)
                {
                    // Only accounts fetched earlier by a lookup get updates. All others are
                    // ignored.
                    if (!_cachedUciUserStatesByAccountId.TryGetValue(userState.getAccountId(), out var uciUserState))
                    {
                        return;
                    }

                    Logger.Trace($"Update cached account id: {userState.getAccountId()}");

                    uciUserState.Update(userState);
                    // OnNext is raised while _lock is held, so subscribers run under it.
                    _uciUserStateChanged.OnNext(uciUserState);
                }
            });
        }

        /// <summary>
        /// Clears the cache entry and the count together, so the next lookup fetches the account
        /// again and starts its count at 1.
        /// </summary>
        private void RemoveCacheUciUserStateByAccountId(int accountId)
        {
            lock (_lock)
            {
                _cachedUciUserStatesByAccountId.TryRemove(accountId, out _);
                _userStateSubscriptions.Remove(accountId);
            }
        }

        private void PreventScreensaverDuringCall(TelephonyUserState telephonyUserState)
        {
            var isInCall = telephonyUserState == TelephonyUserState.Active ||
                           telephonyUserState == TelephonyUserState.Ringing;
            NativeUtils.PreventScreensaver(isInCall);
        }

        /// <summary>
        /// Both callers hold _lock, which this plain Dictionary depends on. TryAdd starts the count
        /// at 1, and any later call adds one.
        /// </summary>
        private void AddOrUpdateUserStateSubscriptions(int accountId)
        {
            if (_userStateSubscriptions.TryAdd(accountId, 1))
            {
                return;
            }

            _userStateSubscriptions[accountId]++;
        }

        private List<int> GetAccountIdsToUnsubscribe(List<int> accountIds)
        {
            lock (_lock)
            {
                var accountIdsToUnsubscribe = new List<int>();
                foreach (var accountId in accountIds)
                {
                    if (_userStateSubscriptions.TryGetValue(accountId, out var subscriptions))
                    {
                        if (subscriptions == 1)
                        {
                            accountIdsToUnsubscribe.Add(accountId);
                        }
                        else
                        {
                            // A count that reaches 1 stays in place here. It is removed only when
                            // the unsubscribe request succeeds.
                            _userStateSubscriptions[accountId] = subscriptions - 1;
                        }

                        continue;
                    }

                    accountIdsToUnsubscribe.Add(accountId);
                }

                return accountIdsToUnsubscribe;
            }
        }

        private async Task ClearCachedUciUserStatesAsync()
        {
            await Task.Run(() =>
            {
                // The own state is reset and published before the others, and it is not marked
                // offline.
                _ownUserState.Reset();
                _ownUciUserStateChanged.OnNext(_ownUserState);

                lock (_lock)
                {
                    foreach (var cachedUciUserState in _cachedUciUserStatesByAccountId.Values)
                    {
                        // Each cached state is marked offline and published once, then dropped, so
                        // the offline state is the last value subscribers see for it.
                        cachedUciUserState.SetOffline();
                        _uciUserStateChanged.OnNext(cachedUciUserState);
                    }

                    _cachedUciUserStatesByAccountId.Clear();
                    // With the counts gone, a later unsubscribe for these ids takes the no-count
                    // path and sends a request.
                    _userStateSubscriptions.Clear();
                }
            });
        }
        #endregion
    }
}
