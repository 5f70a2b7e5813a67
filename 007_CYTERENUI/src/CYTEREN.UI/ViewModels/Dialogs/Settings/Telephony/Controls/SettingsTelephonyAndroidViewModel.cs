/*
 * Read-only settings section that shows the host, login id, web port and UCI port of the current
 * connection. The values are copied once from the connection service in the constructor, so they
 * do not follow later changes in the service.
 */
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using Splat;
using CYTEREN.UI.Various;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls;

public class SettingsTelephonyAndroidViewModel : SettingsSectionViewModel
{
    public override SettingsSection SettingsSection => SettingsSection.Android;
        
    public string NetworkHost { get; }
    public string LoginId { get; }
        
    public int WebPort { get; }
    public int UciPort { get; }

    public SettingsTelephonyAndroidViewModel(IUciConnectionService? uciConnectionService = null)
    {
        uciConnectionService ??= Locator.Current.GetService<IUciConnectionService>();
        Anchor = new AnchorViewModel("Android", ImageManager.GetImageUri("android.svg", ImageCategory.Settings));
        NetworkHost = uciConnectionService.NetworkHost;
        LoginId = uciConnectionService.LoginId;
        WebPort = uciConnectionService.WebPort;
        UciPort = uciConnectionService.UciPort;
    }
}
