/*
 * Drives the login dialog: builds connection settings from the bound fields and the shared
 * settings, calls the authentication service, then watches the connection service's status stream
 * until one final result is known. Manual submit and automatic login both go through
 * TryLoginAsync, which sets IsLoggingIn, prepares the phone settings and hands over to
 * WaitForConnectionAsync. WaitForConnectionAsync routes each status to handlers that run
 * permission and license checks and complete a shared TaskCompletionSource with the outcome.
 * Failures are written to ConnectionStatus, which HandleRequiredLogoutAsync then reads to decide
 * on a logout. On success the host and port are saved, the stored login data is wiped and the
 * in-memory password is dropped.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using Grpc.Core;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Authentication;
using CYTEREN.Domain.Services.Authentication.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Connection;
using CYTEREN.Domain.Services.Connection.Models;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.System;
using CYTEREN.Localization;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.UI.Various;
using CYTEREN.Utils;
using SolvaRia.Utils.Utils;

namespace CYTEREN.UI.ViewModels.Dialogs.Login;

/// <summary>
/// Login-ViewModel
/// </summary>
public partial class LoginViewModel : ValidateDialogViewModel, IActivatableViewModel
{
    private readonly Logger _logger;
    private readonly CompositeDisposable _cleanUp = [];
    private bool _disposed;
    /// <summary>
    /// Overwritten with a fresh GUID string by every login attempt.
    /// </summary>
    private string? _connectionId;
    private readonly IAuthenticationService _authenticationService;
    private readonly IOneHubSystemService _oneHubSystemService;
    private readonly IOneHubConnectionService _oneHubConnectionService;
    private readonly IOneHubMeService _oneHubMeService;
    private readonly IPhoneService _phoneService;
    private readonly IDialogService _dialogService;

    /// <summary>
    /// Holds the unprotected password for the current attempt; CreateConnectionSettings sets it,
    /// and it is cleared only after a successful connection.
    /// </summary>
    private SecureString? _securedPassword;
    /// <summary>
    /// Set through UpdateConnectionStatus, which also logs it; HandleRequiredLogoutAsync reads its
    /// Error, so the status must be updated before that call.
    /// </summary>
    [Reactive] public ConnectionStatus ConnectionStatus { get; set; }
    [Reactive] public string? NetworkHost { get; set; }
    /// <summary>
    /// Raw text from the view; CreateConnectionSettings parses it, and any value that is not a
    /// number gives web port 0.
    /// </summary>
    [Reactive] public string? ManualWebPortOverride { get; set; }
    [Reactive] public bool IsLoggingIn { get; set; }
    [Reactive] public bool ShowAdvanced { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to use soft phone.
    /// </summary>
    public bool UseSoftPhone
    {
        // Has no backing field; reads and writes go straight to the shared settings object.
        get => SettingsManager.Settings.UseSoftPhone;
        set => SettingsManager.Settings.UseSoftPhone = value;
    }

    /// <summary>
    /// TryLoginAsync clears this after every attempt, except one that ends as a cancelled automatic
    /// login, so such an attempt can run again.
    /// </summary>
    public bool DoAutomaticLogin { get; set; }

    public override DialogType DialogType => DialogType.OverlappedClose;

    /// <summary>
    /// A new instance is built on each read.
    /// </summary>
    public override DialogProperties? DialogProperties => new()
    {
        Title = LocalizationResource.WindowLoginTitle,
        Width = 700,
        Height = 400,
    };

    public ViewModelActivator Activator { get; }

    /// <summary>
    /// Does nothing unless automatic login is requested and IsUserDataPresent passes; only a
    /// successful attempt closes the dialog, so on failure it stays open with the error status. A
    /// null scheduler falls back to the main thread scheduler, and disposing the given disposable
    /// stops observing the result.
    /// </summary>
    private void TriggerAutomaticLogin(CompositeDisposable disposable, IScheduler scheduler)
    {
        if (!DoAutomaticLogin || !IsUserDataPresent())
        {
            return;
        }

        Observable.FromAsync(TryLoginAsync)
            .Where(isLoginSuccessful => isLoginSuccessful)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                CloseDialog(true);
            })
            .DisposeWith(disposable);
    }

    public override ReactiveCommand<Unit, Unit> SubmitAsyncCommand { get; }

    public override ReactiveCommand<Unit, Unit> CancelAsyncCommand { get; }

    /// <summary>
    /// Manual submit uses the same path as automatic login.
    /// </summary>
    protected override async Task<bool> SubmitAsyncEx()
    {
        return await TryLoginAsync();
    }

    /// <summary>
    /// With no attempt in progress, cancelling is allowed at once; otherwise the service is asked
    /// to abort the login in progress and false is returned instead of true.
    /// </summary>
    protected override async Task<bool> CancelAsyncEx()
    {
        if (!IsLoggingIn)
        {
            return true;
        }

        await _authenticationService.CancelOutstandingLoginAsync();
        return false;
    }

    /// <summary>
    /// Checks run in order: a host is always required; a cached OAuth token is then enough;
    /// otherwise both a login id and SavePassword are needed. For example, host set, no token,
    /// login id set and SavePassword false returns false.
    /// </summary>
    private bool IsUserDataPresent()
    {
        // Basic data models.
        if (string.IsNullOrEmpty(NetworkHost))
        {
            return false;
        }

        if (_authenticationService.HasCachedOAuthToken())
        {
            return true;
        }

        // Alternatively validate password and login id.
        if (string.IsNullOrEmpty(SettingsManager.Settings.LoginId))
        {
            return false;
        }

        if (!SettingsManager.Settings.SavePassword)
        {
            return false;
        }

        return true;
    }

    private async Task<bool> TryLoginAsync()
    {
        // Create a new connection ID for this login attempt.
        var connectionId = Guid.NewGuid().ToString();
        _connectionId = connectionId;

        _logger.Debug($"Try login, connection id {connectionId}");

        // Also loads _securedPassword as a side effect; this runs before IsLoggingIn is set and
        // outside the try block.
        var connectionSettings = CreateConnectionSettings(connectionId);

        IsLoggingIn = true;
        try
        {
            // Phone preparation catches its own exceptions, so a phone failure never stops the
            // login.
            await PreparePhoneSettingsAsync();

            UpdateConnectionStatus(new ConnectionStatus(ConnectionState.Connecting));

            // Await streams connection.
            var loginStatus = await _authenticationService.LoginAsync(connectionSettings, false, DoAutomaticLogin);
            // Brings the cached login window to the front after the login call returns, whatever
            // the outcome.
            SetLoginViewToForeground();

            // Handle automatic login cancellation. We may try again later.
            if (DoAutomaticLogin && loginStatus.State == ConnectionState.Unknown
                                 && loginStatus.Error == ConnectionStateCode.AutomaticLoginCanceled)
            {
                _logger.Debug("Automatic login was canceled, we may try again later.");
            }
            else
            {
                DoAutomaticLogin = false;
            }

            // Handle login status early exit.
            if (loginStatus.IsDisconnected)
            {
                _logger.Warn($"Try login got disconnected with {loginStatus.State} and {loginStatus.Error}");

                UpdateConnectionStatus(loginStatus);

                return false;
            }

            // Await the final state.
            return await WaitForConnectionAsync(connectionId);
        }
        catch (OperationCanceledException)
        {
            _logger.Debug("Login cancelled");
            return false;
        }
        catch (Exception ex)
        {
            _logger.Error(ex);

            DoAutomaticLogin = false;

            return false;
        }
        finally
        {
            // Clear IsLoggingIn only
            // Connection status is handled by the wait loop.
            IsLoggingIn = false;
        }
    }

    /// <summary>
    /// Waits for the connection to complete.
    /// </summary>
    /// <param name="connectionId"></param>
    /// <returns></returns>
    private async Task<bool> WaitForConnectionAsync(string connectionId)
    {
        // Completed by the state handlers; they use TrySetResult and check IsCompleted, so only
        // the first result counts.
        var tcs = new TaskCompletionSource<bool>();

        var sub = _oneHubConnectionService.ServicesConnectionStatusChanged
            .Where(s => s.ConnectionId == connectionId || string.IsNullOrEmpty(s.ConnectionId))
            .DistinctUntilChanged(s => s.ServicesConnectionState)
            .Do(s => _logger.Debug($"WaitForConnection: {s.ServicesConnectionState}, id={s.ConnectionId}"))
            .SelectMany(s =>
                Observable.FromAsync(() => HandleConnectionStateAsync(s, tcs))
            )
            .Subscribe(
                _ => { /* No-op; we use the TaskCompletionSource to return final result */ },
                ex => tcs.TrySetException(ex)
            );

        try
        {
            var isConnected = await tcs.Task;
            if (isConnected)
            {
                // Settings are saved and the password reference dropped only on success.
                SaveConnectionSettings();
                _securedPassword = null;
            }

            return isConnected;
        }
        finally
        {
            // The subscription is disposed on every exit, including when the await throws.
            sub?.Dispose();
        }
    }

    /// <summary>
    /// Only these four states act; any other state is ignored and the wait goes on.
    /// </summary>
    private async Task HandleConnectionStateAsync(OneHubServicesConnectionStatus status, TaskCompletionSource<bool> tcs)
    {
        // Early exit if tcs has already completed.
        if (tcs.Task.IsCompleted)
        {
            return;
        }

        switch (status.ServicesConnectionState)
        {
            case OneHubServiceConnectionState.RecvAuthenticated:
            {
                await HandlePermissionCheckAsync(status, tcs);
                break;
            }
            case OneHubServiceConnectionState.NotReconnecting:
            case OneHubServiceConnectionState.DisconnectedOrReconnectFailed:
            case OneHubServiceConnectionState.RecvUnauthenticated:
            {
                await HandleTerminalStateAsync(status, tcs);
                break;
            }
        }
    }

    /// <summary>
    /// When permission is granted this returns without completing the task, so the result comes
    /// from a later terminal state. When permission is denied, the error stays ConnectionFailed; an
    /// RpcException is mapped to its own code, and any other exception becomes
    /// GrpcConnectionFailed.
    /// </summary>
    private async Task HandlePermissionCheckAsync(OneHubServicesConnectionStatus status,
        TaskCompletionSource<bool> tcs)
    {
        var connectionError = ConnectionStateCode.ConnectionFailed;
        try
        {
            var hasLoginPermission = await _oneHubMeService.HasLoginPermissionAsync();
            _logger.Debug($"Has login permission: {hasLoginPermission}");

            // The permission result is passed to the connection service before the outcome is
            // decided.
            _oneHubConnectionService.UpdateHasGrpcPermission(hasLoginPermission);

            if (hasLoginPermission)
            {
                // Login OK. Wait for NotReconnecting state signal.
                // Late exit
                return;
            }
        }
        catch (RpcException ex)
        {
            _logger.Error(ex.Message);
            connectionError = ex.ToConnectionError();
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            connectionError = ConnectionStateCode.GrpcConnectionFailed;
        }

        // Early exit
        UpdateConnectionStatus(new ConnectionStatus(ConnectionState.Inactive, connectionError));

        await HandleRequiredLogoutAsync();

        tcs.TrySetResult(false);
    }

    /// <summary>
    /// A status that is not connected is converted and ends the attempt. A connected one runs the
    /// license checks: the terminal-server check wins, and the softphone check runs only when that
    /// one does not fail. For example, on a terminal server without permission the error is
    /// TerminalServerLicenseError and the softphone permission is not queried.
    /// </summary>
    private async Task HandleTerminalStateAsync(OneHubServicesConnectionStatus status, TaskCompletionSource<bool> tcs)
    {
        // Exit if service connections are not active.
        if (!status.Connected)
        {
            UpdateConnectionStatus(ConvertToConnectionState(status));

            await HandleRequiredLogoutAsync();

            tcs.TrySetResult(false);

            return;
        }

        ConnectionStateCode? licenseError = null;

        // Is user on terminal server without license?
        if (RdpUtils.IsRunningOnTerminalServer() && !await EnsureTerminalServerPermissionAsync())
        {
            licenseError = ConnectionStateCode.TerminalServerLicenseError;
        }

        // Is required softPhone license is missing?
        else if (UseSoftPhone && !await EnsureSoftphonePermissionAsync())
        {
            licenseError = ConnectionStateCode.SoftPhoneLicenseRequired;
        }

        // Check if login is already completed
        if (tcs.Task.IsCompleted)
        {
            return;
        }

        // Handle license issues
        if (licenseError is not null)
        {
            UpdateConnectionStatus(new ConnectionStatus(ConnectionState.Inactive, licenseError.Value));

            await HandleRequiredLogoutAsync();

            tcs.TrySetResult(false);
        }
        else
        {
            // Login is successful
            UpdateConnectionStatus(new ConnectionStatus(ConnectionState.Connected));
            tcs.TrySetResult(true);
        }
    }

    /// <summary>
    /// Logs out only when the current error reports NeedsLogout; a null error never logs out. The
    /// second argument says whether that error is an authentication error.
    /// </summary>
    private async Task HandleRequiredLogoutAsync()
    {
        // Print log message and logout.
        if (ConnectionStatus.Error?.NeedsLogout() == true)
        {
            _logger.Debug($"Got error {ConnectionStatus.Error} -> Logout");

            await
                _authenticationService.LogoutAsync(false, ConnectionStatus.Error?.IsAuthenticationError() ?? false);
        }
    }

    /// <summary>
    /// The port is taken from the override, for example "8443" gives 8443, while empty or
    /// non-numeric text gives 0. NetworkHost is assumed non-null here, as IsUserDataPresent or the
    /// caller has already checked it.
    /// </summary>
    private ConnectionSettings CreateConnectionSettings(string connectionId)
    {
        var webPort = 0;
        if (!string.IsNullOrEmpty(ManualWebPortOverride) && int.TryParse(ManualWebPortOverride, out var port))
        {
            webPort = port;
        }

        ConnectionSettings connectionSettings = new(connectionId, NetworkHost!)
        {
            LoginId = SettingsManager.Settings.LoginId,
            UciPort = SettingsManager.Settings.UciPort,
            WebPort = webPort,
        };

        _securedPassword = PasswordEncryption.UnProtectToSecureString(SettingsManager.Settings.Password);
        // An empty password leaves Password unset in the settings.
        if (_securedPassword?.Length != 0)
        {
            connectionSettings.Password = _securedPassword;
        }

        return connectionSettings;
    }

    /// <summary>
    /// Failure to switch the softphone mode is logged at info level only; the selection flags are
    /// copied from the settings in any case.
    /// </summary>
    private async Task PreparePhoneSettingsAsync()
    {
        try
        {
            await _phoneService.SetUseSoftPhoneAsync(UseSoftPhone);
        }
        catch (Exception ex)
        {
            _logger.Info(ex.Message);
        }

        _phoneService.SelectSoftPhoneOnLogin = SettingsManager.Settings.SelectSoftPhoneOnLogin;
        _phoneService.SelectSoftPhoneOnAcceptingCall = SettingsManager.Settings.SelectSoftPhoneOnAcceptingCall;
    }

    private void SetLoginViewToForeground()
    {
        // Does nothing unless the dialog service holds a cached view under this class name.
        if (!_dialogService.TryGetCachedView(nameof(LoginViewModel), out var loginView))
        {
            return;
        }

        WindowUtils.TryActivateWindow(loginView);
    }

    private void UpdateConnectionStatus(ConnectionStatus connectionStatus)
    {
        // An absent error is logged as an empty string.
        _logger.Info("Set connection status to {State}. {Error}", connectionStatus.State,
            connectionStatus.Error.HasValue ? connectionStatus.Error : "");

        ConnectionStatus = connectionStatus;
    }

    /// <summary>
    /// Asks for the permission named "winclient_terminal_server".
    /// </summary>
    private async Task<bool> EnsureTerminalServerPermissionAsync()
    {
        return await _oneHubMeService.EnsurePermissionGrantedAsync("winclient_terminal_server");
    }

    /// <summary>
    /// Asks for the permission named "uci_autoprovisioning".
    /// </summary>
    private async Task<bool> EnsureSoftphonePermissionAsync()
    {
        return await _oneHubMeService.EnsurePermissionGrantedAsync("uci_autoprovisioning");
    }

    /// <summary>
    /// After this, a next IsUserDataPresent without a cached token returns false, because the login
    /// id is emptied and SavePassword is cleared.
    /// </summary>
    private void SaveConnectionSettings()
    {
        SettingsManager.Settings.NetworkHost = NetworkHost;
        SettingsManager.Settings.ManualWebPortOverride = ManualWebPortOverride;

        // Clear legacy password settings
        ClearLegacyLoginSettings();

        SettingsManager.Save();
    }

    private void ClearLegacyLoginSettings()
    {
        SettingsManager.Settings.LoginId = string.Empty;
        SettingsManager.Settings.SavePassword = false;
        SettingsManager.Settings.Password = string.Empty;
    }

    /// <summary>
    /// Maps an error code to its localized text; null or any code not listed gives an empty string.
    /// The connection-failed and server-version texts are formatted with the application version,
    /// and the server-version text also gets the server version.
    /// </summary>
    private string GetErrorMessage(ConnectionStateCode? error)
    {
        if (error is not null)
        {
            switch (error)
            {
                case ConnectionStateCode.ServerUnavailable:
                    return LocalizationResource.LoginValidationServerUnavailable;
                case ConnectionStateCode.GrpcConnectionFailed:
                    return LocalizationResource.LoginValidationGrpcConnectionFailed;
                case ConnectionStateCode.ConnectionFailed:
                    return string.Format(LocalizationResource.LoginValidationConnectionFailed,
                        AssemblyUtils.Version);
                case ConnectionStateCode.InvalidServerVersion:
                    return string.Format(LocalizationResource.LoginValidationServerVersionInvalid,
                        AssemblyUtils.Version, _oneHubSystemService.ServerVersion?.ToString());
                case ConnectionStateCode.InsufficientPermission:
                    return LocalizationResource.LoginValidationInsufficientPermission;
                case ConnectionStateCode.UserDataInvalid:
                    return LocalizationResource.LoginValidationUserDataInvalid;
                case ConnectionStateCode.ResourceExhausted:
                    return LocalizationResource.LoginValidationResourceExhausted;
                case ConnectionStateCode.TerminalServerLicenseError:
                    return LocalizationResource.LoginValidationTerminalServerLicense;
                case ConnectionStateCode.SoftPhoneRegisteredElseWhere:
                    return LocalizationResource.LoginValidationSoftPhoneRegisteredElseWhere;
                case ConnectionStateCode.SoftPhoneLicenseRequired:
                    return LocalizationResource.LoginValidationSoftPhoneLicenseRequired;
                case ConnectionStateCode.DisconnectTimeout:
                    return LocalizationResource.LoginValidationXmppTimeout;
            }
        }

        return string.Empty;
    }

    private ConnectionStatus ConvertToConnectionState(OneHubServicesConnectionStatus servicesConnectionStatus)
    {
        // An explicit ErrorCode always wins; otherwise an error is derived from the state. For
        // example, RecvUnauthenticated with no ErrorCode gives Inactive with UserDataInvalid.
        var error = servicesConnectionStatus.ErrorCode
                    ?? servicesConnectionStatus.ServicesConnectionState switch
                    {
                        OneHubServiceConnectionState.DisconnectedOrReconnectFailed => ConnectionStateCode
                            .GrpcConnectionFailed,
                        OneHubServiceConnectionState.RecvUnauthenticated => ConnectionStateCode.UserDataInvalid,
                        _ => null
                    };
        // NotReconnecting maps to Connected with any error discarded, and states not listed map to
        // Unknown.
        return servicesConnectionStatus.ServicesConnectionState switch
        {
            OneHubServiceConnectionState.NotReconnecting => new(ConnectionState.Connected),
            OneHubServiceConnectionState.DisconnectedOrReconnectFailed or
                OneHubServiceConnectionState.RecvUnauthenticated => new(ConnectionState.Inactive, error),
            _ => new(ConnectionState.Unknown)
        };
    }

    /// <summary>
    /// Environment variables override the host, login id and password in the shared settings; the
    /// password is stored protected and masked in the log.
    /// </summary>
    private void UseTestUserLogin()
    {
        // Test host address, fallback to settings default
        var hostAddress = Environment.GetEnvironmentVariable("PBXHOSTADDRESS");
        if (!string.IsNullOrEmpty(hostAddress))
        {
            _logger.Debug($"UI Testing Mode: using server address: {hostAddress}");
            SettingsManager.Settings.NetworkHost = hostAddress;
        }

        // Test user login
        var loginId = Environment.GetEnvironmentVariable("PBXUSERLOGIN");
        if (!string.IsNullOrEmpty(loginId))
        {
            _logger.Debug($"UI Testing Mode: using login id: {loginId}");
            SettingsManager.Settings.LoginId = loginId;
        }

        // Test user password
        var userPassword = Environment.GetEnvironmentVariable("PBXUSERPASSWORD");
        if (!string.IsNullOrEmpty(userPassword))
        {
            _logger.Debug("UI Testing Mode: using password: ********");
            SettingsManager.Settings.Password = PasswordEncryption.Protect(userPassword);
        }
    }

    /// <summary>
    /// Runs its cleanup once: it requests cancellation of any outstanding login, then disposes the
    /// subscriptions and the submit command; the base Dispose runs on every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _authenticationService.CancelOutstandingLoginAsync();
                _cleanUp.Dispose();
                SubmitAsyncCommand?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
