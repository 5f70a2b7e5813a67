/*
 * Builds the read-only Android section of the Extras settings, which shows connection details
 * taken from three services: the network host, the user's own chat user id as the login, the web
 * server port and a fixed port. Each service is first passed through ValidateUtils.EnsureService.
 * All values are read once in the constructor and are not updated afterwards.
 */
namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Extras.Controls;

using Models.Dialogs.Settings;
using CYTEREN.Domain.Services.Authentication;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.System;
using CYTEREN.Domain.Utils;
using Splat;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;

public class SettingsExtrasAndroidViewModel : SettingsSectionViewModel 
{
    #region Properties 

    /// <inheritdoc />
    public override SettingsSection SettingsSection => SettingsSection.ExtrasAndroid;
      
    public string NetworkHost { get; }

    public string? LoginId { get; }
    
    public string WebPort { get; }

    public int UciPort { get; }

    #endregion

    #region Lifecycle 

    public SettingsExtrasAndroidViewModel(
        IAuthenticationService? authenticationService = null,
        IOneHubSystemService? oneHubSystemService = null,
        IChatService? oneHubChatService = null
        ) 
    {
        #region Services 

        authenticationService = ValidateUtils.EnsureService(authenticationService);

        oneHubSystemService = ValidateUtils.EnsureService(oneHubSystemService);

        oneHubChatService = ValidateUtils.EnsureService(oneHubChatService);

        #endregion 
        
        #region Anchors
        
        Anchor = new AnchorViewModel("Android", ImageManager.GetImageUri("android.svg", ImageCategory.Settings));

        #endregion 
        
        #region Fields 

        NetworkHost = authenticationService!.NetworkHost;
        
        // LoginId is read with a null-conditional, so it stays null when the chat service or its
        // user id is null.
        LoginId = oneHubChatService?.OwnXmppUserId;  
       
        // A missing WebServerConfig yields an empty string rather than a port; a port of 8443
        // becomes "8443".
        WebPort = oneHubSystemService!.WebServerConfig?.Port.ToString() ?? string.Empty;
        
        // UciPort is a fixed value, not read from any service.
        UciPort = 5222;
        
        #endregion
    }

    #endregion 
}
