using CYTEREN.Domain.Services.Authentication;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.System;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Extras.Controls
{
    /// <summary>
    /// ViewModel for the Apple section in the Settings dialog.
    /// </summary>
    public class SettingsExtrasAppleViewModel : SettingsSectionViewModel
    {
        /// <inheritdoc />
        public override SettingsSection SettingsSection => SettingsSection.ExtrasApple;

        /// <summary>
        /// Gets the network host.
        /// </summary>
        public string NetworkHost { get; }

        /// <summary>
        /// Gets the XMPP login id.
        /// </summary>
        public string LoginId { get; }

        /// <summary>
        /// Gets the web port.
        /// </summary>
        public string WebPort { get; }

        /// <summary>
        /// Gets the UCI port.
        /// </summary>
        public int UciPort { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsExtrasAppleViewModel"/> class.
        /// </summary>
        /// <param name="authenticationService">An IAuthenticationService to use.</param>
        /// <param name="oneHubSystemService">An IOneHubSystemService to use.</param>
        /// <param name="oneHubChatService">An IChatService to use.</param>
        public SettingsExtrasAppleViewModel(
            IAuthenticationService? authenticationService = null,
            IOneHubSystemService? oneHubSystemService = null,
            IChatService? oneHubChatService = null)
        {
            // The parameters default to null, so each service is resolved here before any of its
            // members are read.
            authenticationService = ValidateUtils.EnsureService(authenticationService);
            oneHubSystemService = ValidateUtils.EnsureService(oneHubSystemService);
            oneHubChatService = ValidateUtils.EnsureService(oneHubChatService);

            this.Anchor = new AnchorViewModel("iOS", ImageManager.GetImageUri("ios.svg", ImageCategory.Settings));

            this.NetworkHost = authenticationService.NetworkHost;
            // Falls back to an empty string, so LoginId never holds null even when no chat user id
            // is available.
            this.LoginId = oneHubChatService?.OwnXmppUserId ?? string.Empty;
            // WebPort is text. It is empty when the service or its web server config is null,
            // rather than showing a port number.
            this.WebPort = oneHubSystemService?.WebServerConfig?.Port.ToString() ?? string.Empty;
            // This is a fixed value and is not read from any service.
            this.UciPort = 5222;
        }
    }
}
