/*
 * Call direction for web views, incoming, outgoing or both; each member names a
 * LocalizationResource key for EnumLocalizationConverter.
 */
using CYTEREN.Localization;
using System.ComponentModel;

namespace CYTEREN.UI.Services.WebViews.Models
{
    [TypeConverter(typeof(EnumLocalizationConverter))]
    public enum WebViewCallDirection
    {
        [EnumLocalization("EnumWebViewCallDirectionINCOMING", typeof(LocalizationResource))]
        Incoming,

        [EnumLocalization("EnumWebViewCallDirectionOUTGOING", typeof(LocalizationResource))]
        Outgoing,

        [EnumLocalization("EnumWebViewCallDirectionBOTH", typeof(LocalizationResource))]
        Both
    }
}
