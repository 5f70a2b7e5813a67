/*
 * Hosts a web-based function key editor in a WebView2 control, opened at a URL built from the
 * host, web port and access token. While activated, AccessToken follows successful token
 * refreshes. Save and cancel use a two-step handshake with the page. The first SaveAsync or
 * CancelAsync only sets ExecuteScript to a delegate that calls window.SaveAsync() or
 * window.CancelAsync() in the page. The page's reply goes to CommandHandleScriptResponse. "Saved"
 * or "Discarded" sets _scriptResponse and calls SaveAsync or CancelAsync again, which then go to
 * the base class.
 */
namespace CYTEREN.UI.ViewModels.Dialogs.Settings.FunctionKeyEditor;

using Base;
using Domain.Services.Authentication;
using Domain.Services.Common;
using Domain.Services.Connection;
using Domain.Services.System;
using Localization;
using Microsoft.Web.WebView2.Core;
using Models.Dialogs.Settings;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.Utils;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Utils;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Various;
using CYTEREN.UI.Various;

public class SettingsFunctionKeyEditorViewModel : SettingsCategoryViewModel, IActivatableViewModel 
{
    #region Fields

    private readonly IAuthenticationService _authenticationService;
    private readonly IOneHubSystemService _oneHubSystemService;
    private readonly ICertificateValidationService _certificateValidationService;
    private bool _disposed;
    /// <summary>
    /// Stays false until the page answers "Saved" or "Discarded". It switches SaveAsync and
    /// CancelAsync from asking the page to finishing through the base class, and switches
    /// GetChangedState from ChangedExclusive to NotChanged. It is reset on deactivation.
    /// </summary>
    private bool _scriptResponse;

    
    #endregion

    #region Properties 
    
    /// <inheritdoc />
    public override SettingsCategory Category => SettingsCategory.FunctionKeyEditor;

    /// <inheritdoc />
    public override string Title => LocalizationResource.SettingsFunctionKeyEditorTitle;

    /// <inheritdoc />
    public override string Description => LocalizationResource.SettingsFunctionKeyEditorDescription;

    /// <inheritdoc />
    public override Uri ImageUri => ImageManager.GetImageUri("phone.svg", ImageCategory.Common);

    /// <summary>
    /// Set once in the constructor from GetUri; it is not rebuilt when AccessToken changes.
    /// </summary>
    [Reactive] public Uri? Uri { get; private set; }

    /// <summary>
    /// Holds the pending page script: set by SaveAsync or CancelAsync, and cleared on an "Abort"
    /// reply and on deactivation.
    /// </summary>
    [Reactive] public Func<CoreWebView2, Task<string?>>? ExecuteScript { get; private set; }

    /// <summary>
    /// Filled by ToPropertyEx during activation: the current token first, then the token again
    /// after each refresh that reports Success.
    /// </summary>
    [ObservableAsProperty] public string? AccessToken { get; }
   
    /// <summary>
    /// Receives the page's reply string and runs HandleScriptResponseAsync.
    /// </summary>
    public ReactiveCommand<string, Unit> CommandHandleScriptResponse { get; }

    /// <inheritdoc />
    public ViewModelActivator Activator { get; } = new();

    #endregion

    #region LifeCycle

    public SettingsFunctionKeyEditorViewModel(SettingsViewModel settingsViewModel,
        IAuthenticationService? authenticationService = null,
        IOneHubSystemService? oneHubSystemService = null,
        ICertificateValidationService? certificateValidationService = null,
        IDialogService? dialogService = null,
        IScheduler? scheduler = null) 
        : base(settingsViewModel, dialogService)
    {
        #region Services

        _oneHubSystemService = oneHubSystemService ?? Locator.Current.GetService<IOneHubSystemService>()!;

        _authenticationService = authenticationService ?? Locator.Current.GetService<IAuthenticationService>()!;

        _certificateValidationService = certificateValidationService ?? Locator.Current.GetService<ICertificateValidationService>()!;
        
        #endregion
        
        #region Activator
        
        this.WhenActivated(disposable =>
        {
            // Non-success refresh codes are dropped, and StartWith gives the property a value at
            // once. Updates arrive on the injected scheduler, or on RxApp.MainThreadScheduler when
            // none is given.
            _authenticationService.RefreshedExpiredToken
                .Where(statusCode => statusCode == ConnectionStateCode.Success)
                .Select(_ => _authenticationService.AccessToken)
                .StartWith(_authenticationService.AccessToken)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.AccessToken)
                .DisposeWith(disposable);

            // On deactivation, any pending script is cleared and the flag is reset, so a later
            // activation starts the handshake again.
            Disposable.Create(() =>
                {
                    ExecuteScript = null;
                    _scriptResponse = false;
                })
                .DisposeWith(disposable);
        });

        #endregion

        #region Properties 
        
        // SetUri 
        Uri = GetUri();
        
        #endregion
        
        #region Commands
        
        CommandHandleScriptResponse = ReactiveCommand.CreateFromTask<string>(HandleScriptResponseAsync);
        
        #endregion
    }
    
    /// <inheritdoc />
    public override async Task SaveAsync()
    {
        // On the first call the page is asked to save. After it replies "Saved",
        // HandleScriptResponseAsync sets the flag and calls this again, and the base save runs.
        if (_scriptResponse is false)
        {
            ExecuteScript = async coreWebView2 => await SaveScriptExecuteAsync(coreWebView2);
        }
        else
        {
            await base.SaveAsync();
        }
    }
    
    /// <inheritdoc />
    public override async Task CancelAsync()
    {
        if (_scriptResponse is false)
        {
            // The same two-step path as SaveAsync, using the page's cancel function and the
            // "Discarded" reply.
            ExecuteScript = async coreWebView2 => await CancelScriptExecuteAsync(coreWebView2);
        }
        else
        {
            await base.CancelAsync();
        }
    }

    /// <inheritdoc />
    public override SettingsChangedState GetChangedState()
    {
        // If there is no response for the script execution
        return _scriptResponse is false 
            ? SettingsChangedState.ChangedExclusive 
            : SettingsChangedState.NotChanged;
    }

    /// <inheritdoc />
    public override async Task ExecuteChangedExclusiveAsync()
    {
        // A ChangedExclusive state is always handled by starting the cancel handshake, so the page
        // decides whether to discard.
        await CancelAsync();    
    }
    
    /// <summary>
    /// The WebView2 certificate error is forwarded to the validation service, whose result decides
    /// whether the certificate is accepted.
    /// </summary>
    public bool IsAllowedCertificate(CoreWebView2ServerCertificateErrorDetectedEventArgs eventArgs)
    {
        return _certificateValidationService.WebViewCertValidate(eventArgs);
    }
    
    #endregion

    #region Helpers 

    private Uri GetUri()
    {
        // The host comes from SettingsManager, not from the authentication service.
        var networkHost = SettingsManager.Settings.NetworkHost;

        try
        {
            var token = _authenticationService.AccessToken;

            var webPort = _oneHubSystemService.WebServerConfig?.Port;

            return CommonUtils.CreateValidUri($"https://{networkHost}:{webPort}/app/#/function-keys?token={token}");
        }
        catch (Exception ex)
        {
            Logger.Error(ex);

            // Any exception in the block above is logged, and the URI falls back to the bare host.
            return CommonUtils.CreateValidUri(networkHost);
        }
    }

    private async Task<string?> SaveScriptExecuteAsync(CoreWebView2? coreWebView2)
    {
        // Without a WebView, an empty string is returned and no script is evaluated.
        if (coreWebView2 == null)
            return string.Empty;
        
        return await coreWebView2.EvaluateAsync("window.SaveAsync();");
    }
    
    private async Task<string?> CancelScriptExecuteAsync(CoreWebView2? coreWebView2)
    {
        if (coreWebView2 == null)
            return string.Empty;
        
        return await coreWebView2.EvaluateAsync("window.CancelAsync();");
    }
    
    /// <summary>
    /// Handles the response from a script execution by interpreting the response
    /// and performing corresponding asynchronous actions.
    /// </summary>
    /// <param name="scriptResponse">
    /// The response string from the script indicating the action to be performed
    /// (such as saving, discarding or aborting).
    /// </param>
    /// <returns>
    /// A Task representing the asynchronous operation of executing the appropriate
    /// action based on the script response.
    /// </returns>
    private async Task HandleScriptResponseAsync(string? scriptResponse)
    {
        Logger.Trace(scriptResponse ?? string.Empty);

        // Only these three exact strings cause an action; any other value, including null, is just
        // traced.
        switch (scriptResponse)
        {
            case "Saved":
            {
                // The flag is set before SaveAsync runs, so that call takes the base branch
                // instead of asking the page again.
                _scriptResponse = true;
                await DispatcherUtils.InvokeAsync(SaveAsync);
                break;
            }
            case "Discarded":
            {
                _scriptResponse = true;
                await DispatcherUtils.InvokeAsync(CancelAsync);
                break;
            }
            case "Abort":
            {
                // "Abort" clears the pending script but leaves the flag false, so the next save or
                // cancel asks the page again.
                await DispatcherUtils.InvokeAsync(() => ExecuteScript = null);
                break;
            }
        }
    }

    #endregion

    #region Overrides
    
    /// <summary>
    /// Disposes the resources associated with the SettingsFunctionKeyEditorViewModel.
    /// </summary>
    /// <param name="disposing">
    /// A boolean indicating whether the method is called from Dispose (true) or from finalizer (false).
    /// If true, both managed and unmanaged resources can be disposed.
    /// If false, only unmanaged resources can be disposed.
    /// </param>
    protected override void Dispose(bool disposing)
    {
        // The guard ensures the command is disposed only once, while the base Dispose still runs
        // on every call.
        if (_disposed is false)
        {
            if (disposing)
            {
                // Dispose managed resources.
                CommandHandleScriptResponse?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
    
    #endregion
}
