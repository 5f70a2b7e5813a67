/*
 * Settings section base that keeps an observable list of WebView entries and lets the user add,
 * edit and delete them. Add and edit go through ReactiveUI interactions: the view's handler
 * supplies the owner Window to a function that opens the matching dialog and returns its outcome.
 * Added views are appended from the AddWebViewCommand result. Deletion matches entries by Id.
 * WebViewCount follows the collection through a DynamicData count subscription that is disposed
 * with the section.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.WebViews.Models;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using Splat;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Browser.Controls;

public abstract class SettingsBrowserWebViewViewModel : SettingsSectionViewModel
{
    private readonly IDialogService _dialogService;
    private bool _disposed;
    private readonly IDisposable _webViewCountSubscribe;
    public abstract bool IsDoorCamera { get; }

    [ObservableAsProperty]
    public int WebViewCount { get; }
    public ObservableCollection<WebView> WebViews { get; }
    public ReactiveCommand<Unit, WebView> AddWebViewCommand { get; }
    public ReactiveCommand<WebView, Unit> EditWebViewCommand { get; }
    public ReactiveCommand<WebView, Unit> DeleteWebViewCommand { get; }

    public Interaction<Func<Window, WebView>, WebView> AddWebView { get; }
    public Interaction<Func<Window, bool?>, bool?> EditWebView { get; }

    public SettingsBrowserWebViewViewModel(IDialogService dialogService = null)
    {
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
        WebViews = [];
        // The count is recomputed on each add or remove. The subscription handle is kept so
        // Dispose can release it.
        _webViewCountSubscribe = WebViews.ToObservableChangeSet()
            .Count()
            .ToPropertyEx(this, x => x.WebViewCount);
        AddWebViewCommand = ReactiveCommand.CreateFromTask(AddWebViewAsync);
        EditWebViewCommand = ReactiveCommand.CreateFromTask<WebView>(EditWebViewAsync);
        DeleteWebViewCommand = ReactiveCommand.Create<WebView>(DeleteWebView);
        AddWebView = new Interaction<Func<Window, WebView>, WebView>();
        EditWebView = new Interaction<Func<Window, bool?>, bool?>();
        // A null result is ignored, so only a WebView produced by the dialog is appended.
        AddWebViewCommand.Subscribe(webView =>
        {
            if (webView is null)
            {
                return;
            }
            WebViews.Add(webView);
        });
    }

    private async Task<WebView> AddWebViewAsync()
    {
        // The function reads the dialog view model's WebView right after ShowDialog returns, and
        // that value becomes the command result.
        var result = await AddWebView.Handle(owner =>
        {
            // Which creation dialog opens depends only on IsDoorCamera.
            if (IsDoorCamera)
            {
                var doorCamViewModel = new CreateDoorCamViewViewModel();
                _dialogService.ShowDialog(doorCamViewModel, nameof(CreateDoorCamViewViewModel), null, owner, true);
                return doorCamViewModel.WebView;
            }
            else
            {
                var webViewModel = new CreateWebViewViewModel();
                _dialogService.ShowDialog(webViewModel, nameof(CreateWebViewViewModel), null, owner, true);
                return webViewModel.WebView;
            }
        });
        return result;
    }

    private async Task EditWebViewAsync(WebView webView)
    {
        await EditWebView.Handle(owner =>
        {
            bool? dialogResult = null;
            // For editing, the entry's runtime type picks the dialog instead of IsDoorCamera.
            // Anything not a WebViewUrl goes to the door-camera dialog, where the as-cast yields
            // null for any other subtype.
            if (webView is WebViewUrl)
            {
                var createWebViewViewModel = new CreateWebViewViewModel(webView as WebViewUrl);
                // The callback stores the dialog outcome that the function returns; it stays null
                // if the callback never runs.
                _dialogService.ShowDialog(createWebViewViewModel, nameof(CreateWebViewViewModel), b => dialogResult = b, owner, true);
            }
            else
            {
                var createDoorCamViewViewModel = new CreateDoorCamViewViewModel(webView as WebViewDoorCamera);
                _dialogService.ShowDialog(createDoorCamViewViewModel, nameof(CreateDoorCamViewViewModel), b => dialogResult = b, owner, true);
            }
            return dialogResult;
        });
    }

    private void DeleteWebView(WebView doorCamera)
    {
        // Lookup is by Id rather than reference, so a different instance with the same Id removes
        // the stored entry; no match does nothing.
        var existingWebView = GetWebView(doorCamera);
        if (existingWebView is null)
        {
            return;
        }
        WebViews.Remove(existingWebView);
    }

    private WebView GetWebView(WebView webView)
    {
        try
        {
            // Single throws on zero or multiple matching Ids, and on a null argument; the catch
            // turns all of these into null.
            return WebViews.Single(doorCamera => doorCamera.Id.Equals(webView.Id));
        }
        catch
        {
            return null;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Stops WebViewCount updates from the collection.
                _webViewCountSubscribe?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
