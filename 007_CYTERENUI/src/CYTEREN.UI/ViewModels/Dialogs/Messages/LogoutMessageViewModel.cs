/*
 * Logout-confirmation dialog model at a fixed 650 width with automatic height, whose checkbox
 * value is read from and written to the shared settings object.
 */
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs.Base;

namespace CYTEREN.UI.ViewModels.Dialogs.Messages;

public class LogoutMessageViewModel : DialogViewModel
{
    public override DialogType DialogType => DialogType.Close;
    public override DialogProperties? DialogProperties => new()
    {
        Width = 650,
        AutoHeight = true
    };

    /// <summary>
    /// Has no backing field, so each get reads the current SettingsManager.Settings value.
    /// </summary>
    public bool SuppressLogoutMessage
    {
        get => SettingsManager.Settings.SuppressLogoutMessage;
        set => SettingsManager.Settings.SuppressLogoutMessage = value;
    }
}
