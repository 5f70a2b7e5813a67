/*
 * Scope of a chat search, session or all; each member names a LocalizationResource key for
 * EnumLocalizationConverter.
 */
using CYTEREN.Localization;
using System.ComponentModel;

namespace CYTEREN.UI.Models.Chat
{
    [TypeConverter(typeof(EnumLocalizationConverter))]
    public enum ChatSearchMode
    {
        [EnumLocalization("EnumChatSearchModeSession", typeof(LocalizationResource))]
        Session,

        [EnumLocalization("EnumChatSearchModeAll", typeof(LocalizationResource))]
        All
    }
}
