/*
 * Feeds a web view of the NEON dashboard. Its address is built from a NEON token fetched off the
 * UI thread, and workspace content actions can replace it or set a NEON call. The own presence
 * state is subscribed once and shared, and its do-not-disturb flag and telephony state are exposed
 * as strings for the page. Each subscription is held in one composite disposable that Dispose
 * releases.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Microsoft.Web.WebView2.Core;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Neon;
using CYTEREN.Domain.Services.Presence;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Controls;
using CYTEREN.Localization;
using CYTEREN.UI.Models.WebViewApi;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Workspaces;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Utils;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using SolvaRia.Utils.Utils;

namespace CYTEREN.UI.ViewModels.Widgets.WebViews;

/// <summary>
/// The NEON dashboard in a web view: its address carries the NEON token, it follows the own do-not-disturb and
/// telephony state and hands accepted or rejected NEON calls to the page.
/// </summary>
public class WebViewNeonViewModel : WidgetViewModel, IContent
{
    private const string NeonResource = "neon";

    private readonly CompositeDisposable _cleanUp = [];
    private readonly ICertificateValidationService _certificateValidationService;
    private bool _disposed;

    public static AttachableInfo AttachableInfo { get; } = new()
    {
        Title = LocalizationResource.CommonNeon,
        WorkspaceFrameContentType = WorkspaceFrameContentType.Neon,
        AttachableGroup = AttachableGroup.Conferences,
        AttachableType = AttachableType.SingleAttach,
        DefaultHeight = 8,
        DefaultWidth = 6,
        MinimalHeight = 4,
        MinimalWidth = 4
    };

    public WebViewNeonViewModel(
        INeonService? neonService = null,
        IOneHubMeService? oneHubMeService = null,
        IOneHubPresenceService? oneHubPresenceService = null,
        IWorkspaceService? workspaceService = null,
        ICertificateValidationService? certificateValidationService = null,
        IScheduler? scheduler = null)
    {
        Tracking.TrackMetrics("WidgetType", "Neon");
        neonService = neonService.EnsureService();
        oneHubMeService = oneHubMeService.EnsureService();
        oneHubPresenceService = oneHubPresenceService.EnsureService();
        workspaceService = workspaceService.EnsureService();
        _certificateValidationService = certificateValidationService.EnsureService();

        WebViewApi = new WebViewApi();

        // The token is fetched on the task pool, with the custom token from the settings passed to
        // the service. A failure is logged and leaves Uri unchanged.
        Observable.Start(() => neonService.GetToken(SettingsManager.Settings.CustomNeonToken), RxApp.TaskpoolScheduler)
            .Select(token => CreateUri("?" + GetParameter(token)))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .SubscribeWithErrorLogging(Logger, "Error while creating the NEON address", uri => Uri = uri)
            .DisposeWith(_cleanUp);

        // A content action sets the address directly and bypasses the token.
        workspaceService.ContentActionRaised.OfType<SetNeonUriContentAction>()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(action => Uri = action.Uri)
            .DisposeWith(_cleanUp);

        workspaceService.ContentActionRaised.OfType<SetNeonCallContentAction>()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(action => NeonCall = action.NeonCall)
            .DisposeWith(_cleanUp);

        // FromAsync calls the service only once it is subscribed. Replay(1) with RefCount shares
        // one presence subscription between the two pipelines below and hands the last result to
        // the later one.
        var ownPresenceState = Observable.FromAsync(() => oneHubPresenceService.SubscribeUserPresenceStateAsync(oneHubMeService.User.Id))
            .Replay(1)
            .RefCount();

        // StartWith emits the current flag ahead of its changes, and Switch follows the newest
        // presence state. The page receives the strings "true" or "false".
        ownPresenceState
            .Select(presenceState => presenceState.DoNotDisturbChanged.StartWith(presenceState.DoNotDisturb))
            .Switch()
            .Select(doNotDisturb => doNotDisturb ? "true" : "false")
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .SubscribeWithErrorLogging(Logger, "Error in the own do-not-disturb pipeline", doNotDisturb => TelephonyDoNotDisturb = doNotDisturb)
            .DisposeWith(_cleanUp);

        // Works like the do-not-disturb pipeline, but passes the telephony state as its ToString
        // text.
        ownPresenceState
            .Select(presenceState => presenceState.TelephonyStateChanged.StartWith(presenceState.TelephonyState))
            .Switch()
            .Select(telephonyState => telephonyState.ToString())
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .SubscribeWithErrorLogging(Logger, "Error in the own telephony state pipeline", telephonyState => TelephonyUserState = telephonyState)
            .DisposeWith(_cleanUp);
    }

    [Reactive] public Uri? Uri { get; set; }

    [Reactive] public NeonCall? NeonCall { get; private set; }

    [Reactive] public string? TelephonyDoNotDisturb { get; private set; }

    [Reactive] public string? TelephonyUserState { get; private set; }

    public WebViewApi WebViewApi { get; }

    /// <summary>
    /// The NEON dashboard's address with the given query: on the custom NEON host where one is set, else on the server's web
    /// application (its parameters added to those the web application's address has).
    /// </summary>
    public static Uri CreateUri(string query)
    {
        var customNeonDashboardHost = SettingsManager.Settings.CustomNeonDashboardHost;

        return string.IsNullOrEmpty(customNeonDashboardHost)
            ? new Uri(WebViewUtils.GetAuthenticatedWebViewUri(NeonResource).OriginalString + "&" + query.TrimStart('?'))
            : CommonUtils.CreateValidUri(customNeonDashboardHost.TrimEnd('/') + "/" + query);
    }

    public static string GetParameter(string token)
    {
        // A null token gives "token=". The token is escaped, so characters such as '+' or '&' stay
        // inside the value.
        return "token=" + Uri.EscapeDataString(token ?? string.Empty);
    }

    public bool IsAllowedCertificate(CoreWebView2ServerCertificateErrorDetectedEventArgs eventArgs)
    {
        return _certificateValidationService.WebViewCertValidate(eventArgs);
    }

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
