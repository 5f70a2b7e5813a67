/*
 * Color themes, dark and light, each naming a LocalizationResource key for
 * EnumLocalizationConverter; Dark is value 0.
 */
using CYTEREN.Localization;
using System.ComponentModel;

namespace CYTEREN.UI.Models
{
    [TypeConverter(typeof(EnumLocalizationConverter))]
    public enum Theme
    {
        [EnumLocalization("EnumThemeDARK", typeof(LocalizationResource))]
        Dark,

        [EnumLocalization("EnumThemeLIGHT", typeof(LocalizationResource))]
        Light
    }
}
