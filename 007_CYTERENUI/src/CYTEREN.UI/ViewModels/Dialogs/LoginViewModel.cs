/*
 * Login dialog view model. Host, login id and the save-password choice are prefilled from the
 * shared settings, and auto-provisioning may fill in an empty host. On submit it builds
 * ConnectionSettings, calls Login, and then polls the connection-state events it receives as an
 * IEventReceiver until they report a connection or an error code that maps to a LoginError.
 * LoginError drives three validation rules that flag the host, login id or password field. If the
 * server requires a password change, a dialog asks for a new password and login is retried with
 * it. On success the connection settings are saved, and Dispose releases the subscriptions and
 * unregisters from the event service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Security;
using System.Threading.Tasks;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using Splat;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Events.Exceptions;
using CYTEREN.Domain.Models.Various;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.Various.Interfaces;
using CYTEREN.Localization;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Dialogs;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.UI.Various;
using CYTEREN.Utils;

namespace CYTEREN.UI.ViewModels.Dialogs;

public class LoginViewModel : ValidateDialogViewModel, IEventReceiver
{
    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();

    private readonly IEventService _eventService;
    private readonly IUciConnectionService _uciConnectionService;
    private readonly IUciAccountService _uciAccountService;
    private readonly IDialogService _dialogService;

    private bool _disposed;
    private readonly IDisposable _networkHostSubscribe;
    private readonly IDisposable _networkHostValidation;
    private readonly IDisposable _loginIdValidation;
    private readonly IDisposable _passwordValidation;

    /// <summary>
    /// IsServerVersionValid rejects anything below 8.0. For example, a server reporting 7.5
    /// compares lower and sets ServerVersionInvalid.
    /// </summary>
    private static readonly System.Version MinServerVersion = new System.Version(8, 0);

    /// <summary>
    /// This is reactive because the three validation rules observe it through WhenAnyValue, so each
    /// assignment re-evaluates them.
    /// </summary>
    [Reactive] private LoginError LoginError { get; set; }
    /// <summary>
    /// This holds the latest connection-state event. TryLoginAsync clears it before each attempt,
    /// so an event from an earlier attempt cannot end the polling loop.
    /// </summary>
    [Reactive] private UciConnectionStateEvent? UciConnectionState { get; set; }

    public List<EventTypeFilter> EventTypeFilters { get; } = new();
    public List<EventType> EventTypes { get; } = new() { EventType.UciConnectionState };

    [Reactive] public string NetworkHost { get; set; }
    [Reactive] public string LoginId { get; set; }
    [Reactive] public string? Password { get; set; }
    [Reactive] public bool SavePassword { get; set; }
    [Reactive] public bool TryToLogin { get; set; }
    /// <summary>
    /// Reads and writes go straight to SettingsManager.Settings, not to a local copy, so a change
    /// is kept in the settings object even if login never succeeds.
    /// </summary>
    public bool UseSoftPhone
    {
        get => SettingsManager.Settings.UseSoftPhone;
        set => SettingsManager.Settings.UseSoftPhone = value;
    }

    public override ReactiveCommand<Unit, Unit> SubmitAsyncCommand { get; }

    public LoginViewModel(IEventService? eventService = null,
        IUciConnectionService? uciConnectionService = null,
        IUciAccountService? uciAccountService = null,
        IDialogService? dialogService = null,
        IAutoProvService? autoProvService = null)
    {
        _eventService = eventService ?? Locator.Current.GetService<IEventService>();
        _uciConnectionService = uciConnectionService ?? Locator.Current.GetService<IUciConnectionService>();
        _uciAccountService = uciAccountService ?? Locator.Current.GetService<IUciAccountService>();
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
        autoProvService ??= Locator.Current.GetService<IAutoProvService>();

        NetworkHost = SettingsManager.Settings.NetworkHost;
        LoginId = SettingsManager.Settings.LoginId;
        SavePassword = SettingsManager.Settings.SavePassword;

        _eventService?.Register(this);
        // A provisioned host is applied only while NetworkHost is empty, so it never replaces a
        // stored or typed host. Null infos and empty addresses are dropped.
        _networkHostSubscribe = autoProvService.AutoProvInfoChanged.WhereNotNull()
            .Select(x => x.HostAddress)
            .Where((hostAddress) => !string.IsNullOrEmpty(hostAddress))
            .Where((_) => string.IsNullOrEmpty(NetworkHost))
            .Subscribe((hostAddress) => NetworkHost = hostAddress);

        // Each rule watches LoginError rather than the field's own text: the field is invalid
        // whenever LoginError holds one of its codes. The version message is filled with the
        // client version and the server version.
        _networkHostValidation = this.ValidationRule(vm => vm.NetworkHost,
            this.WhenAnyValue(x => x.LoginError),
            (x) => x is not (LoginError.ServerUnavailable or LoginError.ServerVersionInvalid),
            (x) => x == LoginError.ServerUnavailable
                ? LocalizationResource.LoginValidationServerUnavailable
                : string.Format(LocalizationResource.LoginValidationServerVersionInvalid, AssemblyUtils.Version, _uciConnectionService.ServerVersion?.ToString()));
        // The login id and password rules use the same condition, so User or
        // InsufficientPermission marks both fields at once.
        _loginIdValidation = this.ValidationRule(vm => vm.LoginId,
            this.WhenAnyValue(x => x.LoginError),
            (x) => x is not (LoginError.InsufficientPermission or LoginError.User),
            (x) => x == LoginError.InsufficientPermission
                ? LocalizationResource.LoginValidationInsufficientPermission
                : LocalizationResource.LoginValidationUserDataInvalid);
        _passwordValidation = this.ValidationRule(vm => vm.Password,
            this.WhenAnyValue(x => x.LoginError),
            (x) => x is not (LoginError.InsufficientPermission or LoginError.User),
            (x) => x == LoginError.InsufficientPermission
                ? LocalizationResource.LoginValidationInsufficientPermission
                : LocalizationResource.LoginValidationUserDataInvalid);

        SubmitAsyncCommand = ReactiveCommand.CreateFromTask(SubmitAsync);
    }

    /// <summary>
    /// Returns true only when host and login id are non-empty and SavePassword is set. The Password
    /// value itself is not examined.
    /// </summary>
    internal bool IsUserDataPresent()
    {
        if (string.IsNullOrEmpty(NetworkHost))
        {
            return false;
        }

        if (string.IsNullOrEmpty(LoginId))
        {
            return false;
        }

        if (!SavePassword)
        {
            return false;
        }

        return true;
    }

    internal async Task<bool> TryLoginAsync(string? changedPassword = null)
    {
        UciConnectionState = null;
        // Password precedence is a non-empty changedPassword, then a non-empty typed Password,
        // then the stored protected password unprotected. On the retry after a forced change,
        // changedPassword wins.
        var securedPassword = string.IsNullOrEmpty(changedPassword) ? string.IsNullOrEmpty(Password)
            ? PasswordEncryption.UnProtectToSecureString(SettingsManager.Settings.Password)
            : PasswordEncryption.StringToSecureString(Password) : PasswordEncryption.StringToSecureString(changedPassword);
        var connectionSettings = new ConnectionSettings
        {
            NetworkHost = NetworkHost,
            LoginId = LoginId,
            Password = securedPassword,
            UseSoftPhone = UseSoftPhone,
            UciPort = SettingsManager.Settings.UciPort,
            ManualWebPortOverride = SettingsManager.Settings.ManualWebPortOverride
        };
        try
        {
            // If Login throws, the error is logged and false is returned without setting
            // TryToLogin or LoginError.
            _uciConnectionService.Login(connectionSettings);
            TryToLogin = true;
        }
        catch (Exception e)
        {
            _logger.Error(e);
            return false;
        }

        // On failure, IsConnectionSuccessful has already set LoginError, which shows the matching
        // validation message.
        if (!await IsConnectionSuccessful())
        {
            TryToLogin = false;
            return false;
        }

        // A required change opens the dialog. The method then calls itself with the new password,
        // which clears the state and logs in again from the start.
        if (await _uciAccountService.GetPasswordChangeRequiredAsync())
        {
            changedPassword = await TryChangePassword(securedPassword);
            // An empty result from the dialog ends the session with Logout and fails the login.
            if (string.IsNullOrEmpty(changedPassword))
            {
                _uciConnectionService.Logout(true);
                TryToLogin = false;
                return false;
            }

            return await TryLoginAsync(changedPassword);
        }

        TryToLogin = false;
        // Passing changedPassword makes the stored password the new one rather than the one typed
        // before the change.
        SaveConnectionSettings(changedPassword);
        return true;

    }

    protected override async Task<bool> SubmitAsyncEx()
    {
        return await TryLoginAsync();
    }

    private async Task<string?> TryChangePassword(SecureString securedPassword)
    {
        var changePasswordRequiredViewModel = new ChangePasswordRequiredViewModel(securedPassword);
        await _dialogService.OpenDialogAsync(changePasswordRequiredViewModel);
        return changePasswordRequiredViewModel.NewPassword;
    }

    /// <summary>
    /// With SavePassword set, the stored value becomes the protected changed password, else the
    /// protected typed password, else the existing stored value is kept. Without it, the stored
    /// password is cleared.
    /// </summary>
    private void SaveConnectionSettings(string? changedPassword = null)
    {
        SettingsManager.Settings.LoginId = LoginId;
        SettingsManager.Settings.NetworkHost = NetworkHost;
        SettingsManager.Settings.SavePassword = SavePassword;
        if (SavePassword)
        {
            SettingsManager.Settings.Password = string.IsNullOrEmpty(changedPassword) ? string.IsNullOrEmpty(Password)
            ? SettingsManager.Settings.Password
            : PasswordEncryption.ProtectSecureString(PasswordEncryption.StringToSecureString(Password))
        : PasswordEncryption.ProtectSecureString(PasswordEncryption.StringToSecureString(changedPassword));
        } else
        {
            SettingsManager.Settings.Password = string.Empty;
        }
    }

    /// <summary>
    /// The state is polled every 250 ms. There is no time limit here: the loop ends only on a
    /// connected event or on an error code handled below.
    /// </summary>
    private async Task<bool> IsConnectionSuccessful()
    {
        while (UciConnectionState?.UciConnected != true)
        {
            // A null state, meaning no event yet, matches no case and falls through to the delay.
            switch (UciConnectionState?.ErrorCode)
            {
                // This guarded case must come before the plain case 5. Code 5 with exactly this
                // message means InsufficientPermission, and any other code 5 falls to User.
                case 5 when UciConnectionState.ErrorMessage == "Could not login at UCP server.":
                    LoginError = LoginError.InsufficientPermission;
                    return false;
                case 5:
                case 401:
                    LoginError = LoginError.User;
                    return false;
                case 502:
                case 504:
                    LoginError = LoginError.ServerUnavailable;
                    return false;
            }

            // Any other non-zero code gives Unknown. A code of 0 while not connected keeps the
            // loop waiting.
            if (UciConnectionState is not null && UciConnectionState.ErrorCode != 0)
            {
                LoginError = LoginError.Unknown;
                return false;
            }

            await Task.Delay(250);
        }

        return IsServerVersionValid();
    }

    private bool IsServerVersionValid()
    {
        // A null ServerVersion is treated as invalid, in the same way as a version below the
        // minimum.
        if (_uciConnectionService.ServerVersion is not null && _uciConnectionService.ServerVersion >= MinServerVersion)
        {
            return true;
        }

        LoginError = LoginError.ServerVersionInvalid;
        return false;
    }

    /// <summary>
    /// Events of other types are ignored. The cast relies on UciConnectionState events being
    /// UciConnectionStateEvent instances.
    /// </summary>
    public Task OnEventReceived(EventBase eventBase)
    {
        if (eventBase.EventType == EventType.UciConnectionState)
        {
            UciConnectionState = (UciConnectionStateEvent)eventBase;
        }
        return Task.CompletedTask;
    }

    public void CleanUpData(bool userChanged)
    {
    }

    /// <summary>
    /// The _disposed flag makes the owned resources be released once. The base Dispose is still
    /// called on every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _networkHostSubscribe?.Dispose();
                _networkHostValidation?.Dispose();
                _loginIdValidation?.Dispose();
                _passwordValidation?.Dispose();
                SubmitAsyncCommand?.Dispose();
                _eventService.Unregister(this);
            }

            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
