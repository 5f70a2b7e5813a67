/*
 * Shows the view model's Uri in an embedded WebView2 browser and tries to keep it running after a
 * browser process failure. The constructor loads the XAML and starts WebView2 setup without
 * waiting for it to finish. Once the core finishes initializing, a ProcessFailed handler is
 * attached. On a failure, that handler passes the failure kind to WebViewUtils along with a
 * recreate callback and a logging callback. Recreation runs on the dispatcher: it detaches the old
 * control from its container and inserts the replacement.
 */
using System;
using System.Reactive.Disposables;
using Microsoft.Web.WebView2.Core;
using ReactiveUI;
using ReactiveUI.Validation.Helpers;
using Splat;
using CYTEREN.UI.Utils;
using CYTEREN.UI.ViewModels.Dialogs;

namespace CYTEREN.UI.Views.Dialogs;

/// <summary>
///    Dialog which opens passed url.
/// </summary>
public partial class BrowserCallActionPopupView : ReactiveUserControl<BrowserCallActionPopupViewModel>, IEnableLogger
{
   #region Constructors

   public BrowserCallActionPopupView()
      : base()
   {
      this.InitializeComponent();
      // InitializeWebView2 is async void and is not awaited, so construction ends before setup is
      // done; setup errors only reach the log.
      this.InitializeWebView2();
      this.WhenActivated(
         (CompositeDisposable disposable) =>
         {
            this
               .Bind(this.ViewModel, viewModel => viewModel.Uri, view => view.WebView2.Source)
               .DisposeWith(disposable);
            // Ties the WebView2 instance present at activation to the activation scope, so it is
            // disposed on deactivation together with the Uri binding.
            this.WebView2.DisposeWith(disposable);
         });
   }

   #endregion

   #region Event Handling Methods

   private async void InitializeWebView2()
   {
      await WebViewUtils.InitializeWebView2Async(
         this.WebView2,
         this.OnCoreWebView2InitializationCompleted,
         ex => this.Log().Error(ex));
   }

   void OnCoreWebView2InitializationCompleted(
      object? sender,
      CoreWebView2InitializationCompletedEventArgs e)
   {
      // The handler is attached here because CoreWebView2 exists only after initialization
      // completes; recreated controls are given this same completion handler.
      this.WebView2.CoreWebView2.ProcessFailed += this.OnProcessFailed;
   }

   private void OnProcessFailed(
      object? sender,
      CoreWebView2ProcessFailedEventArgs e)
   {
      WebViewUtils.HandleProcessFailed(
         this.WebView2,
         e.ProcessFailedKind,
         this.RecreateWebView2,
         () => this.Log().Debug($"WebView2 crashed but recreated automatically.\r\n" +
                                $"Reason: {e.Reason}\r\n" +
                                $"ProcessFailedKind: {e.ProcessFailedKind}\r\n" +
                                $"ProcessDescription: {e.ProcessDescription}"));
   }

   private void RecreateWebView2()
   {
      this.Dispatcher.BeginInvoke(async () =>
      {
         // The old control is removed from its container before a replacement is created.
         this.ContainerWebView2.Child = null;
         // The replacement is stored in both the WebView2 field and the container, so later
         // handlers work on the new control.
         await WebViewUtils.RecreateWebView2Async(
            this.WebView2,
            this.ViewModel?.Uri!,
            this.OnCoreWebView2InitializationCompleted,
            (webView2) => this.ContainerWebView2.Child = this.WebView2 = webView2,
            ex => this.Log().Error(ex));
      });
   }

   #endregion
}
