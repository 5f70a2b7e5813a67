/*
 * Represents the chat-notifications section of the settings dialog, with two flags that apply to
 * new chat messages. Each activation reloads both flags from SettingsManager.Settings. IsChanged
 * compares the flags against those stored values, and SaveAsync copies them back before handing
 * over to the base save. Anchor supplies the section's caption and bell icon.
 */
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Chat.Controls;

public class SettingsChatNotificationsViewModel : SettingsSectionViewModel
{
    #region member

    public override SettingsSection SettingsSection => SettingsSection.ChatNotifications;

    private bool _showNotificationOnNewChatMessage;

    public bool ShowNotificationOnNewChatMessage
    {
        get => _showNotificationOnNewChatMessage;
        // RaiseAndSetIfChanged assigns the field and raises a property-change notification only
        // when the new value differs from the current one.
        set => this.RaiseAndSetIfChanged(ref _showNotificationOnNewChatMessage, value);
    }

    private bool _playSoundOnNewChatMessage;

    public bool PlaySoundOnNewChatMessage
    {
        get => _playSoundOnNewChatMessage;
        set => this.RaiseAndSetIfChanged(ref _playSoundOnNewChatMessage, value);
    }

    #endregion member

    #region lifecycle

    public SettingsChatNotificationsViewModel()
    {
        Anchor = new AnchorViewModel(LocalizationResource.CommonNotifications,
                                     ImageManager.GetImageUri("bell.svg", ImageCategory.Common));

        // Because the flags are loaded on activation rather than once in the constructor, any
        // unsaved edits are replaced by the stored values each time the section is activated
        // again.
        this.WhenActivated((CompositeDisposable disposable) =>
                           {
                               ShowNotificationOnNewChatMessage = SettingsManager.Settings.ShowNotificationOnNewChatMessage;
                               PlaySoundOnNewChatMessage = SettingsManager.Settings.PlaySoundOnNewChatMessage;
                           });
    }

    #endregion lifecycle

    #region public

    public override bool IsChanged()
    {
        // Returns true at the first flag that differs from the stored setting; the base check
        // decides only when both flags match.
        if (ShowNotificationOnNewChatMessage != SettingsManager.Settings.ShowNotificationOnNewChatMessage)
        {
            return true;
        }
        if (PlaySoundOnNewChatMessage != SettingsManager.Settings.PlaySoundOnNewChatMessage)
        {
            return true;
        }

        return base.IsChanged();
    }

    public override async Task<bool> SaveAsync()
    {
        // Both values are written into the shared settings object before base.SaveAsync runs.
        SettingsManager.Settings.ShowNotificationOnNewChatMessage = ShowNotificationOnNewChatMessage;
        SettingsManager.Settings.PlaySoundOnNewChatMessage = PlaySoundOnNewChatMessage;

        return await base.SaveAsync();
    }

    #endregion public
}
