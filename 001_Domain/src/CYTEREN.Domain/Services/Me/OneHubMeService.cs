/*
 * Gathers the logged-in user's data from several UCI services and the REST user service behind one
 * facade. Services not passed in are resolved on first use and then kept. Nothing is watched until
 * EnsureStarted first runs, on any subscription to the public observables or on a permission or
 * login call. From then on it follows the own user state to keep User current, re-checks known
 * permissions on connection changes and fills the phone cache from phone id changes. Signal
 * numbers load on demand and after each selection.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.Account;
using CYTEREN.Domain.Models.Uci.UserState;
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.User;
using CYTEREN.Domain.Services.User.Models;
using CYTEREN.Domain.Utils;
using DynamicData;
using NLog;

namespace CYTEREN.Domain.Services.Me;

/// <summary>
/// The logged-in user: its account and state (UCI account and user state), its permissions (UCI login), its phones,
/// signal (display) numbers and call waiting (UCI phone), its avatar (REST user).
/// </summary>
public class OneHubMeService : IOneHubMeService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Replays the last user so late subscribers get it; permission changes use a plain subject and
    /// reach only those already subscribed.
    /// </summary>
    private readonly ISubject<OneHubUser> _userChanged = new ReplaySubject<OneHubUser>(1);
    private readonly ISubject<OneHubPermission> _permissionChanged = new Subject<OneHubPermission>();
    private readonly ISubject<OneHubSignalPhoneNumber?> _signalPhoneNumberChanged = new ReplaySubject<OneHubSignalPhoneNumber?>(1);
    private readonly SourceCache<OneHubPhone, string> _phones = new(phone => phone.Id);
    private readonly SourceCache<OneHubSignalPhoneNumber, string> _signalPhoneNumbers = new(number => number.PhoneNumber.Id);
    /// <summary>
    /// Last known grant of each permission asked about; only these names are re-checked when the
    /// connection changes, and only known names can raise a change.
    /// </summary>
    private readonly ConcurrentDictionary<string, bool> _permissions = new();
    private readonly object _startLock = new();
    private IUciConnectionService? _uciConnectionService;
    private IUciAccountService? _uciAccountService;
    private IUciUserStateService? _uciUserStateService;
    private IUciPhoneService? _uciPhoneService;
    private IRestUsersService? _restUsersService;
    private bool _started;

    /// <summary>
    /// Any service may be null here; the matching private property resolves it on first access.
    /// </summary>
    public OneHubMeService(IUciConnectionService? uciConnectionService = null, IUciAccountService? uciAccountService = null,
        IUciUserStateService? uciUserStateService = null, IUciPhoneService? uciPhoneService = null, IRestUsersService? restUsersService = null)
    {
        _uciConnectionService = uciConnectionService;
        _uciAccountService = uciAccountService;
        _uciUserStateService = uciUserStateService;
        _uciPhoneService = uciPhoneService;
        _restUsersService = restUsersService;
    }

    public IObservable<OneHubPermission> PermissionChanged => Started(_permissionChanged.AsObservable());

    /// <summary>
    /// Null primary phone ids are dropped, so subscribers see only set phones.
    /// </summary>
    public IObservable<OneHubPhone> PrimaryPhoneChanged => Started(UciPhoneService.PrimaryPhoneChanged.Where(phoneId => phoneId is not null).Select(ToPhone));

    public IObservable<OneHubSignalPhoneNumber?> SignalPhoneNumberChanged => Started(_signalPhoneNumberChanged.AsObservable());

    public OneHubUser User { get; private set; }

    public IObservable<OneHubUser> UserChanged => Started(_userChanged.AsObservable());

    private IUciConnectionService UciConnectionService => _uciConnectionService ??= ValidateUtils.EnsureService<IUciConnectionService>(null);

    private IUciUserStateService UciUserStateService => _uciUserStateService ??= ValidateUtils.EnsureService<IUciUserStateService>(null);

    private IUciPhoneService UciPhoneService => _uciPhoneService ??= ValidateUtils.EnsureService<IUciPhoneService>(null);

    private IRestUsersService RestUsersService => _restUsersService ??= ValidateUtils.EnsureService<IRestUsersService>(null);

    public IObservable<IChangeSet<OneHubPhone, string>> ConnectPhones() => Started(_phones.Connect());

    public IObservable<IChangeSet<OneHubSignalPhoneNumber, string>> ConnectSignalPhoneNumbers()
    {
        // Each connect starts a reload without awaiting it; its errors are logged inside
        // LoadSignalPhoneNumbersAsync, and the cache fills when it completes.
        _ = LoadSignalPhoneNumbersAsync();
        return Started(_signalPhoneNumbers.Connect());
    }

    public async Task DeleteAvatarAsync()
    {
        var ownUser = await RestUsersService.GetOwnUserAsync();
        // Saves the own user again with no file path and the last flag true, where
        // UpdateAvatarAsync passes a path and false.
        await RestUsersService.SaveUserAsync(ownUser, null, null, true);
    }

    /// <summary>
    /// Asks the server for a permission the user does not hold yet (a licence it may hand out).
    /// </summary>
    public async Task<bool> EnsurePermissionGrantedAsync(string permission)
    {
        EnsureStarted();
        var granted = await UciConnectionService.RequestPermissionIfRequiredAsync(permission);
        // The first query of a name only records it. A later call whose answer differs raises the
        // change with IsChanged true, for example when false was recorded and true comes back.
        if (_permissions.TryGetValue(permission, out var wasGranted) && wasGranted != granted)
        {
            _permissionChanged.OnNext(new OneHubPermission(permission, granted, true));
        }

        _permissions[permission] = granted;
        return granted;
    }

    public async Task<bool> GetCallWaitingIndicationAsync() => await UciPhoneService.GetCallWaitingIndicationAsync();

    public async Task<OneHubPhoneNumbersConfig> GetPhoneNumbersConfigAsync()
    {
        // A user loaded here is not stored in User and raises nothing; with no user the internal
        // number is null.
        var user = User ?? await LoadUserAsync();
        return new OneHubPhoneNumbersConfig { InternalPhoneNumber = user?.InternalPhoneNumber };
    }

    public async Task<List<OneHubPhone>> GetPhonesAsync() =>
        (await UciPhoneService.GetPhoneInfosAsync() ?? new List<string>()).Select(ToPhone).ToList();

    /// <summary>
    /// The user may use this client when the server accepted its UCI login; the own user is there before the answer (the
    /// answer makes the connection count as connected).
    /// </summary>
    public async Task<bool> HasLoginPermissionAsync()
    {
        EnsureStarted();
        if (UciConnectionService.ConnectionState != UciConnectionState.ConnectionStateLoggedIn)
        {
            return false;
        }

        // Runs the own user state through the same handler as the change stream, so User is set
        // before true is returned.
        var ownUserState = await UciUserStateService.GetOwnUserStateAsync();
        if (ownUserState is not null)
        {
            await OnOwnUserStateChangedAsync(ownUserState);
        }

        return true;
    }

    public bool IsPermissionGranted(string permission)
    {
        EnsureStarted();
        // Records the grant so later connection changes can compare against it, but raises no
        // change itself.
        var granted = UciConnectionService.IsPermissionGranted(permission);
        _permissions[permission] = granted;
        return granted;
    }

    /// <summary>
    /// Null or empty ids are rejected first, since a missing User would otherwise match a null id.
    /// </summary>
    public bool IsUserMe(string userId) => !string.IsNullOrEmpty(userId) && User?.Id == userId;

    public async Task SetCallWaitingIndicationAsync(bool enabled) => await UciPhoneService.SetCallWaitingIndicationAsync(enabled);

    public async Task SetChatPresenceMessageAsync(string chatPresenceMessage) =>
        await UciUserStateService.SetChatPresenceMessageAsync(chatPresenceMessage ?? string.Empty);

    public async Task SetDoNotDisturbAsync(bool enabled) => await UciUserStateService.SetTelephonyDndAsync(enabled);

    public async Task SetPrimaryPhoneAsync(string phoneId) => await UciPhoneService.SetPrimaryPhoneIdAsync(phoneId);

    public async Task SetSignalPhoneNumberAsync(string phoneNumberId)
    {
        await UciPhoneService.SetDisplayNumberIdAsync(phoneNumberId);
        // Reloads so the Enabled flags and SignalPhoneNumberChanged follow the new selection.
        await LoadSignalPhoneNumbersAsync();
    }

    public async Task UpdateAvatarAsync(byte[] avatar)
    {
        // The REST save is given a file path, so the bytes are written to a temporary file first;
        // finally deletes it even when writing or saving fails.
        var avatarFilePath = Path.GetTempFileName();
        try
        {
            await File.WriteAllBytesAsync(avatarFilePath, avatar);
            var ownUser = await RestUsersService.GetOwnUserAsync();
            await RestUsersService.SaveUserAsync(ownUser, null, avatarFilePath, false);
        }
        finally
        {
            File.Delete(avatarFilePath);
        }
    }

    /// <summary>
    /// Defer runs EnsureStarted at subscription time, not when the property is read, so merely
    /// reading an observable starts nothing.
    /// </summary>
    private IObservable<T> Started<T>(IObservable<T> observable) => Observable.Defer(() =>
    {
        EnsureStarted();
        return observable;
    });

    /// <summary>
    /// Follows the older services once they are there: the own user state (account, avatar), the UCI connection
    /// (permissions at login and logout) and the phones.
    /// </summary>
    private void EnsureStarted()
    {
        // The lock lets only one caller set the flag; that caller alone makes the subscriptions
        // below, outside the lock.
        lock (_startLock)
        {
            if (_started)
            {
                return;
            }

            _started = true;
        }

        UciUserStateService.OwnUciUserStateChanged
            .Where(ownUserState => ownUserState is not null)
            .Subscribe(ownUserState => _ = OnOwnUserStateChangedAsync(ownUserState));
        UciConnectionService.IsUciConnectedChanged.Subscribe(_ => ReevaluatePermissions());
        // Maps the id list's changes onto the keyed cache. Add and AddRange add, while Remove,
        // RemoveRange and Clear remove by id; other reasons such as Replace leave the cache
        // unchanged.
        UciPhoneService.ConnectPhoneIds().Subscribe(changes =>
        {
            foreach (var change in changes)
            {
                switch (change.Reason)
                {
                    case ListChangeReason.Add:
                        _phones.AddOrUpdate(ToPhone(change.Item.Current));
                        break;
                    case ListChangeReason.AddRange:
                        _phones.AddOrUpdate(change.Range.Select(ToPhone));
                        break;
                    case ListChangeReason.Remove:
                        _phones.RemoveKey(change.Item.Current);
                        break;
                    case ListChangeReason.RemoveRange or ListChangeReason.Clear:
                        _phones.RemoveKeys(change.Range);
                        break;
                }
            }
        });
    }

    private async Task OnOwnUserStateChangedAsync(UciUserState ownUserState)
    {
        if (ownUserState.AccountId == 0)
        {
            return;
        }

        // Reuses the current User when the ids match, for example AccountId 42 and User.Id "42",
        // so only a different account triggers a search.
        var user = User?.Id == ownUserState.AccountId.ToString() ? User : await LoadUserAsync(ownUserState.AccountId);
        if (user is null)
        {
            return;
        }

        user.AvatarHash = ownUserState.AvatarHash ?? string.Empty;
        // Only a different user object updates User and emits; an avatar hash change on the same
        // user is written in place without emitting.
        if (User != user)
        {
            User = user;
            _userChanged.OnNext(user);
        }
    }

    private async Task<OneHubUser?> LoadUserAsync(int? accountId = null)
    {
        // Without an argument the account comes from the own user state; null or 0 means no
        // account and gives null.
        accountId ??= (await UciUserStateService.GetOwnUserStateAsync())?.AccountId;
        if (accountId is null or 0)
        {
            return null;
        }

        _uciAccountService ??= ValidateUtils.EnsureService<IUciAccountService>(null);
        // Of the search results only the one whose AccountId equals the asked id is taken; none,
        // or a null result list, gives null.
        var users = await _uciAccountService.SearchAccountsAsync(accountId.ToString(), UciUserDataSearchType.CompleteData);
        var userData = users?.FirstOrDefault(user => user.AccountId == accountId);
        return userData is null ? null : OneHubUserService.ToOneHubUser(userData);
    }

    private void ReevaluatePermissions()
    {
        // ConcurrentDictionary lets the loop write back while enumerating keys; these changes come
        // from the connection, so IsChanged is false.
        foreach (var permission in _permissions.Keys)
        {
            var granted = UciConnectionService.IsPermissionGranted(permission);
            if (_permissions.TryGetValue(permission, out var wasGranted) && wasGranted != granted)
            {
                _permissions[permission] = granted;
                _permissionChanged.OnNext(new OneHubPermission(permission, granted, false));
            }
        }
    }

    private async Task LoadSignalPhoneNumbersAsync()
    {
        try
        {
            var displayNumbers = await UciPhoneService.GetAvailableDisplayNumbersAsync() ?? new List<PhoneNumberInfo>();
            var displayNumberId = await UciPhoneService.GetDisplayNumberIdAsync();
            var signalPhoneNumbers = displayNumbers.Select(displayNumber =>
            {
                // Known numbers keep their object, so subscribers to its EnabledChanged see the
                // flag move. New ones get empty country and area codes, so ResolvedNumber is the
                // bare number, and they count as internal when not external.
                var known = _signalPhoneNumbers.Lookup(displayNumber.NumberId);
                var signalPhoneNumber = known.HasValue ? known.Value : new OneHubSignalPhoneNumber
                {
                    GroupId = string.Empty,
                    PhoneNumber = new OneHubPhoneNumber(displayNumber.NumberId, string.Empty, string.Empty, displayNumber.Number, false, !displayNumber.IsExternal),
                    Visible = true
                };
                // Only numbers whose id equals the selected display id are enabled; if none
                // matches, all are disabled.
                signalPhoneNumber.Enabled = displayNumber.NumberId == displayNumberId;
                return signalPhoneNumber;
            }).ToList();

            _signalPhoneNumbers.Edit(cache =>
            {
                // Drops ids no longer offered before adding or updating the rest, in one edit so
                // subscribers see a single change set.
                cache.RemoveKeys(cache.Keys.Except(signalPhoneNumbers.Select(number => number.PhoneNumber.Id)).ToList());
                cache.AddOrUpdate(signalPhoneNumbers);
            });
            // Emits the first enabled number, or null when none is selected.
            _signalPhoneNumberChanged.OnNext(signalPhoneNumbers.FirstOrDefault(number => number.Enabled));
        }
        catch (Exception ex)
        {
            // Failures are logged and not rethrown, so neither the connect call nor
            // SetSignalPhoneNumberAsync sees them.
            Logger.Error(ex, "Could not load the signal phone numbers");
        }
    }

    /// <summary>
    /// The phone matching OwnSoftPhoneId is named "Softphone"; any other phone is named by its id.
    /// </summary>
    private OneHubPhone ToPhone(string phoneId) => new()
    {
        Id = phoneId,
        Name = phoneId == UciPhoneService.OwnSoftPhoneId ? "Softphone" : phoneId
    };
}
