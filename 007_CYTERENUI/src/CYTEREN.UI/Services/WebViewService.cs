/*
 * Keeps the configured web views in a reactive source list and runs call-response actions when
 * phone calls change state. The constructor reads webviews.xml from the settings folder and falls
 * back to customwebviews.xml beside the program when that read yields null. It also follows the
 * phone service's call groups, subscribing to each group's call state stream when the group is
 * added and disposing that subscription when it is removed. On each state change, matching
 * call-response entries build a URL from the converted peer number and then open a browser, send a
 * web request or run a command line.
 */
using System.Collections.Concurrent;
using DynamicData;
using Splat;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Phone.Interfaces;
using CYTEREN.UI.Models.WebViews;
using CYTEREN.UI.Services.WebViews;
using CYTEREN.UI.Utils;
using CYTEREN.Utils;
using WebViewDisplayType = CYTEREN.UI.Services.WebViews.Models.WebViewDisplayType;
using WebViewType = CYTEREN.UI.Services.WebViews.Models.WebViewType;

using NLogLibrary = NLog;

namespace CYTEREN.UI.Services;

public class WebViewService : IWebViewService
{
    private const string CustomWebViewsFile = "customwebviews.xml";
    private const string XmlRoot = "WebViews";

    private readonly NLogLibrary.Logger _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();

    private readonly SourceList<WebView> _webViews = new();
    private readonly IPhoneNumberConverterService _phoneNumberConverterService;
    /// <summary>
    /// Keyed by CallGroupId so the removal handler can find and dispose the subscription of the
    /// group being removed.
    /// </summary>
    private readonly ConcurrentDictionary<string, IDisposable> _callGroupDisposables;

    public WebViewService(IPhoneService phoneService = null, IPhoneNumberConverterService phoneNumberConverterService = null)
    {
        phoneService ??= Locator.Current.GetService<IPhoneService>();
        _phoneNumberConverterService = phoneNumberConverterService ?? Locator.Current.GetService<IPhoneNumberConverterService>();
        _callGroupDisposables = new ConcurrentDictionary<string, IDisposable>();

        if (phoneService != null)
        {
            // OnItemAdded and OnItemRemoved run for each group added to or removed from the phone
            // service's list, keeping _callGroupDisposables in step with the live groups.
            phoneService
                .Connect()
                .OnItemAdded(SubscribeToCallGroupCallStateChanged)
                .OnItemRemoved(RemoveCallGroupCallStateChangedSubscription)
                .Subscribe();
        }

        LoadWebViews();
    }

    public IObservable<IChangeSet<WebView>> Connect()
    {
        return _webViews.Connect();
    }

    public IEnumerable<WebView> GetOfType(WebViewType webViewType)
    {
        return _webViews.Items.Where(x => x.WebViewType == webViewType);
    }

    public IEnumerable<WebView> GetExcept(WebViewType webViewType)
    {
        return _webViews.Items.Where(x => x.WebViewType != webViewType);
    }

    /// <summary>
    /// Swaps out only the entries of the given type inside one Edit, so subscribers get a single
    /// change set and entries of other types stay. The items in webViews are added as given,
    /// whatever their own type.
    /// </summary>
    public void Update(IEnumerable<WebView> webViews, WebViewType webViewType)
    {
        _webViews.Edit(innerList =>
        {
            IEnumerable<WebView> workingWebViews = innerList.Where(x => x.WebViewType == webViewType);

            innerList.RemoveMany(workingWebViews);
            innerList.AddRange(webViews);
        });
    }

    public void TriggerCallResponse(WebViewUrl webViewUrl, string peerNumber, bool useCallerIdSource)
    {
        HandleCallResponse(webViewUrl, peerNumber, useCallerIdSource);
    }

    /// <summary>
    /// SingleOrDefault yields null when no Id matches and throws when several do; the cast throws
    /// if the match is not a T.
    /// </summary>
    public T Get<T>(string webViewId) where T : WebView
    {
        return (T) _webViews.Items.SingleOrDefault(x => x.Id.Equals(webViewId));
    }

    public void SaveWebViews()
    {
        XmlUtils.SaveXmlFile(CommonUtils.GetCombinedSettingsPath("webviews.xml"), _webViews.Items.ToList(), XmlRoot);
    }

    private void LoadWebViews()
    {
        // The custom file is read only when the settings file load yields null; SaveWebViews
        // always writes to the settings file.
        List<WebView> webViews = XmlUtils.LoadXmlFile<List<WebView>>(CommonUtils.GetCombinedSettingsPath("webviews.xml"), null, XmlRoot) ?? LoadCustomWebViews();

        if (webViews == null)
        {
            return;
        }

        _webViews.AddRange(webViews);
    }

    private List<WebView> LoadCustomWebViews()
    {
        return XmlUtils.LoadXmlFile<List<WebView>>(CommonUtils.GetBaseDirectoryWithArgument(CustomWebViewsFile), null, XmlRoot);
    }

    private void SubscribeToCallGroupCallStateChanged(CallGroup callGroup)
    {
        try
        {
            _callGroupDisposables.TryAdd(callGroup.CallGroupId,
                callGroup.UciCallStateChanged.Subscribe(uciCallState => HandleMatchingCallResponses(callGroup, uciCallState)));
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
            if (_callGroupDisposables.TryRemove(callGroup.CallGroupId, out IDisposable subscription))
            {
                subscription.Dispose();
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    private void HandleMatchingCallResponses(CallGroup callGroup, UciCallState uciCallState)
    {
        foreach (WebViewUrl callResponse in GetMatchingCallResponses(callGroup, uciCallState))
        {
            // State-driven responses always use the primary participant's number and the default
            // caller-ID source.
            HandleCallResponse(callResponse, callGroup.PrimaryCallParticipant.PeerNumber);
        }
    }

    private void HandleCallResponse(WebViewUrl callResponse, string peerNumber, bool useCallerIdSource = true)
    {
        try
        {
            // True reads the number as CallerId, false as CalledPeerNumber; TriggerCallResponse
            // passes its flag through, while state-change handling uses the default true.
            PhoneNumberSource phoneNumberSource = useCallerIdSource ? PhoneNumberSource.CallerId : PhoneNumberSource.CalledPeerNumber;
            _phoneNumberConverterService.ConvertPhoneNumber(peerNumber, phoneNumberSource,
                out string convertedPeerNumber, out string convertedCalledNumber, out string extension);
            string url = WebViewUtils.CompleteCallResponseUrl(convertedPeerNumber, convertedCalledNumber, extension,
                callResponse.CallResponseUrl, callResponse.DisplayType);
            // The URL is split at this position into command and parameters for the browser and
            // command-line cases; the web request case uses the whole URL.
            int commandEnd = WebViewUtils.GetCommandEndPosition(url);
            string command = WebViewUtils.GetCallResponseCommand(url, commandEnd);
            string parameters = WebViewUtils.GetCallResponseParameters(url, commandEnd);
                    
            // Display types other than these three fall through and do nothing.
            switch (callResponse.DisplayType)
            {
                case WebViewDisplayType.OpenBrowser:
                    WebViewUtils.HandleCallResponseOpenBrowser(command, parameters);
                    break;

                case WebViewDisplayType.WebRequest:
                    WebViewUtils.HandleCallResponseWebRequest(url);
                    break;

                case WebViewDisplayType.CommandLine:
                    WebViewUtils.HandleCallResponseExecuteCommandLine(callResponse.ExecuteHidden, command, parameters);
                    break;
            }
        }
        catch (Exception ex)
        {
            // Failures in conversion, URL building or the action are logged and swallowed, so one
            // bad entry does not stop the others in the HandleMatchingCallResponses loop.
            _logger.Error(ex);
        }
    }

    private IEnumerable<WebViewUrl> GetMatchingCallResponses(CallGroup callGroup, UciCallState uciCallState)
    {
        return _webViews.Items.Where(webView =>
        {
            // Only WebViewUrl entries of type CallResponse that are not Off are candidates.
            // IsCallMatching then gets the call's state, direction and peer number together with
            // the entry's own direction, state and caller-ID filter.
            if (webView is not WebViewUrl callResponse)
            {
                return false;
            }

            if (webView.WebViewType != WebViewType.CallResponse)
            {
                return false;
            }

            if (webView.DisplayType == WebViewDisplayType.Off)
            {
                return false;
            }

            return WebViewUtils.IsCallMatching(uciCallState, callGroup.IsOutbound, callGroup.PrimaryCallParticipant.PeerNumber,
                callResponse.CallDirection, callResponse.CallState, callResponse.CallIdFilter);
        }).Cast<WebViewUrl>();
    }
}
