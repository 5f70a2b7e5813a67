/*
 * Holds all configured web views in one observable list and links call-response entries to live
 * calls. At construction it subscribes to the phone service's call groups, keeping one
 * CallStateChanged subscription per CallGroupId, then loads the list from the settings XML, or
 * from a custom file in the base directory when that yields nothing. Update replaces every entry
 * of one type and writes the full list back to the settings file. On each call-state change,
 * matching CallResponse entries get the caller's number filled into their URL and then open a
 * popup, open a browser, send a web request or run a command line.
 */
namespace CYTEREN.UI.Services.WebViews;

using System.Collections.Concurrent;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Kernel;
using Domain.Services.Call.Models;
using Domain.Services.Call.Phone.Interfaces;
using Domain.Services.Call.Phone.Models;
using NLog;
using ReactiveUI;
using Splat;
using Dialogs;
using Dialogs.Models;
using Models;
using SolvaRia.Utils.Utils;
using CYTEREN.Utils;
using Utils;
using ViewModels.Dialogs;
using ViewModels.Widgets.WebViews;
using Windows;
using CYTEREN.UI.Services.Dialogs;
using WebViewDisplayType = CYTEREN.UI.Services.WebViews.Models.WebViewDisplayType;
using WebViewType = CYTEREN.UI.Services.WebViews.Models.WebViewType;
using CYTEREN.UI.Utils;

public class WebViewService : IWebViewService {
    private const string SettingsFileName = "webviews.xml";
    private const string CustomWebViewsFile = "customwebviews.xml";
    private const string XmlRoot = "WebViews";
    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
    private readonly IPhoneNumberConverterService _phoneNumberConverterService;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// One call-state subscription per CallGroupId, added when the group appears and disposed when
    /// it is removed; TryAdd keeps the first entry when an id repeats.
    /// </summary>
    private readonly ConcurrentDictionary<string, IDisposable>? _callGroupDisposables;
    private readonly ISourceList<WebView> _webViews = new SourceList<WebView>();

    public WebViewService(IPhoneService? phoneService = null, IPhoneNumberConverterService? phoneNumberConverterService = null, IDialogService? dialogService = null) {
        phoneService ??= Locator.Current.GetService<IPhoneService>();
        _phoneNumberConverterService = phoneNumberConverterService ?? Locator.Current.GetService<IPhoneNumberConverterService>()!;
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>()!;
        _callGroupDisposables = new ConcurrentDictionary<string, IDisposable>();

        // watch for whole state changes => subscribe on CallStateChanged
        if (phoneService != null) {
            // Passing true to OnItemRemoved also runs the removal action for remaining groups if
            // this pipeline is unsubscribed.
            phoneService.Connect().OnItemAdded(SubscribeToCallGroupCallStateChanged).OnItemRemoved(RemoveCallGroupCallStateChangedSubscription, true).Subscribe();
        }

        // Runs after the call-group hookup; matching reads _webViews at the time of each state
        // change, so entries loaded here still apply.
        LoadWebViews();
    }

    public IObservable<IChangeSet<WebView>> Connect() {
        return _webViews.Connect();
    }

    public IEnumerable<WebView> GetOfType(WebViewType webViewType) {
        // Where is deferred, so the filter runs when the caller enumerates the result.
        return _webViews.Items.Where(x => x.WebViewType == webViewType);
    }

    public IEnumerable<WebView> GetExcept(WebViewType webViewType) {
        return _webViews.Items.Where(x => x.WebViewType != webViewType);
    }

    public void Update(IEnumerable<WebView> webViews, WebViewType webViewType) {
        // Removal and addition happen in one Edit, so subscribers get a single change set.
        // Example: with two CallResponse entries and one other, Update with three CallResponse
        // entries leaves the other plus the three new ones.
        _webViews.Edit(innerList => {
            var webViewsToRemove = innerList.Where(x => x.WebViewType == webViewType);
            innerList.RemoveMany(webViewsToRemove);
            innerList.AddRange(webViews);
        });
        // Saves the whole list, every type, not just the one updated.
        SaveWebViews();
    }

    public void TriggerCallResponse(WebViewUrl webViewUrl, string peerNumber, bool useCallerIdSource) {
        HandleCallResponse(webViewUrl, peerNumber, useCallerIdSource);
    }

    public T? Get<T>(string webViewId) where T : WebView {
        // SingleOrDefault throws if two entries share an Id, and the explicit cast throws if the
        // entry found is not a T; a missing Id returns null.
        return (T?)_webViews.Items.SingleOrDefault(x => x.Id.Equals(webViewId));
    }

    public WebView? Get(string webViewId) {
        return _webViews.Items.SingleOrDefault(x => x.Id.Equals(webViewId));
    }

    private void SaveWebViews() {
        var filePath = CommonUtils.GetCombinedSettingsPath(SettingsFileName);
        XmlUtils.SaveXmlFile(filePath, _webViews.Items.ToList(), XmlRoot);
    }

    private void LoadWebViews() {
        var filePath = CommonUtils.GetCombinedSettingsPath(SettingsFileName);
        // Falls back to the custom file only when the settings load yields null; if both are null
        // the list stays empty.
        var loadedWebViews = XmlUtils.LoadXmlFile<List<WebView>?>(filePath, null, XmlRoot) ?? LoadCustomWebViews();
        if (loadedWebViews == null) {
            return;
        }
        _webViews.AddRange(loadedWebViews);
    }

    private List<WebView>? LoadCustomWebViews() {
        var filePath = CommonUtils.GetBaseDirectoryWithArgument(CustomWebViewsFile);
        return XmlUtils.LoadXmlFile<List<WebView>?>(filePath, null, XmlRoot);
    }

    private void SubscribeToCallGroupCallStateChanged(CallGroup callGroup) {
        try {
            // ObserveOn moves handling to the UI thread, since a response may open a popup dialog.
            IDisposable callGroupDisposable = callGroup.CallStateChanged.ObserveOn(RxApp.MainThreadScheduler).Subscribe(uciCallState => {
                HandleMatchingCallResponses(callGroup, uciCallState);
            });
            _callGroupDisposables?.TryAdd(callGroup.CallGroupId, callGroupDisposable);
        } catch (Exception ex) {
            _logger.Error(ex);
        }
    }

    private void RemoveCallGroupCallStateChangedSubscription(CallGroup callGroup) {
        try {
            if (_callGroupDisposables != null && _callGroupDisposables.TryRemove(callGroup.CallGroupId, out var disposable)) {
                disposable.Dispose();
            }
        } catch (Exception ex) {
            _logger.Error(ex);
        }
    }

    private void HandleMatchingCallResponses(CallGroup callGroup, OneHubCallState callState) {
        var matchingCallResponses = GetMatchingCallResponses(callGroup, callState);
        foreach (var webViewUrl in matchingCallResponses) {
            // Every matching entry fires with the primary participant's peer number and the
            // caller-ID source.
            HandleCallResponse(webViewUrl, callGroup.PrimaryCallParticipant.PeerNumber!, true);
        }
    }

    private void HandleCallResponse(WebViewUrl callResponse, string peerNumber, bool useCallerIdSource) {
        try {
            // The flag picks which number source the converter uses: CallerId when true,
            // ConnectedTo when false.
            var phoneNumberSource = useCallerIdSource ? PhoneNumberSource.CallerId : PhoneNumberSource.ConnectedTo;
            _phoneNumberConverterService.ConvertPhoneNumber(peerNumber, phoneNumberSource, out var phoneNumber, out var phoneNumberE164, out var phoneNumberNoZero);
            // The number is converted into three forms, all handed on for filling into the entry's
            // CallResponseUrl.
            var modifiedCallResponseUrl = WebViewUtils.CompleteCallResponseUrl(phoneNumber, phoneNumberE164, phoneNumberNoZero, callResponse.CallResponseUrl, callResponse.DisplayType);
            var (executable, arguments) = WebViewUtils.GetCallResponseCmd(modifiedCallResponseUrl);
            switch (callResponse.DisplayType) {
            case WebViewDisplayType.Popup:
                // A popup opens only if no view is cached under this entry's Id, so further state
                // changes do not stack a second popup.
                if (!_dialogService.IsViewCached(callResponse.Id)) {
                    var viewModel = new BrowserCallActionPopupViewModel(callResponse, modifiedCallResponseUrl);
                    _dialogService.Show(viewModel, callResponse.Id);
                }
                break;
            case WebViewDisplayType.OpenBrowser:
                WebViewUtils.HandleCallResponseOpenBrowser(executable, arguments);
                break;
            case WebViewDisplayType.WebRequest:
                WebViewUtils.HandleCallResponseWebRequest(modifiedCallResponseUrl);
                break;
            case WebViewDisplayType.CommandLine:
                WebViewUtils.HandleCallResponseExecuteCommandLine(callResponse.ExecuteHidden, executable, arguments);
                break;
            // None and Window take no action here, as does any other value.
            case WebViewDisplayType.None:
            case WebViewDisplayType.Window:
            default:
                break;
            };
        } catch (Exception ex) {
            _logger.Error(ex);
        }
    }

    private IEnumerable<WebViewUrl> GetMatchingCallResponses(CallGroup callGroup, OneHubCallState callState) {
        // An entry qualifies only when it is a WebViewUrl, of type CallResponse, with a
        // DisplayType other than None; IsCallMatching then compares direction, state and the ID
        // filter against the call.
        return _webViews.Items.Where(webView => {
            if (webView is not WebViewUrl webViewUrl) {
                return false;
            }
            if (webView.WebViewType != WebViewType.CallResponse) {
                return false;
            }
            if (webView.DisplayType == WebViewDisplayType.None) {
                return false;
            }
            return WebViewUtils.IsCallMatching(callState, callGroup.IsOutbound, callGroup.PrimaryCallParticipant.PeerNumber, webViewUrl.CallDirection, webViewUrl.CallState, webViewUrl.CallIdFilter);
        }).Cast<WebViewUrl>();
    }
}
