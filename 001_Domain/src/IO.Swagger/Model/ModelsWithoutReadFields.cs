using System.Runtime.Serialization;

namespace IO.Swagger.Model
{
    // The models whose fields no caller of the client reads: they exist so that the signatures that name them compile.

    // Returned by the operations the client calls
    /// <summary>Account</summary>
    [DataContract] public partial class Account { }

    /// <summary>ConferenceConfiguration</summary>
    [DataContract] public partial class ConferenceConfiguration { }

    // Carried by EditFunctionKey
    /// <summary>EditFunctionKeyDnd</summary>
    [DataContract] public partial class EditFunctionKeyDnd { }

    /// <summary>EditFunctionKeyDtmf</summary>
    [DataContract] public partial class EditFunctionKeyDtmf { }

    /// <summary>EditFunctionKeyForwardCall</summary>
    [DataContract] public partial class EditFunctionKeyForwardCall { }

    /// <summary>EditFunctionKeyForwardNumberUnconditional</summary>
    [DataContract] public partial class EditFunctionKeyForwardNumberUnconditional { }

    /// <summary>EditFunctionKeyForwardToTarget</summary>
    [DataContract] public partial class EditFunctionKeyForwardToTarget { }

    /// <summary>EditFunctionKeyGenericUrl</summary>
    [DataContract] public partial class EditFunctionKeyGenericUrl { }

    /// <summary>EditFunctionKeyGroupLogin</summary>
    [DataContract] public partial class EditFunctionKeyGroupLogin { }

    /// <summary>EditFunctionKeyModuleActivation</summary>
    [DataContract] public partial class EditFunctionKeyModuleActivation { }

    /// <summary>EditFunctionKeyParkAndOrbit</summary>
    [DataContract] public partial class EditFunctionKeyParkAndOrbit { }

    /// <summary>EditFunctionKeyPhoneContact</summary>
    [DataContract] public partial class EditFunctionKeyPhoneContact { }

    /// <summary>EditFunctionKeyQuickDial</summary>
    [DataContract] public partial class EditFunctionKeyQuickDial { }

    /// <summary>EditFunctionKeySeperator</summary>
    [DataContract] public partial class EditFunctionKeySeperator { }

    /// <summary>EditFunctionKeySignalNumber</summary>
    [DataContract] public partial class EditFunctionKeySignalNumber { }

    // Carried by LicenseInformationRest
    /// <summary>UpdateOptionRest</summary>
    [DataContract] public partial class UpdateOptionRest { }

    // Named by the API interfaces (IUsersApi, IConferencesApi, ICallServicesApi, IServerWebServerApi, IGroupsApi, IIFMCApi, ILicensesApi, IPermissionsApi)
    /// <summary>CallService</summary>
    [DataContract] public partial class CallService { }

    /// <summary>ConferenceConfigurationTexts</summary>
    [DataContract] public partial class ConferenceConfigurationTexts { }

    /// <summary>FmcPhone</summary>
    [DataContract] public partial class FmcPhone { }

    /// <summary>Group</summary>
    [DataContract] public partial class Group { }

    /// <summary>GroupListItem</summary>
    [DataContract] public partial class GroupListItem { }

    /// <summary>HttpServiceInformationRest</summary>
    [DataContract] public partial class HttpServiceInformationRest { }

    /// <summary>HttpsServiceInformationRest</summary>
    [DataContract] public partial class HttpsServiceInformationRest { }

    /// <summary>LicenseAssignmentRest</summary>
    [DataContract] public partial class LicenseAssignmentRest { }

    /// <summary>NumberForPhoneAssignment</summary>
    [DataContract] public partial class NumberForPhoneAssignment { }

    /// <summary>PermissionInfo</summary>
    [DataContract] public partial class PermissionInfo { }

    /// <summary>PhoneAssignment</summary>
    [DataContract] public partial class PhoneAssignment { }

    /// <summary>PhoneConfig</summary>
    [DataContract] public partial class PhoneConfig { }

    /// <summary>PushChatNotificationSetting</summary>
    [DataContract] public partial class PushChatNotificationSetting { }
}
