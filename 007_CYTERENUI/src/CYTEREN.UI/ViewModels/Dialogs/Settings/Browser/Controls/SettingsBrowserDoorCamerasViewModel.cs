/*
 * Edits the door-camera subset of the web views held by IWebViewService. On activation the
 * inherited WebViews list is refilled from the service's DoorCamera entries, and each entry is
 * passed through Clone first. IsChanged compares that list with the service's current entries
 * before it defers to the base check. DoAfterSave writes the whole list back under the DoorCamera
 * type, then runs the base save steps.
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

public class SettingsBrowserDoorCamerasViewModel : SettingsBrowserWebViewViewModel
{
    #region Private Fields

    private readonly IWebViewService _webViewService = null!;

    #endregion

    #region Properties

    public override SettingsSection SettingsSection => SettingsSection.BrowserDoorCameras;

    public override bool IsDoorCamera => true;

    #endregion

    #region Constructors

    public SettingsBrowserDoorCamerasViewModel(IWebViewService? webViewService = null)
        : base(null)
    {
        // Falls back to the Splat locator when no service is injected, which is how the Browser
        // settings category builds this section.
        _webViewService = webViewService ?? Locator.Current.GetService<IWebViewService>()!;

        Anchor = new AnchorViewModel(LocalizationResource.SettingsBrowserDoorCameras, ImageManager.GetImageUri("camera.svg", ImageCategory.Common));

        this.WhenActivated((CompositeDisposable disposable) =>
        {
            // Clearing first stops repeated activations from stacking duplicate entries.
            WebViews.Clear();
            WebViews.AddRange(_webViewService?.GetOfType(WebViewType.DoorCamera).Select((WebView x) => x.Clone()) ?? Array.Empty<WebView>());
        });
    }

    #endregion

    #region Methods

    public override bool IsChanged()
    {
        if (!WebViews.SequenceEqual(_webViewService?.GetOfType(WebViewType.DoorCamera) ?? Array.Empty<WebView>()))
            return true;

        return base.IsChanged();
    }

    protected override Task DoAfterSave()
    {
        _webViewService.Update(WebViews.ToList(), WebViewType.DoorCamera);

        return base.DoAfterSave();
    }

    #endregion
}
