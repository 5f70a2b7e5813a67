/*
 * Lists the actions offered on a call group; each member carries an EnumLocalization attribute
 * naming a LocalizationResource key, and the type declares EnumLocalizationConverter as its
 * TypeConverter.
 */
using CYTEREN.Localization;
using System.ComponentModel;

namespace CYTEREN.UI.Models.Calls
{
    /// <summary>
    /// Members take implicit values in declaration order, Conference = 0 through Ccbs = 9, so
    /// inserting or reordering a member renumbers every member after it.
    /// </summary>
    [TypeConverter(typeof(EnumLocalizationConverter))]
    public enum CallGroupActionType
    {
        [EnumLocalization("EnumCallGroupActionTypeConference", typeof(LocalizationResource))]
        Conference,

        [EnumLocalization("EnumCallGroupActionTypeAi", typeof(LocalizationResource))]
        Ai,

        [EnumLocalization("EnumCallGroupActionTypeForward", typeof(LocalizationResource))]
        Forward,

        [EnumLocalization("EnumCallGroupActionTypeHold", typeof(LocalizationResource))]
        Hold,

        [EnumLocalization("EnumCallGroupActionTypeExtras", typeof(LocalizationResource))]
        Extras,

        [EnumLocalization("EnumCallGroupActionTypeVoicemail", typeof(LocalizationResource))]
        Voicemail,

        [EnumLocalization("EnumCallGroupActionTypeTransferConsult", typeof(LocalizationResource))]
        TransferConsult,

        [EnumLocalization("EnumCallGroupActionTypeConferenceConsult", typeof(LocalizationResource))]
        ConferenceConsult,

        [EnumLocalization("EnumCallGroupActionTypeAddConferenceConsult", typeof(LocalizationResource))]
        AddConferenceConsult,

        [EnumLocalization("EnumCallGroupActionTypeCcbs", typeof(LocalizationResource))]
        Ccbs
    }
}
