/*
 * Edits every web view that IWebViewService does not type as DoorCamera, which means the URL and
 * call-response entries. Activation refills WebViews from GetExcept with cloned entries. IsChanged
 * compares the list against the service's current set before it asks the base class. DoAfterSave
 * splits the list by WebViewType and sends each part to the service in its own call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using ReactiveUI;
using Splat;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Services.WebViews;
using CYTEREN.UI.Services.WebViews.Models;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.Various;
using DynamicData;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Browser.Controls;

public class SettingsBrowserUrlsViewModel : SettingsBrowserWebViewViewModel
{
    #region Private Fields

    private readonly IWebViewService _webViewService = null!;

    #endregion

    #region Properties

    public override SettingsSection SettingsSection => SettingsSection.BrowserWebView;

    public override bool IsDoorCamera => false;

    #endregion

    #region Constructors

    public SettingsBrowserUrlsViewModel(IWebViewService? webViewService = null)
        : base(null)
    {
        _webViewService = webViewService ?? Locator.Current.GetService<IWebViewService>()!;

        Anchor = new AnchorViewModel(LocalizationResource.SettingsBrowserUrls, ImageManager.GetImageUri("browser.svg", ImageCategory.Common));

        this.WhenActivated((CompositeDisposable disposable) =>
        {
            WebViews.Clear();
            WebViews.AddRange(_webViewService?.GetExcept(WebViewType.DoorCamera).Select(x => x.Clone()) ?? Array.Empty<WebView>());
        });
    }

    #endregion

    #region Methods

    public override bool IsChanged()
    {
        // SequenceEqual is order-sensitive, so reordering entries alone counts as a change; an
        // empty list matches the empty array used when there is no service.
        if (!WebViews.SequenceEqual(_webViewService?.GetExcept(WebViewType.DoorCamera) ?? Array.Empty<WebView>()))
            return true;

        return base.IsChanged();
    }

    protected override Task DoAfterSave()
    {
        // Only entries typed Url or CallResponse are written, each under its own type, so an entry
        // whose type the edit dialog switched lands in the matching Update call.
        _webViewService.Update(WebViews.Where(x => x.WebViewType == WebViewType.Url).ToList(), WebViewType.Url);
        _webViewService.Update(WebViews.Where(x => x.WebViewType == WebViewType.CallResponse).ToList(), WebViewType.CallResponse);

        return base.DoAfterSave();
    }

    #endregion
}
