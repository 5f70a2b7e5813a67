/*
 * Holds the chat presence section of the settings dialog. It covers the messages used for the
 * automatic away, meeting and offline states, the triggers for going away automatically, and the
 * IM-provider flag. On activation, every editable field is copied from SettingsManager.Settings,
 * and CanSupportOfficeContactCards is computed from the process architecture. IsChanged compares
 * the eight editable values with the stored ones, and SaveAsync writes them back before the base
 * save. DoAfterSave then asks the status service to update the idle time before the base follow-up
 * runs.
 */
using System.Reactive.Disposables;
using System.Threading.Tasks;
using ReactiveUI;
using Splat;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Services.Status;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.Utils;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Chat.Controls;

public class SettingsChatStatusViewModel : SettingsSectionViewModel
{
    /// <summary>
    /// In this class the status service is used only in DoAfterSave.
    /// </summary>
    private readonly IStatusService _statusService;

    #region member

    public override SettingsSection SettingsSection => SettingsSection.ChatStatus;

    public string AutoAwayMessage { get; set; }

    public string AutoPresenceOutlookMeetingMessage { get; set; }
    public string AutoPresenceOfflineMessage { get; set; }

    public bool AutoAwayIdle { get; set; }

    public bool AutoAwayScreenSaver { get; set; }

    public bool AutoAwayComputerLocked { get; set; }

    public bool AutoAwayOutlookMeeting { get; set; }

    public bool IsImProviderActivated { get; set; }

    /// <summary>
    /// This value is computed rather than stored, so IsChanged and SaveAsync leave it out.
    /// </summary>
    public bool CanSupportOfficeContactCards { get; private set; }
    #endregion member

    #region lifecycle

    public SettingsChatStatusViewModel(IStatusService? statusService = null)
    {
        // When no service is passed, it is resolved from Locator.Current.
        _statusService = statusService ?? Locator.Current.GetService<IStatusService>()!;

        Anchor = new AnchorViewModel(LocalizationResource.CommonStatus,
                                     ImageManager.GetImageUri("chat_status_away.svg", ImageCategory.Chat));

        this.WhenActivated((CompositeDisposable disposable) =>
                           {
                               AutoAwayMessage = SettingsManager.Settings.AutoAwayMessage;

                               AutoPresenceOutlookMeetingMessage = SettingsManager.Settings.AutoPresenceOutlookMeetingMessage;

                               AutoPresenceOfflineMessage = SettingsManager.Settings.AutoPresenceOfflineMessage;

                               AutoAwayIdle = SettingsManager.Settings.AutoAwayIdle;

                               AutoAwayScreenSaver = SettingsManager.Settings.AutoAwayScreenSaver;

                               AutoAwayComputerLocked = SettingsManager.Settings.AutoAwayComputerLocked;

                               AutoAwayOutlookMeeting = SettingsManager.Settings.AutoAwayOutlookMeeting;

                               IsImProviderActivated = SettingsManager.Settings.IsImProviderActivated;

                               // Set to false when the process runs as Arm64 and true otherwise;
                               // it is recomputed on every activation.
                               CanSupportOfficeContactCards = !ProcessUtils.IsArm64();
                           });
    }

    #endregion lifecycle

    #region public

    /// <summary>
    /// Compares the eight editable properties in order and returns true at the first difference;
    /// for example, changing only AutoAwayIdle returns true at that check without reaching the
    /// later ones. The base check decides only when all eight match.
    /// </summary>
    public override bool IsChanged()
    {
        if (AutoAwayMessage != SettingsManager.Settings.AutoAwayMessage)
        {
            return true;
        }

        if (AutoPresenceOutlookMeetingMessage != SettingsManager.Settings.AutoPresenceOutlookMeetingMessage)
        {
            return true;
        }

        if (AutoPresenceOfflineMessage != SettingsManager.Settings.AutoPresenceOfflineMessage)
        {
            return true;
        }

        if (AutoAwayIdle != SettingsManager.Settings.AutoAwayIdle)
        {
            return true;
        }

        if (AutoAwayScreenSaver != SettingsManager.Settings.AutoAwayScreenSaver)
        {
            return true;
        }

        if (AutoAwayComputerLocked != SettingsManager.Settings.AutoAwayComputerLocked)
        {
            return true;
        }

        if (AutoAwayOutlookMeeting != SettingsManager.Settings.AutoAwayOutlookMeeting)
        {
            return true;
        }

        if (IsImProviderActivated != SettingsManager.Settings.IsImProviderActivated)
        {
            return true;
        }

        return base.IsChanged();
    }

    public override async Task<bool> SaveAsync()
    {
        // All eight values are copied into the shared settings object before base.SaveAsync runs.
        SettingsManager.Settings.AutoAwayMessage = AutoAwayMessage;
        SettingsManager.Settings.AutoPresenceOutlookMeetingMessage = AutoPresenceOutlookMeetingMessage;
        SettingsManager.Settings.AutoPresenceOfflineMessage = AutoPresenceOfflineMessage;
        SettingsManager.Settings.AutoAwayIdle = AutoAwayIdle;
        SettingsManager.Settings.AutoAwayScreenSaver = AutoAwayScreenSaver;
        SettingsManager.Settings.AutoAwayComputerLocked = AutoAwayComputerLocked;
        SettingsManager.Settings.AutoAwayOutlookMeeting = AutoAwayOutlookMeeting;
        SettingsManager.Settings.IsImProviderActivated = IsImProviderActivated;

        return await base.SaveAsync();
    }

    /// <summary>
    /// Calls UpdateIdleTime on the status service first, then continues with the base DoAfterSave.
    /// </summary>
    protected override Task DoAfterSave()
    {
        _statusService.UpdateIdleTime();

        return base.DoAfterSave();
    }
    #endregion public
}
