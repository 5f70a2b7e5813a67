/*
 * Hosts a WebView2 browser control that shows the view model's Uri and pushes view-model values
 * into the loaded page as JavaScript calls. The constructor starts initialization without waiting
 * for it, and WebViewUtils reports the result to OnCoreWebView2InitializationCompleted. That
 * handler exposes the view model's WebViewApi to page scripts as "WebViewApi", hooks the
 * certificate and process-failure events, and attaches console logging tagged "NEON". After a
 * process failure, RecreateWebView2 builds a replacement control on the dispatcher and reuses the
 * same completion handler, so every new core gets the same hooks. Script pushes go through
 * CoreWebView2?, so values that arrive before a core exists are skipped, not queued.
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
    public partial class WebViewNeonView : ReactiveUserControl<WebViewNeonViewModel>, IEnableLogger
    {
        private readonly Logger _logger;

        public WebViewNeonView()
        {
            _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
            InitializeComponent();
            InitializeWebView2();
            // The subscriptions below exist only while the view is activated, and the disposable
            // ends all of them on deactivation.
            this.WhenActivated(disposable =>
            {
                this.Events().IsVisibleChanged.Subscribe(_ => WebView2.UpdateWindowPos()).DisposeWith(disposable);
                // Setting Source from the view model's Uri drives navigation; the binding is
                // one-way, so navigations inside the page never write back to Uri.
                this.OneWayBind(ViewModel, viewModel => viewModel.Uri, view => view.WebView2.Source).DisposeWith(disposable);
                
                // A null NeonCall sends nothing. Otherwise its ToString() text runs as script
                // exactly as given, and ExecuteScriptAsync is not awaited.
                this.WhenAnyValue(x => x.ViewModel.NeonCall)
                    .WhereNotNull()
                    .Subscribe(neonCall =>
                    {
                        WebView2.CoreWebView2?.ExecuteScriptAsync(neonCall.ToString());
                    })
                    .DisposeWith(disposable);
                
                this.WhenAnyValue(x => x.ViewModel.TelephonyDoNotDisturb)
                    .WhereNotNull()
                    .Subscribe(telephonyDoNotDisturb =>
                    {
                        // The value is placed inside double quotes, so window.telephonyDndState
                        // always receives its ToString() text as a string argument.
                        WebView2.CoreWebView2?.ExecuteScriptAsync($"window.telephonyDndState(\"{telephonyDoNotDisturb}\");");
                    })
                    .DisposeWith(disposable);
                
                this.WhenAnyValue(x => x.ViewModel.TelephonyUserState)
                    .WhereNotNull()
                    .Subscribe(telephonyUserState =>
                    {
                        WebView2.CoreWebView2?.ExecuteScriptAsync($"window.telephonyUserState(\"{telephonyUserState}\");");
                    })
                    .DisposeWith(disposable);
            });
        }

        /// <summary>
        /// This is async void, so the constructor continues at once, and initialization errors
        /// reach only the logging callback passed here.
        /// </summary>
        private async void InitializeWebView2()
        {
            await WebViewUtils.InitializeWebView2Async(WebView2, OnCoreWebView2InitializationCompleted,
                ex => this.Log().Error(ex));
        }

        /// <summary>
        /// Any exception escaping an async void handler would be raised on the synchronization
        /// context, so the outer try logs everything instead.
        /// </summary>
        private async void OnCoreWebView2InitializationCompleted(object? sender,
            CoreWebView2InitializationCompletedEventArgs e)
        {
            try
            {
                if (!e.IsSuccess)
                {
                    _logger.Error(e.InitializationException, "WebView2 initialization failed");
                    return;
                }

                if (WebView2.CoreWebView2 is null)
                {
                    _logger.Error("WebView2 initialization completed but CoreWebView2 is null");
                    return;
                }

                // The host object is registered only if a view model is set at completion time,
                // and no later step registers it.
                if (ViewModel is not null)
                {
                    WebView2.CoreWebView2.AddHostObjectToScript("WebViewApi", ViewModel?.WebViewApi);
                }
                else
                {
                    _logger.Warn("ViewModel is null during WebView2 initialization — WebViewApi not registered");
                }

                // The handler runs again for each recreated control, so these events are hooked on
                // every new CoreWebView2.
                WebView2.CoreWebView2.ServerCertificateErrorDetected += OnServerCertificateErrorDetected;
                WebView2.CoreWebView2.ProcessFailed += OnProcessFailed;

                try
                {
                    // A failure here gets its own log message and does not undo the setup above.
                    await WebViewUtils.AttachConsoleLoggingAsync(WebView2.CoreWebView2, "NEON");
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
            // With no view model there is no decision, so the error falls back to Default, which
            // is WebView2's normal handling.
            var isAllowed = ViewModel?.IsAllowedCertificate(e) ?? false;
            e.Action = isAllowed
                ? CoreWebView2ServerCertificateErrorAction.AlwaysAllow
                : CoreWebView2ServerCertificateErrorAction.Default;
        }

        private void OnProcessFailed(object? sender, CoreWebView2ProcessFailedEventArgs e)
        {
            _logger.Error($"ProcessFailedKind: {e.ProcessFailedKind}");
            WebViewUtils.HandleProcessFailed(WebView2, e.ProcessFailedKind, RecreateWebView2, () =>
                this.Log().Debug(
                    $"WebView2 crashed but recreated automatically.\r\nReason: {e.Reason}\r\nProcessFailedKind: {e.ProcessFailedKind}\r\nProcessDescription: {e.ProcessDescription}"));
        }

        /// <summary>
        /// BeginInvoke queues the work on the UI thread. The dispatcher gets a Func&lt;Task&gt;, so
        /// it does not wait for the async work to finish.
        /// </summary>
        private void RecreateWebView2()
        {
            Dispatcher.BeginInvoke(new Func<Task>(async () =>
                {
                    // The old control is detached from the container before a replacement is
                    // created.
                    ContainerWebView2.Child = null;
                    // If there is no view model or no Uri, the replacement opens about:blank.
                    var uri = ViewModel?.Uri ?? new Uri("about:blank");
                    _logger.Debug($"Recreate WebView2 with uri: {uri}");
                    await WebViewUtils.RecreateWebView2Async(WebView2, uri,
                        OnCoreWebView2InitializationCompleted, webView2 =>
                        {
                            // Storing the new control means later script pushes, event handlers
                            // and UpdateWindowPos calls act on it.
                            WebView2 = webView2;
                            ContainerWebView2.Child = webView2;
                        }, ex => this.Log().Error(ex));
                }
            ));
        }
    }
}
