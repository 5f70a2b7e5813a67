/*
 * Shows a titled web page in a WebView2 control and rebuilds the control when its browser process
 * fails. The constructor starts WebView2 setup without waiting for it. Once the core is ready, the
 * completion handler subscribes to process failures. The failure handler hands WebViewUtils a
 * callback that rebuilds the control. The rebuild runs on the dispatcher, detaches the old control
 * from its container and installs the new one. It reuses the same completion handler, so failure
 * handling is attached again to each new instance.
 */
using Microsoft.Web.WebView2.Core;
using ReactiveUI;
using Splat;
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace CYTEREN.UI.Views.Widgets.WebViews
{
    /// <summary>
    /// Interaction logic for WebViewUrlView.xaml
    /// </summary>
    public partial class WebViewUrlView : ReactiveUserControl<ViewModels.Widgets.WebViews.WebViewUrlViewModel>, IEnableLogger
    {
        public WebViewUrlView()
        {
            InitializeComponent();
            // Because this method is async void, the constructor continues before setup finishes.
            // Errors passed to the error callback are logged.
            InitializeWebView2();

            this.WhenActivated(disposable =>
            {
                this.OneWayBind(ViewModel,
                viewModel => viewModel.WebViewUrl.Title,
                view => view.TextBlockTitle.Text).DisposeWith(disposable);

                // Source is bound both ways, so the view model's Uri and the control's Source are
                // kept in step in either direction.
                this.Bind(ViewModel,
                    viewModel => viewModel.Uri,
                    view => view.WebView2.Source).DisposeWith(disposable);

                // The instance held at activation time is disposed when the view deactivates.
                WebView2.DisposeWith(disposable);
            });
        }

        private async void InitializeWebView2()
        {
            await UI.Utils.WebViewUtils.InitializeWebView2Async(
                WebView2,
                OnCoreWebView2InitializationCompleted,
                ex =>
                {
                    this.Log().Error(ex);
                });
        }

        private void OnCoreWebView2InitializationCompleted(object? sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            WebView2.CoreWebView2.ProcessFailed += OnProcessFailed;
        }

        private void OnProcessFailed(object? sender, CoreWebView2ProcessFailedEventArgs e)
        {
            Utils.WebViewUtils.HandleProcessFailed(
                webView2: WebView2,
                processFailedKind: e.ProcessFailedKind,
                recreateCallback: RecreateWebView2,
                logCallback: () =>
                {
                    this.Log().Debug($"WebView2 crashed but recreated automatically.\r\nReason: {e.Reason}\r\nProcessFailedKind: {e.ProcessFailedKind}\r\nProcessDescription: {e.ProcessDescription}");
                });
        }

        private void RecreateWebView2()
        {
            Dispatcher.BeginInvoke(new Func<Task>(async () =>
            {
                // The old control is detached first so the container is empty before the
                // replacement is added in the callback below.
                ContainerWebView2.Child = null;

                await UI.Utils.WebViewUtils.RecreateWebView2Async(
                WebView2,
                ViewModel?.Uri,
                OnCoreWebView2InitializationCompleted,
                newWebView2 =>
                {
                    // Updating the field makes later handlers such as OnProcessFailed use the new
                    // instance instead of the failed one.
                    WebView2 = newWebView2;
                    ContainerWebView2.Child = newWebView2;
                },
                ex =>
                {
                    this.Log().Error(ex);
                });
            }));
        }
    }
}
