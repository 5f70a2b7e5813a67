/*
 * Decides which address a web view widget shows. A new ContentInfo loads a WebViewUrl from the web
 * view service, and that entry's Url sets Uri. For a CallResponse entry, each call group from the
 * phone service also gets a subscription that rewrites Uri from the peer number when a matching
 * call state arrives. Workspace content actions aimed at this web view's Id also rewrite Uri from
 * their phone number. All subscriptions are released in Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.WebViews;
using CYTEREN.UI.Services.WebViews.Models;
using CYTEREN.UI.Services.Workspaces;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Utils;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.Utils;

using SolvaRia.Utils.Utils;

namespace CYTEREN.UI.ViewModels.Widgets.WebViews;

public class WebViewUrlViewModel : WidgetViewModel, IContentInfo<WebViewContentInfo>
{
    private readonly NLog.Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
    private readonly CompositeDisposable _cleanUp = [];
    private readonly IPhoneNumberConverterService _phoneNumberConverterService;
    private bool _disposed;
    /// <summary>
    /// One call state subscription per call group id, added when the phone service reports a call
    /// group and disposed when it is removed.
    /// </summary>
    private ConcurrentDictionary<string, IDisposable> _callGroupDisposables = new();

    /// <summary>
    /// Registration data for the widget: it opens 4 wide by 6 high, with a minimum of 4 by 3.
    /// </summary>
    public static AttachableInfo AttachableInfo { get; } = new()
    {
        WorkspaceFrameContentType = WorkspaceFrameContentType.WebViewUrl,
        AttachableGroup = AttachableGroup.WebView,

        // Widget specific
        WorkspaceFrameContentInfoType = typeof(WebViewContentInfo),
        DefaultHeight = 6,
        DefaultWidth = 4,
        MinimalHeight = 3,
        MinimalWidth = 4
    };

    /// <summary>
    /// Each service is optional and goes through EnsureService before use. A given scheduler
    /// replaces both the main thread and task pool schedulers used below.
    /// </summary>
    public WebViewUrlViewModel(
        IWebViewService webViewService = null,
        IPhoneService phoneService = null,
        IPhoneNumberConverterService phoneNumberConverterService = null,
        IWorkspaceService workspaceService = null,
        IScheduler scheduler = null)

    {
        Tracking.TrackMetrics("WidgetType", "WebView");
        _phoneNumberConverterService = phoneNumberConverterService.EnsureService();
        webViewService = webViewService.EnsureService();
        phoneService = phoneService.EnsureService();
        workspaceService = workspaceService.EnsureService();

        // Observe CallResponseContentActions and update URI
        workspaceService.ContentActionRaised.OfType<CallResponseContentAction>()
            .WhereNotNull()
            .Where(action => action.WebViewId == WebViewUrl?.Id)
            .Select(action => action.PhoneNumber)
            .Select(this.CreateCallResponseUri)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(uri =>
            {
                // The action is matched against WebViewUrl?.Id. Actions that arrive before
                // WebViewUrl is loaded therefore never match, and CreateCallResponseUri can rely
                // on WebViewUrl being set.
                Uri = uri;
            })
            .DisposeWith(_cleanUp);

        // Null lookup results are dropped, so an unknown WebViewId leaves WebViewUrl at its
        // previous value.
        this.WhenAnyValue(x => x.ContentInfo)
            .WhereNotNull()
            .Select(contentInfo =>
            {
                return webViewService.Get<WebViewUrl>(contentInfo.WebViewId);
            })
            .WhereNotNull()
            .ToPropertyEx(this, x => x.WebViewUrl)
            .DisposeWith(_cleanUp);

        // Observe item added and removed for an WebView URL of type CallResponse
        this.WhenAnyValue(x => x.WebViewUrl)
            .WhereNotNull()
            .Where(webViewUrl => webViewUrl.WebViewType == WebViewType.CallResponse)
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Select(webViewUrl =>
            {
                // When WebViewUrl changes, Switch unsubscribes from the previous connection.
                // Because invokeOnUnsubscribe is true, the removal handler then runs for every
                // remaining call group, so subscriptions bound to the old WebViewUrl are disposed.
                return phoneService.Connect()
                    .OnItemAdded(callGroup =>
                    {
                        SubscribeToCallGroupCallStateChanged(callGroup, webViewUrl);
                    })
                    .OnItemRemoved(RemoveCallGroupCallStateChangedSubscription,
                        invokeOnUnsubscribe: true);
            })
            .Switch()
            .Subscribe()
            .DisposeWith(_cleanUp);

        // Set Uri whenever the WebView URL changes
        this.WhenAnyValue(x => x.WebViewUrl.Url)
            .WhereNotNull()
            .Select(CommonUtils.CreateValidUri)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(uri =>
            {
                // WhenAnyValue yields null while WebViewUrl is null, and those values are filtered
                // out. Uri is written from here and from call events, and the latest write wins.
                Uri = uri;
            })
            .DisposeWith(_cleanUp);
    }

    [Reactive] public WebViewContentInfo ContentInfo { get; set; }

    /// <summary>
    /// The cast throws if the value is a ContentInfo other than WebViewContentInfo.
    /// </summary>
    ContentInfo IContentInfo.ContentInfo { get => ContentInfo; set => ContentInfo = (WebViewContentInfo)value; }

    [Reactive] public Uri Uri { get; set; }

    /// <summary>
    /// Filled by the ToPropertyEx pipeline in the constructor.
    /// </summary>
    [ObservableAsProperty] public WebViewUrl WebViewUrl { get; }


    private Uri CreateCallResponseUri(string peerNumber)
    {
        return CommonUtils.CreateValidUri(GetCompleteCallResponseUrl(peerNumber, WebViewUrl.CallResponseUrl));
    }

    private string GetCompleteCallResponseUrl(string peerNumber, string callResponseUrl)
    {
        // The peer number is split into a converted number, a dial-out part and an extension.
        // These are combined with the configured call response URL for widget display.
        _phoneNumberConverterService.ConvertPhoneNumber(peerNumber, PhoneNumberSource.None, out var convertedNumber, out var pbxDialout, out var pbxExtension);
        var completeCallResponseUrl = WebViewUtils.CompleteCallResponseUrl(convertedNumber, pbxDialout, pbxExtension,
            callResponseUrl, WebViewDisplayType.Widget);
        return completeCallResponseUrl;
    }

    private void SubscribeToCallGroupCallStateChanged(CallGroup callGroup, WebViewUrl webViewUrl)
    {
        try
        {
            // Only call states that IsCallMatching accepts produce a new Uri. It checks the
            // group's direction and peer number against the WebViewUrl's direction, state and call
            // id filter. Any exception while subscribing is logged rather than thrown.
            _callGroupDisposables.TryAdd(
                callGroup.CallGroupId, callGroup.CallStateChanged
                    .Where(uciCallState => WebViewUtils.IsCallMatching(uciCallState, callGroup.IsOutbound,
                        callGroup.PrimaryCallParticipant.PeerNumber, webViewUrl.CallDirection, webViewUrl.CallState,
                        webViewUrl.CallIdFilter))
                    .Select(_ => GetCompleteCallResponseUrl(callGroup.PrimaryCallParticipant.PeerNumber, webViewUrl.CallResponseUrl))
                    .Select(CommonUtils.CreateValidUri)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(uri =>
                    {
                        Uri = uri;
                    }));
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    private void RemoveCallGroupCallStateChangedSubscription(CallGroup callGroup)
    {
        try
        {
            // TryRemove makes removing an unknown call group id a no-op.
            if (_callGroupDisposables.TryRemove(callGroup.CallGroupId, out var disposable))
            {
                disposable.Dispose();
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Disposing _cleanUp ends the phone service connection, and its removal handler
                // may already dispose per-group subscriptions. The loop disposes whatever is still
                // stored.
                _cleanUp.Dispose();
                foreach (var disposable in _callGroupDisposables.Values)
                {
                    disposable.Dispose();
                }

                _callGroupDisposables = null;
            }

            // Repeated calls skip the release work but still reach base.Dispose.
            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
