/*
 * Call states from none through ringing and active to hangup, with values 0 to 3; each names a
 * LocalizationResource key read by EnumLocalizationConverter, and None is the default.
 */
using CYTEREN.Localization;
using System.ComponentModel;

namespace CYTEREN.UI.Services.WebViews.Models
{
    [TypeConverter(typeof(EnumLocalizationConverter))]
    public enum WebViewCallState
    {
        [EnumLocalization("EnumWebViewCallStateNONE", typeof(LocalizationResource))]
        None,

        [EnumLocalization("EnumWebViewCallStateRINGING", typeof(LocalizationResource))]
        Ringing,

        [EnumLocalization("EnumWebViewCallStateACTIVE", typeof(LocalizationResource))]
        Active,

        [EnumLocalization("EnumWebViewCallStateHANGUP", typeof(LocalizationResource))]
        Hangup
    }
}
