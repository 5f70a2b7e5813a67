/*
 * Drives a popup browser view whose address follows telephone call activity. The address starts
 * from the given call-response URL and is otherwise taken from WebViewUrl.Url. While the view type
 * is CallResponse, each call group the phone service reports gets its own state subscription,
 * stored in a dictionary by group id. A matching state change builds a widget URL from the peer
 * number and replaces Uri, and removing a group disposes its subscription. Dispose tears down the
 * phone-service subscription, the URL subscription and any remaining per-group subscriptions.
 */
using System.Collections.Concurrent;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using DynamicData;
using NLog;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Services.WebViews.Models;
using CYTEREN.UI.Utils;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.Utils;

namespace CYTEREN.UI.ViewModels.Dialogs;

public class BrowserCallActionPopupViewModel : DialogViewModel
{
    private readonly IPhoneNumberConverterService _phoneNumberConverterService;
    /// <summary>
    /// Rebuilt on each read, with the title taken from WebViewUrl and a fixed 980 by 650 size.
    /// </summary>
    public override DialogProperties? DialogProperties => new()
    {
        Title = WebViewUrl.Title,
        Width = 980,
        Height = 650
    };

    [Reactive] public Uri? Uri { get; set; }
    public WebViewUrl WebViewUrl { get; }

    private bool _disposed;
    private readonly IDisposable _cleanUp;
    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
    /// <summary>
    /// Keyed by CallGroupId so that the removal handler and Dispose can find and dispose each
    /// group's subscription.
    /// </summary>
    private readonly ConcurrentDictionary<string, IDisposable> _callGroupDisposables = new();

    public BrowserCallActionPopupViewModel(
        WebViewUrl webViewUrl,
        string callResponseUrl,
        IPhoneService? phoneService = null,
        IPhoneNumberConverterService? phoneNumberConverterService = null,
        IScheduler? scheduler = null)
    {
        _phoneNumberConverterService = phoneNumberConverterService ?? Locator.Current.GetService<IPhoneNumberConverterService>();

        if (phoneService == null)
            phoneService = Locator.Current.GetService<IPhoneService>();

        Uri = CommonUtils.CreateValidUri(callResponseUrl);
        WebViewUrl = webViewUrl;

        IDisposable? callGroupStateSubscribe = null;
        // The previous phone subscription is disposed before the type is tested. A switch away
        // from CallResponse therefore stops call tracking, and a repeated CallResponse value never
        // leaves two phone subscriptions alive.
        this.WhenAnyValue(x => x.WebViewUrl.WebViewType)
            .Do(_ =>
            {
                callGroupStateSubscribe?.Dispose();
            })
            .Where(t => t == WebViewType.CallResponse)
            .Subscribe(_ =>
            {
                // Passing true to OnItemRemoved also runs the removal handler for items still
                // present when this subscription is disposed, so disposing it releases the
                // per-group subscriptions as well.
                callGroupStateSubscribe = phoneService
                    .Connect()
                    .OnItemAdded(SubscribeToCallGroupCallStateChanged)
                    .OnItemRemoved(RemoveCallGroupCallStateChangedSubscription, true)
                    .Subscribe();
            });

        var uriSubscribe = this.WhenAnyValue(x => x.WebViewUrl.Url)
            .WhereNotNull()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(url =>
            {
                // The ??= operator applies the URL only while Uri is still null, so an address
                // that already exists is kept.
                Uri ??= CommonUtils.CreateValidUri(url);
            });

        // Captures the local callGroupStateSubscribe variable, so it disposes whichever phone
        // subscription is current at Dispose time.
        _cleanUp = Disposable.Create(() =>
        {
            callGroupStateSubscribe?.Dispose();

            uriSubscribe.Dispose();
        });
    }

    private void SubscribeToCallGroupCallStateChanged(CallGroup callGroup)
    {
        try
        {
            // The group data and the WebViewUrl filters are read once here, so later changes to
            // them do not affect this group's subscription.
            var callGroupId = callGroup.CallGroupId;
            var isOutbound = callGroup.IsOutbound;
            var peerNumber = callGroup.PrimaryCallParticipant.PeerNumber;
            
            var callDirection = WebViewUrl.CallDirection;
            var callState = WebViewUrl.CallState;
            var callIdFilter = WebViewUrl.CallIdFilter;
            var callResponseUrl = WebViewUrl.CallResponseUrl;

            // Only state changes that WebViewUtils.IsCallMatching accepts for this group's
            // direction, number and filters produce an address, and each match rebuilds the URL
            // and assigns Uri.
            _callGroupDisposables.TryAdd(callGroupId, callGroup.CallStateChanged
                .Where(s
                    => WebViewUtils.IsCallMatching(s, isOutbound, peerNumber, callDirection, callState, callIdFilter))
                .Select(_ => GetCompleteCallResponseUrl(peerNumber, callResponseUrl))
                .Subscribe(url =>
                {
                    Uri = CommonUtils.CreateValidUri(url);
                }));
        }
        catch (Exception ex)
        {
            // The error is logged and swallowed so that one failing group does not end the
            // change-set subscription.
            _logger.Error(ex);
        }
    }

    private void RemoveCallGroupCallStateChangedSubscription(CallGroup callGroup)
    {
        try
        {
            var callGroupId = callGroup.CallGroupId;

            if (_callGroupDisposables.TryRemove(callGroupId, out var disposable))
            {
                disposable.Dispose();
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    private string GetCompleteCallResponseUrl(string peerNumber, string callResponseUrl)
    {
        // Converts the peer number with an unknown source into a formatted number plus called and
        // caller numbers, and merges these into the response URL template for widget display.
        _phoneNumberConverterService
            .ConvertPhoneNumber(peerNumber, PhoneNumberSource.Unknown,
                out var formattedTel, out var calledNumber, out var callerNumber);

        var url = WebViewUtils.CompleteCallResponseUrl(
            formattedTel, calledNumber, callerNumber, callResponseUrl, WebViewDisplayType.Widget);

        return url;
    }

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // _cleanUp runs first; the per-group subscriptions still in the dictionary are
                // then disposed and the dictionary is cleared.
                _cleanUp.Dispose();

                foreach (var disposable in _callGroupDisposables.Values)
                {
                    disposable.Dispose();
                }

                _callGroupDisposables.Clear();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
