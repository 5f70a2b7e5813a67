/*
 * Hosts a WebView2 in a popup that shows the view model's Uri. The browser starts initializing as
 * soon as the control is built. On successful initialization it subscribes to process failures and
 * attaches console logging. When a process fails, WebViewUtils.HandleProcessFailed receives the
 * failure kind together with a recreate callback and a debug-log callback. Recreation runs on the
 * dispatcher, detaches the old control and swaps in a new one built for the current Uri, reusing
 * the same initialization handler.
 */
using Microsoft.Web.WebView2.Core;
using NLog;
using ReactiveUI;
using Splat;
using SolvaRia.Utils.Utils;
using CYTEREN.UI.Utils;
using CYTEREN.UI.ViewModels.Dialogs;
using System.Reactive.Disposables;

namespace CYTEREN.UI.Views.Dialogs;

public partial class TranscriptionPopupView : ReactiveUserControl<TranscriptionPopupViewModel>, IEnableLogger
{
    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
    
    public TranscriptionPopupView()
    {
        InitializeComponent();
        // Initialization is async void and not awaited, so the activation bindings below are
        // registered before it finishes.
        InitializeWebView2();
        this.WhenActivated(disposable =>
        {
            // Bindings
            this.Bind(ViewModel, x => x.Uri, x => x.WebView2.Source).DisposeWith(disposable);
            // The browser control is disposed together with the Uri binding when the view
            // deactivates.
            WebView2.DisposeWith(disposable);
        });
    }
    
    private async void InitializeWebView2()
    {
        await WebViewUtils.InitializeWebView2Async(WebView2, OnCoreWebView2InitializationCompleted, ex => this.Log().Error(ex));
    }

    private async void OnCoreWebView2InitializationCompleted(object? sender, CoreWebView2InitializationCompletedEventArgs e)
    {
        try
        {
            // Nothing is hooked when initialization failed or produced no core, so such a control
            // gets neither crash handling nor console logging.
            if (!e.IsSuccess || WebView2.CoreWebView2 is null)
            {
                return;
            }
            WebView2.CoreWebView2.ProcessFailed += OnProcessFailed;
            // A console-logging failure is caught on its own, so the crash handler attached above
            // stays in place.
            try
            {
                await WebViewUtils.AttachConsoleLoggingAsync(WebView2.CoreWebView2, "TranscriptionPopup");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to attach WebView2 console logging");
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }
    
    private void OnProcessFailed(object? sender, CoreWebView2ProcessFailedEventArgs e)
    {
        WebViewUtils.HandleProcessFailed(
                WebView2,
                e.ProcessFailedKind,
                RecreateWebView2,
                () => this.Log().Debug($"WebView2 crashed but recreated automatically.\r\nReason: {e.Reason}\r\nProcessFailedKind: {e.ProcessFailedKind}\r\nProcessDescription: {e.ProcessDescription}"));
    }
    
    private void RecreateWebView2()
    {
        // The swap is queued on the control's dispatcher, and the returned operation is discarded,
        // so nothing waits for it.
        _ = Dispatcher.BeginInvoke(async () =>
        {
            // The old control is detached first. The callback then stores the new instance in
            // WebView2 and places it in the container, so later uses of WebView2 refer to it.
            ContainerWebView2.Child = null;

            await WebViewUtils.RecreateWebView2Async(
                WebView2,
                ViewModel?.Uri,
                OnCoreWebView2InitializationCompleted,
                webView2 =>
                {
                    WebView2 = webView2;
                    ContainerWebView2.Child = webView2;
                },
                ex => this.Log().Error(ex));
        });
    }
}
