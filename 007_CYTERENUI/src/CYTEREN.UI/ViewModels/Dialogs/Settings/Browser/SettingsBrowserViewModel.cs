/*
 * Defines the Browser category of the settings dialog, with its title, description and icon. It
 * holds two sections: the URL list first, then the door cameras.
 */
using System;
using System.Collections.Generic;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Browser.Controls;
using CYTEREN.UI.Various;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Browser;

public class SettingsBrowserViewModel : SettingsCategoryViewModel
{
    #region Properties

    public override SettingsCategory Category => SettingsCategory.Browser;

    public override string Title => LocalizationResource.CommonBrowser;

    public override string? Description => LocalizationResource.SettingsBrowserDescription;

    public override Uri ImageUri => ImageManager.GetImageUri("browser.svg", ImageCategory.Common);

    #endregion

    #region Constructors

    public SettingsBrowserViewModel(SettingsViewModel settingsViewModel)
        : base(settingsViewModel, null)
    {
        // Both sections are built without a service argument, so each one resolves IWebViewService
        // through the Splat locator; the order of this list is the order the sections appear in.
        SettingSections = new List<SettingsSectionViewModel>
        {
            new SettingsBrowserUrlsViewModel(),
            new SettingsBrowserDoorCamerasViewModel(),
        };
    }

    #endregion
}
