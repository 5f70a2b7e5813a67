/*
 * Hosts a WebView2 browser page for editing function keys inside a settings dialog and links it to
 * a ReactiveUI view model. The constructor starts WebView2 setup without awaiting it. Once the
 * core is ready, handlers for certificate errors and process failures are attached, along with
 * console logging. On activation, the view model drives the Save and Cancel buttons, the page
 * address, page scripts whose results go back to the view model, and the access token pushed into
 * the page. A crashed browser process can be replaced by a new control placed inside
 * ContainerWebView2.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using NLog;
using ReactiveUI;
using CYTEREN.UI.Utils;
using CYTEREN.UI.ViewModels.Dialogs.Settings.FunctionKeyEditor;
using Splat;

namespace CYTEREN.UI.Views.Dialogs.Settings.FunctionKeyEditor
{
    public partial class SettingsFunctionKeyEditorView : ReactiveUserControl<SettingsFunctionKeyEditorViewModel>, IEnableLogger
    {
        private readonly NLog.Logger _logger;

        public SettingsFunctionKeyEditorView()
        {
            _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();

            InitializeComponent();
            // InitializeWebView2 is async void, so the constructor carries on before CoreWebView2
            // exists; code below that touches the core must allow it to be null.
            InitializeWebView2();

            this.WhenActivated(disposable =>
            {
                this.BindCommand(ViewModel,
                    viewModel => viewModel.SaveCommand, 
                    view => view.ButtonSave)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel,
                        viewModel => viewModel.CancelCommand,
                        view => view.ButtonCancel)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel,
                    viewModel => viewModel.Uri,
                    view => view.WebView2.Source)
                    .DisposeWith(disposable);

                // Each script delegate the view model publishes receives the core present when it
                // runs; SelectMany runs these tasks concurrently, so results reach
                // CommandHandleScriptResponse in completion order.
                this.WhenAnyValue(x => x.ViewModel.ExecuteScript)
                    .WhereNotNull()
                    .SelectMany(async scriptExecute => await scriptExecute(WebView2.CoreWebView2))
                    .InvokeCommand(ViewModel, x => x.CommandHandleScriptResponse)
                    .DisposeWith(disposable);

                this.WhenAnyValue(x => x.ViewModel.AccessToken)
                    .Where(accessToken => !string.IsNullOrEmpty(accessToken))
                    .Subscribe(accessToken =>
                    {
                        // Serializing the token as JSON turns it into a valid quoted JavaScript
                        // string. If the core is not ready yet, the call is skipped and only a
                        // later token change triggers another attempt.
                        WebView2.CoreWebView2?.ExecuteScriptAsync("window.setAccessToken(" + JsonSerializer.Serialize(accessToken) + ");");
                    })
                    .DisposeWith(disposable);

                // This registers the control instance held at activation time, not any control
                // created later by RecreateWebView2.
                WebView2.DisposeWith(disposable);
            });
        }

        private async void InitializeWebView2()
        {
            await WebViewUtils.InitializeWebView2Async(WebView2, OnCoreWebView2InitializationCompleted, ex => this.Log().Error(ex));
        }

        /// <summary>
        /// RecreateWebView2 also passes this handler in, so every replacement control gets the same
        /// certificate, crash and logging hooks. A failed setup or missing core returns without
        /// attaching anything.
        /// </summary>
        private async void OnCoreWebView2InitializationCompleted(object? sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            try
            {
                if (!e.IsSuccess || WebView2.CoreWebView2 == null)
                {
                    return;
                }

                WebView2.CoreWebView2.ServerCertificateErrorDetected += OnServerCertificateErrorDetected;
                WebView2.CoreWebView2.ProcessFailed += OnProcessFailed;

                try
                {
                    // This gets its own catch so a logging failure is reported with a specific
                    // message and does not undo the handlers attached above.
                    await WebViewUtils.AttachConsoleLoggingAsync(WebView2.CoreWebView2, "FunctionKeyEditor");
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

        private void OnServerCertificateErrorDetected(object? sender, CoreWebView2ServerCertificateErrorDetectedEventArgs e)
        {
            // With no view model, the certificate counts as not allowed, and WebView2 falls back
            // to its default handling.
            var isTrustedSource = ViewModel?.IsAllowedCertificate(e) ?? false;
            
            e.Action = isTrustedSource
                ? CoreWebView2ServerCertificateErrorAction.AlwaysAllow
                : CoreWebView2ServerCertificateErrorAction.Default;
        }

        private void OnProcessFailed(object? sender, CoreWebView2ProcessFailedEventArgs e)
        {
            // WebViewUtils decides from ProcessFailedKind whether to call RecreateWebView2; the
            // log callback records the reason and process details.
            WebViewUtils.HandleProcessFailed(WebView2, e.ProcessFailedKind,
                recreateCallback: RecreateWebView2,
                logCallback: () => this.Log().Debug(
                    $"WebView2 crashed but recreated automatically.\r\nReason: {e.Reason}\r\nProcessFailedKind: {e.ProcessFailedKind}\r\nProcessDescription: {e.ProcessDescription}")
            );
        }

        private void RecreateWebView2()
        {
            // The work is queued on the dispatcher so that the container and field changes run on
            // the UI thread.
            Dispatcher.BeginInvoke(new Func<Task>(async () =>
            {
                // The old control is detached first. The callback then stores the new control in
                // WebView2 and mounts it, so later handlers use the replacement, which reloads the
                // view model's current Uri.
                ContainerWebView2.Child = null;
                await WebViewUtils.RecreateWebView2Async(WebView2, ViewModel?.Uri,
                    OnCoreWebView2InitializationCompleted,
                    webView2 =>
                    {
                        WebView2 = webView2;
                        ContainerWebView2.Child = webView2;
                    },
                    ex => this.Log().Error(ex));
            }));
        }
    }
}
