/*
 * Groups into which attachable items are sorted: telephony, chat, conferences, web views and
 * add-ins. Each member names a LocalizationResource key read through EnumLocalizationConverter,
 * and values run from 0 for Telephony to 4 for AddIns.
 */
using CYTEREN.Localization;
using System.ComponentModel;


namespace CYTEREN.UI.Models.Workspace
{
    [TypeConverter(typeof(EnumLocalizationConverter))]
    public enum AttachableGroup
    {
        [EnumLocalization("EnumAttachableGroupTelephony", typeof(LocalizationResource))]
        Telephony,

        [EnumLocalization("EnumAttachableGroupChat", typeof(LocalizationResource))]
        Chat,

        [EnumLocalization("EnumAttachableGroupConferences", typeof(LocalizationResource))]
        Conferences,

        [EnumLocalization("EnumAttachableGroupWebView", typeof(LocalizationResource))]
        WebView,

        [EnumLocalization("EnumAttachableGroupAddIns", typeof(LocalizationResource))]
        AddIns
    }
}
