/*
 * Runs login and logout against the UCI connection. LoginAsync first cancels any earlier attempt,
 * then starts the connection and subscribes to the UCI state stream. It sends the login and maps
 * the first final state, or a timeout or cancellation, to a ConnectionStatus. A successful login
 * writes its credentials, protected, to a file and fetches a REST access token in the background;
 * a rejected login or a clearing logout deletes that file. The file is read once at construction,
 * and its values fill in the host's login id, password and port when a later login leaves them
 * out. Dependencies passed as null are resolved on first use.
 */
using System.Diagnostics;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Authentication.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Connection;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.Utils;
using NLog;
using Splat;

namespace CYTEREN.Domain.Services.Authentication;

/// <summary>
/// Login and logout through the UCI login (the REST login follows it), with the soft phone as the phone service chose it.
/// The credentials of the last successful login stand for the cached token: kept protected in the settings folder, so that
/// a later login, also after a new start, without credentials uses them, until a logout clears them.
/// </summary>
public class AuthenticationService : IAuthenticationService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// How long LoginAsync waits for a final UCI state before it logs out and reports the server as
    /// unavailable.
    /// </summary>
    private static readonly TimeSpan LoginTimeout = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Upper bound for LogoutAsync's wait for the logged-out state.
    /// </summary>
    private static readonly TimeSpan LogoutTimeout = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Root element name of the XML token file; reading and writing use the same one.
    /// </summary>
    private const string CachedTokenXmlRoot = "Token";

    /// <summary>
    /// Emits Success each time the background token fetch after a login returns a token.
    /// </summary>
    private readonly ISubject<ConnectionStateCode> _refreshedExpiredToken = new Subject<ConnectionStateCode>();
    /// <summary>
    /// These stay null until first use; the properties below, or RefreshAccessTokenAsync, fill
    /// them.
    /// </summary>
    private IUciConnectionService? _uciConnectionService;
    private IRestLoginService? _restLoginService;
    private OneHubConnectionService? _oneHubConnectionService;
    private IPhoneService? _phoneService;
    private readonly string _cachedTokenFilePath;
    /// <summary>
    /// In-memory copy of the file's credentials, null when none are cached. HasCachedOAuthToken and
    /// WithCachedCredentials read this copy, not the file.
    /// </summary>
    private CYTEREN.Domain.Models.ConnectionSettings? _cachedCredentials;
    /// <summary>
    /// Source of the login in progress. It is swapped atomically so that a new login or
    /// CancelOutstandingLoginAsync cancels a given attempt only once.
    /// </summary>
    private CancellationTokenSource? _loginCancellation;

    public AuthenticationService(IUciConnectionService? uciConnectionService = null, IRestLoginService? restLoginService = null,
        OneHubConnectionService? oneHubConnectionService = null, IPhoneService? phoneService = null, string? cachedTokenFilePath = null)
    {
        _uciConnectionService = uciConnectionService;
        _restLoginService = restLoginService;
        _oneHubConnectionService = oneHubConnectionService;
        _phoneService = phoneService;
        _cachedTokenFilePath = cachedTokenFilePath ?? CommonUtils.GetCombinedSettingsPath("token.xml");
        // Read only here. After this, the copy changes only through SetCachedCredentials, which
        // also rewrites or deletes the file.
        _cachedCredentials = ReadCachedCredentials();
    }

    private IUciConnectionService UciConnectionService => _uciConnectionService ??= ValidateUtils.EnsureService<IUciConnectionService>(null);

    private IPhoneService PhoneService => _phoneService ??= ValidateUtils.EnsureService<IPhoneService>(null);

    /// <summary>
    /// Needs the concrete OneHubConnectionService behind the registered interface. Any other
    /// implementation, or none, throws InvalidOperationException on first use.
    /// </summary>
    private OneHubConnectionService ConnectionService => _oneHubConnectionService ??=
        Locator.Current.GetService<IOneHubConnectionService>() as OneHubConnectionService
        ?? throw new InvalidOperationException($"{nameof(OneHubConnectionService)} is not registered");

    public string? AccessToken { get; private set; }

    /// <summary>
    /// False for Active Directory logins and for any state other than logged in.
    /// </summary>
    public bool CanChangePassword => UciConnectionService.ConnectionState == UciConnectionState.ConnectionStateLoggedIn
                                     && !UciConnectionService.IsActiveDirectoryLogin;

    public DateTime ConnectionTimestamp { get; private set; }

    public string NetworkHost => UciConnectionService.NetworkHost ?? string.Empty;

    public IObservable<ConnectionStateCode> RefreshedExpiredToken => _refreshedExpiredToken.AsObservable();

    public Task CancelOutstandingLoginAsync()
    {
        // Exchange takes and clears the pending source in one step, so two callers cannot both
        // cancel and log out the same attempt.
        var loginCancellation = Interlocked.Exchange(ref _loginCancellation, null);
        if (loginCancellation is not null)
        {
            Logger.Debug("Cancel outstanding login");
            loginCancellation.Cancel();
            // Passes false where LogoutAsync passes its clearCredentials flag, so the abandoned
            // attempt's session ends but the credentials stay.
            UciConnectionService.Logout(false);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Opens the server's web application, where the user changes the password.
    /// </summary>
    public Task ChangePasswordAsync()
    {
        // A null AccessToken interpolates as empty, leaving the token parameter blank.
        var uri = $"{UciConnectionService.ProtocolPrefix}//{NetworkHost}:{UciConnectionService.WebPort}/app/#/?token={AccessToken}";
        Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
        return Task.CompletedTask;
    }

    public bool HasCachedOAuthToken() => _cachedCredentials is not null;

    public async Task<ConnectionStatus> LoginAsync(ConnectionSettings connectionSettings, bool silentLogin, bool isAutomaticLogin)
    {
        // Ends any earlier attempt first, so at most one login source is pending.
        await CancelOutstandingLoginAsync();
        var loginCancellation = new CancellationTokenSource();
        // Stored so that CancelOutstandingLoginAsync can reach this attempt.
        _loginCancellation = loginCancellation;
        using var timeout = new CancellationTokenSource(LoginTimeout);
        // Either a user cancellation or the 30-second timeout ends the wait below.
        using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(loginCancellation.Token, timeout.Token);

        ConnectionService.BeginConnection(connectionSettings.ConnectionId);
        // ToTask subscribes here, before Login is called, so no state from this attempt is missed.
        // SkipWhile drops states left over until Connecting appears, and FirstAsync takes the
        // first logged-in or failed state after it.
        var outcome = ConnectionService.UciConnectionStateChanged
            .Select(uciConnectionStateEvent => uciConnectionStateEvent.ConnectionState)
            .SkipWhile(uciConnectionState => uciConnectionState != UciConnectionState.ConnectionStateConnecting)
            .FirstAsync(uciConnectionState => uciConnectionState is UciConnectionState.ConnectionStateLoggedIn
                or UciConnectionState.ConnectionStateFailed or UciConnectionState.ConnectionStateFailedAuthentication)
            .ToTask(cancellation.Token);

        // The phone service's soft phone choice is copied into the settings that the UCI login
        // receives.
        connectionSettings.UseSoftPhone = PhoneService.UseSoftPhone;
        try
        {
            // When silentLogin is set, a silent login is tried first. Explicit credentials,
            // completed from the cache, are sent only if it is not requested or returns false.
            if (!(silentLogin && UciConnectionService.SilentLogin()))
            {
                UciConnectionService.Login(WithCachedCredentials(connectionSettings));
            }
        }
        catch (ArgumentException ex)
        {
            // Settings that Login rejects with an ArgumentException are reported as invalid user
            // data, without waiting on the state stream.
            Logger.Warn(ex.Message);
            return new ConnectionStatus(ConnectionState.Inactive, ConnectionStateCode.UserDataInvalid);
        }

        UciConnectionState uciConnectionState;
        try
        {
            uciConnectionState = await outcome;
        }
        catch (OperationCanceledException) when (timeout.IsCancellationRequested)
        {
            // On timeout, the half-open attempt is logged out and the server is reported
            // unavailable; the timeout check comes first, so it wins over an automatic login.
            UciConnectionService.Logout(false);
            return new ConnectionStatus(ConnectionState.Inactive, ConnectionStateCode.ServerUnavailable);
        }
        catch (OperationCanceledException) when (isAutomaticLogin)
        {
            // A cancelled automatic login is reported as such. A cancelled manual login matches
            // neither filter, so its OperationCanceledException reaches the caller.
            return new ConnectionStatus(ConnectionState.Unknown, ConnectionStateCode.AutomaticLoginCanceled);
        }
        finally
        {
            // Clears the field only if it still holds this attempt's source, so a newer login's
            // source is left untouched.
            Interlocked.CompareExchange(ref _loginCancellation, null, loginCancellation);
        }

        switch (uciConnectionState)
        {
            case UciConnectionState.ConnectionStateLoggedIn:
                // Only the settings of a successful login are cached.
                SetCachedCredentials(connectionSettings);
                ConnectionTimestamp = DateTime.Now;
                // Not awaited: the token arrives in the background, and RefreshAccessTokenAsync
                // logs its own failures.
                _ = RefreshAccessTokenAsync();
                return new ConnectionStatus(ConnectionState.Connected);

            case UciConnectionState.ConnectionStateFailedAuthentication:
                // Rejected credentials are removed from memory and disk, so they are not offered
                // again.
                SetCachedCredentials(null);
                return new ConnectionStatus(ConnectionState.Inactive, ConnectionStateCode.UserDataInvalid);

            // FirstAsync lets only three states through, so this branch is ConnectionStateFailed.
            default:
                return new ConnectionStatus(ConnectionState.Inactive, ConnectionStateCode.ConnectionFailed);
        }
    }

    public async Task LogoutAsync(bool isManualLogout, bool clearCredentials)
    {
        Logger.Debug($"Logout, manual: {isManualLogout}, clear credentials: {clearCredentials}");
        if (clearCredentials)
        {
            // Clearing deletes the token file and forgets the access token before the UCI logout
            // is sent.
            SetCachedCredentials(null);
            AccessToken = null;
        }

        UciConnectionService.Logout(clearCredentials);
        // Waits at most 10 seconds for the logged-out state.
        await UciConnectionService.WaitForUciConnectionState(UciConnectionState.ConnectionStateLoggedOut, LogoutTimeout);
    }

    /// <summary>
    /// A login without credentials takes those of the last successful login to the same host.
    /// </summary>
    private ConnectionSettings WithCachedCredentials(ConnectionSettings connectionSettings)
    {
        var cachedCredentials = _cachedCredentials;
        // Cached values apply only to the same host. For example, a cache for host A leaves a
        // login to host B unchanged.
        if (cachedCredentials is null || cachedCredentials.NetworkHost != connectionSettings.NetworkHost)
        {
            return connectionSettings;
        }

        if (string.IsNullOrEmpty(connectionSettings.LoginId))
        {
            connectionSettings.LoginId = cachedCredentials.LoginId;
        }

        // The password is taken only when the login id, which may just have been filled from the
        // cache, equals the cached one, so a different user never receives it.
        if ((connectionSettings.Password is null || connectionSettings.Password.Length == 0) && connectionSettings.LoginId == cachedCredentials.LoginId)
        {
            connectionSettings.Password = cachedCredentials.Password;
        }

        // 0 stands for no port given.
        if (connectionSettings.UciPort == 0)
        {
            connectionSettings.UciPort = cachedCredentials.UciPort;
        }

        return connectionSettings;
    }

    /// <summary>The cached credentials of an earlier start: host, UCI port, login id and password, one a line, protected.</summary>
    private CYTEREN.Domain.Models.ConnectionSettings? ReadCachedCredentials()
    {
        var protectedToken = XmlUtils.LoadXmlFile<string>(_cachedTokenFilePath, null, CachedTokenXmlRoot);
        // A null protected value or result yields null lines through the ?. operator. Anything
        // other than exactly four lines gives no cache.
        var lines = PasswordEncryption.StringFromSecureString(PasswordEncryption.UnProtectToSecureString(protectedToken))?.Split('\n');
        return lines is { Length: 4 }
            ? new CYTEREN.Domain.Models.ConnectionSettings
            {
                NetworkHost = lines[0], UciPort = int.Parse(lines[1]), LoginId = lines[2], Password = PasswordEncryption.StringToSecureString(lines[3])
            }
            : null;
    }

    private void SetCachedCredentials(CYTEREN.Domain.Models.ConnectionSettings? credentials)
    {
        _cachedCredentials = credentials;
        if (credentials is null)
        {
            File.Delete(_cachedTokenFilePath);
            return;
        }

        // Written one value per line, in the order ReadCachedCredentials expects: host, port,
        // login id, password.
        var token = string.Join('\n', credentials.NetworkHost, credentials.UciPort, credentials.LoginId,
            PasswordEncryption.StringFromSecureString(credentials.Password));
        XmlUtils.SaveXmlFile(_cachedTokenFilePath, PasswordEncryption.Protect(token), CachedTokenXmlRoot);
    }

    private async Task RefreshAccessTokenAsync()
    {
        try
        {
            _restLoginService ??= ValidateUtils.EnsureService<IRestLoginService>(null);
            AccessToken = await _restLoginService.GetAuthTokenAsync();
            // Subscribers hear of a token only when one arrived; a null result is silent.
            if (AccessToken is not null)
            {
                _refreshedExpiredToken.OnNext(ConnectionStateCode.Success);
            }
        }
        catch (Exception ex)
        {
            // Failures are only logged, because no caller awaits this task.
            Logger.Warn(ex, "No access token");
        }
    }
}
