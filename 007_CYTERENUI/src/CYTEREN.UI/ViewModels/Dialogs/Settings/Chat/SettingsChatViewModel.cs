/*
 * Defines the chat category of the settings dialog, supplying its title, description and icon. The
 * category is built from three sections: notifications, received files and status. Each section is
 * created with its parameterless or defaulted constructor, so the sections that need services
 * resolve them from Splat's Locator.
 */
using System;
using System.Collections.Generic;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Chat.Controls;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Chat;

public class SettingsChatViewModel : SettingsCategoryViewModel
{
    #region member

    public override SettingsCategory Category => SettingsCategory.Chat;

    public override string Title => LocalizationResource.CommonChat;

    public override string Description => LocalizationResource.SettingsChatDescription;

    public override Uri? ImageUri => ImageManager.GetImageUri("chat.svg", ImageCategory.Chat);

    #endregion member

    #region lifecycle

    public SettingsChatViewModel(SettingsViewModel settingsViewModel)
        : base(settingsViewModel)
    {
        // The list order fixes the order of the sections within the category, and each category
        // instance creates its own section instances.
        SettingSections = new List<SettingsSectionViewModel>
        {
            new SettingsChatNotificationsViewModel(),
            new SettingsChatReceiveFilesViewModel(),
            new SettingsChatStatusViewModel()
        };
    }

    #endregion lifecycle
}
