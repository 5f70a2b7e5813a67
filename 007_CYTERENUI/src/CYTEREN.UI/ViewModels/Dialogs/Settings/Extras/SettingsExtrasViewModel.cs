/*
 * Defines the Extras category of the settings dialog, with a fixed localized title and
 * description, an icon, and three sections (Microsoft, Apple, Android) handed to the base class's
 * SettingSections.
 */
namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Extras;

using System;
using Microsoft.Win32;
using Models.Dialogs.Settings;
using Various;
using Base;
using Controls;
using Domain.Services.Authentication;
using Domain.Services.Chat;
using Domain.Services.System;
using Localization;
using Services.Dialogs;
using Splat;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Various;

public class SettingsExtrasViewModel : SettingsCategoryViewModel
{
    #region Properties 
    
    /// <inheritdoc />
    public override SettingsCategory Category => SettingsCategory.Extras;

    /// <inheritdoc />
    public override string Title => LocalizationResource.SettingsExtrasTitle;

    /// <inheritdoc />
    public override string Description => LocalizationResource.SettingsExtrasDescription;

    /// <inheritdoc />
    public override Uri ImageUri => ImageManager.GetImageUri("extras.svg", ImageCategory.Settings);

    #endregion

    #region Lifecycle

    /// <summary>
    /// Each section is built with its parameterless constructor, so it resolves its own services;
    /// the Android section reads its displayed values right here, so they reflect the state at the
    /// time this category is created.
    /// </summary>
    public SettingsExtrasViewModel(
        SettingsViewModel settingsViewModel, 
        IDialogService? dialogService = null) 
        : base(settingsViewModel, dialogService)
    {
        // Init setting sections
        SettingSections =
        [
            new SettingsExtrasMicrosoftViewModel(),
            new SettingsExtrasAppleViewModel(),
            new SettingsExtrasAndroidViewModel()
        ];
    }

    #endregion
}
