/*
 * Constructor of the login dialog's view model. It resolves its services and loads the host and
 * the web port override from the saved settings. It then sets up the submit and cancel commands
 * and a validation rule on the connection status. On each activation it starts an automatic login
 * and reacts to login requests from the bus.
 */
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Validation.Extensions;
using CYTEREN.Domain.Services.Authentication;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Connection;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.System;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Various;
using SolvaRia.Utils.Utils;

namespace CYTEREN.UI.ViewModels.Dialogs.Login;

public partial class LoginViewModel
{
    public LoginViewModel(IAuthenticationService? authenticationService = null,
                          IOneHubSystemService? oneHubSystemService = null,
                          IOneHubConnectionService? oneHubConnectionService = null,
                          IOneHubMeService? oneHubMeService = null,
                          IPhoneService? phoneService = null,
                          IDialogService? dialogService = null,
                          ILoginRequestBus? loginRequestBus = null,
                          IScheduler? scheduler = null) : base(scheduler)
    {
        _logger = NLogConfigurator.GetLogger4CurrentClass();
        _authenticationService = ValidateUtils.EnsureService(authenticationService);
        _oneHubSystemService = ValidateUtils.EnsureService(oneHubSystemService);
        _oneHubConnectionService = ValidateUtils.EnsureService(oneHubConnectionService);
        _oneHubMeService = ValidateUtils.EnsureService(oneHubMeService);
        _phoneService = ValidateUtils.EnsureService(phoneService);
        _dialogService = ValidateUtils.EnsureService(dialogService);
        // Resolved into the parameter itself, which the activation handler below captures; no
        // field holds it.
        loginRequestBus = ValidateUtils.EnsureService(loginRequestBus);

        UseTestUserLogin();
        NetworkHost = SettingsManager.Settings.NetworkHost;
        ManualWebPortOverride = SettingsManager.Settings.ManualWebPortOverride;
        ConnectionStatus = new ConnectionStatus(ConnectionState.Disconnected);

        // Submit is enabled only while the host is non-blank and no login is running; for example,
        // a host made only of spaces keeps it disabled.
        var canSubmit = this.WhenAnyValue(x => x.NetworkHost, x => x.IsLoggingIn,
                                          (networkHost, isLoggingIn) => !string.IsNullOrWhiteSpace(networkHost) && !isLoggingIn);
        SubmitAsyncCommand = ReactiveCommand.CreateFromTask(SubmitAsync, canSubmit);
        CancelAsyncCommand = ReactiveCommand.CreateFromTask(CancelAsync);
        // The status counts as valid when GetErrorMessage gives no text for its error, and that
        // same text is the message shown; the rule is disposed with _cleanUp, not on deactivation.
        this.ValidationRule(viewModel => viewModel.ConnectionStatus,
                connectionStatus => string.IsNullOrEmpty(GetErrorMessage(connectionStatus.Error)),
                connectionStatus => GetErrorMessage(connectionStatus.Error))
            .DisposeWith(_cleanUp);

        Activator = new ViewModelActivator();
        this.WhenActivated(disposable =>
        {
            TriggerAutomaticLogin(disposable, scheduler!);

            // Each activation subscribes anew, and the subscription ends on deactivation. Requests
            // without AutoLogin, or arriving while a login runs, are dropped; the rest are handled
            // on the injected scheduler, or else on the main thread scheduler.
            loginRequestBus.Requests
                .Where(loginRequest => loginRequest.AutoLogin && !IsLoggingIn)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    DoAutomaticLogin = true;
                    TriggerAutomaticLogin(disposable, scheduler!);
                })
                .DisposeWith(disposable);
        });
    }
}
