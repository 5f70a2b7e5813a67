/*
 * Helpers for the embedded WebView2 browser and for configured call-response actions.
 * GetAuthenticatedWebViewUri resolves a URI builder through the Splat locator and passes it the
 * current theme and HTTP language code. IsCallMatching decides whether a call fits a web view
 * trigger by direction, number pattern and state. A configured response is then completed with
 * caller-number placeholders, optionally split into command and parameters, and run as a browser
 * open, a background HTTP GET or a started process. The WebView2 extensions initialize a control
 * with the settings path as its user-data folder, rebuild or reload it after process failures, and
 * run JavaScript through the DevTools Runtime domain. They can also forward the page's console
 * output to NLog.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

using NLog;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using Splat;

using CYTEREN.UI.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.Services.WebViews.Models;
using CYTEREN.Utils;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Call.Models;

namespace CYTEREN.UI.Utils;

public static class WebViewUtils
{
    /// <summary>
    /// Shared by every static helper here, including the console forwarder, so WebView console
    /// lines appear under this class's logger.
    /// </summary>
    private static readonly NLog.Logger Logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();

    public static Uri GetAuthenticatedWebViewUri(string resource)
    {
        var uriBuilder = Locator.Current.GetService<IWebViewUriBuilder>();

        // Any theme other than Light is sent as "dark".
        string uiTheme = SettingsManager.Settings.Theme == Theme.Light ? "light" : "dark";
        string httpLanguageCode = CommonUtils.GetHttpLanguageCode(Localization.LocalizationResource.Culture);

        return uriBuilder.GetAuthenticatedWebViewUri(resource, uiTheme, httpLanguageCode);
    }

    /// <summary>
    /// Checks direction first, then number, then state, and returns true only if all three agree.
    /// </summary>
    public static bool IsCallMatching(
        OneHubCallState callState,
        bool isOutbound,
        string peerNumber,
        WebViewCallDirection webViewCallDirection,
        WebViewCallState webViewCallState,
        string webViewCallIdFilter)
    {
        // Outbound calls cannot match an Incoming trigger, and inbound calls cannot match an
        // Outgoing one. Any other direction value passes this check for both.
        if (isOutbound && webViewCallDirection == WebViewCallDirection.Incoming)
        {
            return false;
        }
        if (!isOutbound && webViewCallDirection == WebViewCallDirection.Outgoing)
        {
            return false;
        }

        // A null or empty filter matches every number. Otherwise the peer number must fit the
        // pattern.
        if (!string.IsNullOrEmpty(webViewCallIdFilter) && 
            !CommonUtils.DoesPhoneNumberMatchPattern(webViewCallIdFilter, peerNumber))
        {
            return false;
        }

        // A Ringing trigger matches Proceeding or Alerted, Active matches Connected or Hold, and
        // Hangup matches only Hangup. For example, Hold with a Ringing trigger returns false.
        switch (callState)
        {
            case OneHubCallState.Proceeding when webViewCallState == WebViewCallState.Ringing:
            case OneHubCallState.Alerted when webViewCallState == WebViewCallState.Ringing:
            case OneHubCallState.Connected when webViewCallState == WebViewCallState.Active:
            case OneHubCallState.Hold when webViewCallState == WebViewCallState.Active:
            case OneHubCallState.Hangup when webViewCallState == WebViewCallState.Hangup:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Fills the case-insensitive placeholders $(callerId), $(callerIdNational) and
    /// $(callerIdCanonical) in a configured URL or command line.
    /// </summary>
    public static string CompleteCallResponseUrl(
        string numberWithoutPublicAccessPrefix, 
        string numberWithoutOwnCountryCode, 
        string canonicalNumber, 
        string callResponseUrl,
        WebViewDisplayType displayType)
    {
        // For command lines, every number is reduced to dialable characters first, so spaces or
        // brackets cannot split the command's arguments. For example, "+49 (30) 123" becomes
        // "+4930123".
        if (displayType == WebViewDisplayType.CommandLine)
        {
            numberWithoutPublicAccessPrefix = KeepDialableCharacters(numberWithoutPublicAccessPrefix);
            numberWithoutOwnCountryCode = KeepDialableCharacters(numberWithoutOwnCountryCode);
            canonicalNumber = KeepDialableCharacters(canonicalNumber);
        }

        string url = callResponseUrl
            .Replace("$(callerId)", numberWithoutPublicAccessPrefix, StringComparison.OrdinalIgnoreCase)
            .Replace("$(callerIdNational)", numberWithoutOwnCountryCode, StringComparison.OrdinalIgnoreCase);

        // Only for URLs is the canonical number's '+' percent-encoded, because a literal '+' in a
        // query string can be read as a space. For example, "+4930123" becomes "%2B4930123". The
        // other two placeholders are inserted unchanged.
        if (displayType != WebViewDisplayType.CommandLine)
        {
            canonicalNumber = canonicalNumber.Replace("+", "%2B");
        }
            
        return url.Replace("$(callerIdCanonical)", canonicalNumber, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Keeps ASCII letters, digits, '+', '*' and '#', and drops everything else. Null stays null.
    /// </summary>
    private static string KeepDialableCharacters(string number)
    {
        if (number == null)
        {
            return null;
        }

        return new string(number.Where(c => char.IsAsciiLetterOrDigit(c) || c is '+' or '*' or '#').ToArray());
    }

    /// <summary>
    /// A quoted first token yields the text inside the quotes as cmd. Otherwise cmd is the first
    /// run of non-whitespace. Everything after the following whitespace becomes params. For
    /// example, "\"C:\\My App\\a.exe\" -n 123" gives cmd C:\My App\a.exe and params "-n 123".
    /// Groups that did not match return empty strings.
    /// </summary>
    public static (string Cmd, string Params) GetCallResponseCmd(string callResponseUrl)
    {
        Regex regex = new("^(?:\"(?<cmd>.+?)\"|(?<cmd>[^\\s]+?|[^\"\\s]+))(?:\\s+(?<params>.+))?$");

        Match match = regex.Match(callResponseUrl);

        return (match.Groups["cmd"].ToString(), match.Groups["params"].ToString());
    }

    public static void HandleCallResponseOpenBrowser(
        string callResponseCommand,
        string callResponseParameters)
    {
        // Parameters are passed only when non-empty; otherwise the single-argument overload is
        // used.
        if (!string.IsNullOrEmpty(callResponseParameters))
        {
            Logger.Info($"Start process (external browser): {callResponseCommand} with parameter {callResponseParameters}");
            ProcessUtils.TryOpenProcess(callResponseCommand, callResponseParameters);
        }
        else
        {
            Logger.Info($"Start process (external browser): {callResponseCommand}");
            ProcessUtils.TryOpenProcess(callResponseCommand);
        }
    }

    /// <summary>
    /// Fire-and-forget: the method returns at once. The response body is logged at Debug, and
    /// failures are logged rather than propagated to the caller.
    /// </summary>
    public static void HandleCallResponseWebRequest(string callResponseUrl)
    {
        // Send request in background
        Task.Run(() =>
        {
            try
            {
                var client = new HttpClient();
                client.DefaultRequestHeaders.Add("User-Agent", HttpClientFactoryService.UserAgent);

                Logger.Info($"Request: {callResponseUrl}");

                // Waits synchronously inside the background task, so the calling thread is not
                // held up.
                var result = client.GetStringAsync(callResponseUrl).Result;
                Logger.Debug($"Result: {result}");
            }
            catch (Exception exception)
            {
                Logger.Error(exception, $"Execute as web request");
            }
        });
    }

    /// <summary>
    /// UseShellExecute lets the command be resolved by the shell. The hidden flag sets both
    /// CreateNoWindow and the window style. Exceptions from Process.Start are not caught here and
    /// reach the caller.
    /// </summary>
    public static void HandleCallResponseExecuteCommandLine(
        bool executeHidden,
        string callResponseCommand,
        string callResponseParameters)
    {
        Logger.Info($"Start process: {callResponseCommand} with param {callResponseParameters}. Hidden: {executeHidden}");

        var p = Process.Start(new ProcessStartInfo(callResponseCommand, callResponseParameters)
        {
            UseShellExecute = true,
            CreateNoWindow = executeHidden,
            WindowStyle = executeHidden ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal
        });

        // Process.Start can return null when no new process is started, which is logged as "-".
        string pid = p == null ? "-" : p.Id.ToString();

        Logger.Debug($"Process started with ID {pid}");
    }

    /// <summary>
    /// Subscribes the handler before EnsureCoreWebView2Async so it receives the completion event.
    /// The null browser folder selects the installed runtime, and the settings path becomes the
    /// user-data folder. Failures go to errorCallback instead of being thrown.
    /// </summary>
    public static async Task InitializeWebView2Async(
        this WebView2 webView2,
        EventHandler<CoreWebView2InitializationCompletedEventArgs> handler,
        Action<Exception> errorCallback)
    {
        try
        {
            webView2.CoreWebView2InitializationCompleted += handler;

            var environment = await CoreWebView2Environment.CreateAsync(null, CommonUtils.GetSettingsPath());

            await webView2.EnsureCoreWebView2Async(environment);
        }
        catch (Exception e)
        {
            errorCallback?.Invoke(e);
        }
    }

    /// <summary>
    /// Unsubscribes the handler from the old control and disposes it. It then builds a new control
    /// with Source set and lets the caller configure or place it before initialization
    /// re-subscribes the same handler. A failed dispose is reported, but creation still continues.
    /// </summary>
    public static async Task RecreateWebView2Async(
        this WebView2 webView2,
        Uri uri,
        EventHandler<CoreWebView2InitializationCompletedEventArgs> handler,
        Action<WebView2> beforeInitializedCallback,
        Action<Exception> errorCallback)
    {
        try
        {
            if (handler != null)
            {
                webView2.CoreWebView2InitializationCompleted -= handler;
            }

            webView2.Dispose();
        }
        catch (Exception e)
        {
            errorCallback?.Invoke(e);
        }

        var view2 = new WebView2 { Source = uri };

        // Unlike errorCallback, this callback is invoked without a null check, so callers must
        // supply it.
        beforeInitializedCallback(view2);

        await view2.InitializeWebView2Async(handler, errorCallback);
    }

    /// <summary>
    /// Browser exits and unresponsive renderers need a full rebuild through recreateCallback.
    /// Renderer exits are recovered with Reload on the same control. Any other kind is only logged.
    /// </summary>
    public static void HandleProcessFailed(
        this WebView2 webView2, 
        CoreWebView2ProcessFailedKind processFailedKind, 
        Action recreateCallback,
        Action logCallback)
    {
        switch (processFailedKind)
        {
            case CoreWebView2ProcessFailedKind.BrowserProcessExited:
            case CoreWebView2ProcessFailedKind.RenderProcessUnresponsive:
                recreateCallback?.Invoke();
                break;

            case CoreWebView2ProcessFailedKind.RenderProcessExited:
            case CoreWebView2ProcessFailedKind.FrameRenderProcessExited:
                webView2.Reload();
                break;

            default:
                logCallback?.Invoke();
                break;
        }
    }

    /// <summary>
    /// Shapes of the Runtime.evaluate JSON reply. Newtonsoft matches the camelCase JSON names to
    /// these properties when deserializing.
    /// </summary>
    private class FunctionCallResult
    {
        public RemoteObject Result { get; set; }

        public ExceptionDetails ExceptionDetails { get; set; }
    }
    private class RemoteObject
    {
        public string Type { get; set; }

        public string Subtype { get; set; }

        public string ClassName { get; set; }

        public object Value { get; set; }

        public string UnserializableValue { get; set; }

        public string Description { get; set; }

        public string ObjectId { get; set; }
    }
    private class ExceptionDetails
    {
        public int ExceptionId { get; set; }
        public string Text { get; set; }
        public int LineNumber { get; set; }
        public int ColumnNumber { get; set; }

        public string ScriptId { get; set; }
        public string Url { get; set; }
        public int? ExecutionContextId { get; set; }
    }

    /// <summary>
    /// Serialized with camelCase names and nulls omitted, so by default only expression,
    /// returnByValue and awaitPromise are sent. ReturnByValue returns the result as JSON rather
    /// than an object reference, and AwaitPromise waits for promises to resolve.
    /// </summary>
    private class EvaluateAsyncParameters
    {
        public string Expression { get; set; }
        public string ObjectGroup { get; set; }
        public bool? Silent { get; set; }
        public int? ContextId { get; set; }
        public bool? ReturnByValue { get; set; } = true;
        public bool? AwaitPromise { get; set; } = true;
        public bool? UserGesture { get; set; }
    }

    public static async Task<string> EvaluateAsync(this CoreWebView2 coreWebView2, string javaScript)
    {
        var parameters = new EvaluateAsyncParameters
        {
            Expression = javaScript
        };

        string cdp = await coreWebView2.CallDevToolsProtocolMethodAsync(
            "Runtime.evaluate",
            JsonConvert.SerializeObject(parameters, GetSerializerSettings()));

        var result = JsonConvert.DeserializeObject<FunctionCallResult>(cdp);

        // A null Value, such as an undefined result, becomes an empty string. Other values are
        // turned into text with ToString.
        return result.Result.Value?.ToString() ?? string.Empty;
    }

    private static JsonSerializerSettings GetSerializerSettings()
    {
        return new JsonSerializerSettings
        {
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };
    }

    /// <summary>
    /// The receiver is subscribed before Runtime.enable, so messages emitted once the domain is
    /// enabled are caught. The context string tags every forwarded line.
    /// </summary>
    internal static async Task AttachConsoleLoggingAsync(CoreWebView2 core, string context)
    {
        var receiver = core.GetDevToolsProtocolEventReceiver("Runtime.consoleAPICalled");
        
        receiver.DevToolsProtocolEventReceived += (_, e) => OnConsoleEvent(context, e);

        await core.CallDevToolsProtocolMethodAsync("Runtime.enable", "{}");
    }

    /// <summary>
    /// Builds one line from the console arguments. Each argument contributes its "value", else its
    /// "description", else its raw JSON, and the parts are joined with spaces. A missing type is
    /// treated as "log".
    /// </summary>
    private static void OnConsoleEvent(
        string context,
        CoreWebView2DevToolsProtocolEventReceivedEventArgs e)
    {
        using var json = JsonDocument.Parse(e.ParameterObjectAsJson);
        var root = json.RootElement; // has type and args
        var type = root.TryGetProperty("type", out var t) ? t.GetString() : "log";
        var text = "";
        if (root.TryGetProperty("args", out var args) && args.ValueKind == JsonValueKind.Array)
        {
            var parts = new System.Collections.Generic.List<string>();
            foreach (var a in args.EnumerateArray())
            {
                if (a.TryGetProperty("value", out var v)) parts.Add(v.ToString());
                else if (a.TryGetProperty("description", out var d)) parts.Add(d.ToString());
                else parts.Add(a.ToString());
            }
            text = string.Join(" ", parts);
        }
        var line = $"[{context}] WebView2 console: {text}";
        // "warning" maps to Warn. "log" and any unknown type fall to Debug.
        switch (type)
        {
            case "error": Logger.Error(line); break;
            case "warning": Logger.Warn(line); break;
            case "info": Logger.Info(line); break;
            case "debug": Logger.Debug(line); break;
            default: Logger.Debug(line); break;
        }
    }
}
