/*
 * Read-only settings section that shows iOS connection details. The constructor copies the network
 * host, login id, web port and UCI port once from the connection service. That service is resolved
 * from the Splat locator when none is passed in. The values are not refreshed afterwards.
 */
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.WCF;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using Splat;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls
{
    /// <summary>
    /// server definition for ios
    /// </summary>
    public class SettingsTelephonyIOSViewModel : SettingsSectionViewModel
    {
        #region Init

        public override SettingsSection SettingsSection => SettingsSection.IOS;

        public string NetworkHost { get; }

        public string LoginId { get; }

        public int WebPort { get; }

        public int UciPort { get; }

        #endregion

        public SettingsTelephonyIOSViewModel(IUciConnectionService? uciConnectionService = null)
        {
            uciConnectionService = uciConnectionService ?? Locator.Current.GetService<IUciConnectionService>();

            // The anchor label is a fixed string rather than a localized resource.
            Anchor = new("iOS", ImageManager.GetImageUri("ios.svg", ImageCategory.Settings));
            NetworkHost = uciConnectionService.NetworkHost;
            LoginId = uciConnectionService.LoginId;
            WebPort = uciConnectionService.WebPort;
            UciPort = uciConnectionService.UciPort;
        }
    }
}
