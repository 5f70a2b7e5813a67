/*
 * Defines the telephony category of the settings dialog. It reports a fixed category, a localized
 * title and description and an image URI, and passes the owning settings view model to the base
 * class. Its constructor fills SettingSections with nine section view models, each created without
 * arguments.
 */
using System;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls;
using CYTEREN.UI.Various;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony;

public class SettingsTelephonyViewModel : SettingsCategoryViewModel
{
    public override SettingsCategory Category => SettingsCategory.Telephony;

    public override string Title => LocalizationResource.SettingsTelephonyTitle;

    public override string Description => LocalizationResource.SettingsTelephonyDescription;

    public override Uri ImageUri => ImageManager.GetImageUri("telephone.svg");

    public SettingsTelephonyViewModel(SettingsViewModel settingsViewModel) : base(settingsViewModel)
    {
        // The sections are stored in the order listed here. Each category object creates its own
        // new instances, so no section object is shared with another category.
        SettingSections =
        [
            new SettingsTelephonySoftPhoneViewModel(),
            new SettingsTelephonyNotificationsViewModel(),
            new SettingsTelephonyAudioViewModel(),
            new SettingsTelephonyKiNoiseFilteringViewModel(),
            new SettingsTelephonyRingtonesViewModel(),
            new SettingsTelephonySignalPhoneNumbersViewModel(),
            new SettingsTelephonyCallWaitingViewModel(),
            new SettingsTelephonyCallManagerViewModel(),
            new SettingsTelephonyBusyLightViewModel()
        ];
    }
}
