/*
 * Hosts a WebView2 browser control for the transcriptions page, bound one-way to the view model's
 * Uri while the view is activated. Initialization runs in the background and ends in
 * OnCoreWebView2InitializationCompleted. That handler hooks certificate checks, process-failure
 * recovery and navigation, then attaches console logging tagged "Transcriptions".
 * OnNavigationStarting intercepts "tel:" links and passes them to the view model's PlaceCallAsync
 * instead of loading them. A process failure leads to RecreateWebView2, which swaps in a new
 * control and reuses the same completion handler, so the hooks are reattached.
 */
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows.Controls;
using NLog;
using ReactiveUI;
using Splat;
using CYTEREN.UI.Utils;
using CYTEREN.UI.ViewModels.Widgets.WebViews;
using Microsoft.Web.WebView2.Core;

namespace CYTEREN.UI.Views.Widgets.WebViews
{
    public partial class WebViewTranscriptionsView : ReactiveUserControl<WebViewTranscriptionsViewModel>, IEnableLogger
    {
        private readonly Logger _logger;

        public WebViewTranscriptionsView()
        {
            _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
            InitializeComponent();
            InitializeWebView2();
            this.WhenActivated(disposable =>
            {
                this.Events().IsVisibleChanged.Subscribe(_ => WebView2.UpdateWindowPos()).DisposeWith(disposable);
                this.OneWayBind(ViewModel, viewModel => viewModel.Uri, view => view.WebView2.Source).DisposeWith(disposable);
            });
        }

        private async void InitializeWebView2()
        {
            await WebViewUtils.InitializeWebView2Async(WebView2, OnCoreWebView2InitializationCompleted,
                ex => this.Log().Error(ex));
        }

        private async void OnCoreWebView2InitializationCompleted(object? sender,
            CoreWebView2InitializationCompletedEventArgs e)
        {
            try
            {
                // Both a failed initialization and a missing core return here without any log
                // entry.
                if (!e.IsSuccess || WebView2.CoreWebView2 is null)
                {
                    return;
                }

                WebView2.CoreWebView2.ServerCertificateErrorDetected += OnServerCertificateErrorDetected;
                WebView2.CoreWebView2.ProcessFailed += OnProcessFailed;
                // This hook is what turns "tel:" links into calls placed through the view model.
                WebView2.CoreWebView2.NavigationStarting += OnNavigationStarting;

                try
                {
                    await WebViewUtils.AttachConsoleLoggingAsync(WebView2.CoreWebView2, "Transcriptions");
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

        private void OnServerCertificateErrorDetected(object? sender,
            CoreWebView2ServerCertificateErrorDetectedEventArgs e)
        {
            // If there is no view model, isAllowed is false and the error keeps WebView2's Default
            // handling.
            var isAllowed = ViewModel?.IsAllowedCertificate(e) ?? false;
            e.Action = isAllowed
                ? CoreWebView2ServerCertificateErrorAction.AlwaysAllow
                : CoreWebView2ServerCertificateErrorAction.Default;
        }

        private void OnProcessFailed(object? sender, CoreWebView2ProcessFailedEventArgs e)
        {
            // WebViewUtils gets RecreateWebView2 as the recreation action and a debug-log action
            // for reporting the crash details.
            WebViewUtils.HandleProcessFailed(WebView2, e.ProcessFailedKind, RecreateWebView2, () =>
                this.Log().Debug($"WebView2 crashed but recreated automatically.\r\nReason: {e.Reason}\r\nProcessFailedKind: {e.ProcessFailedKind}\r\nProcessDescription: {e.ProcessDescription}"));
            this.Log().Debug($"ProcessFailedKind: {e.ProcessFailedKind}");
        }

        private void OnNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // The match ignores case, so "TEL:123" is intercepted too, and every other URI
            // navigates normally.
            if (!e.Uri.StartsWith("tel:", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Cancelling keeps the browser from navigating to the "tel:" URI. PlaceCallAsync is
            // started without being awaited.
            e.Cancel = true;
            ViewModel?.PlaceCallAsync(e.Uri);
        }

        private void RecreateWebView2()
        {
            Dispatcher.BeginInvoke(new Func<Task>(async () =>
            {
                ContainerWebView2.Child = null;
                // ViewModel?.Uri is passed directly, so it is null when there is no view model.
                // The callback stores the new control and puts it into the container in one
                // assignment.
                await WebViewUtils.RecreateWebView2Async(WebView2, ViewModel?.Uri,
                    OnCoreWebView2InitializationCompleted, webView2 => ContainerWebView2.Child = WebView2 = webView2,
                    ex => this.Log().Error(ex));
            }));
        }
    }
}
