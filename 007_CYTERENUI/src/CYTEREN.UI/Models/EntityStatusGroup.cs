/*
 * Groups of entities that have a status, such as users, groups, address-book entries, chats and
 * contacts.
 */
using CYTEREN.Localization;
using System.ComponentModel;

namespace CYTEREN.UI.Models
{
    [TypeConverter(typeof(EnumLocalizationConverter))]
    public enum EntityStatusGroup
    {
        [EnumLocalization("EnumEntityStatusGroupUser", typeof(LocalizationResource))]
        User,

        [EnumLocalization("EnumEntityStatusGroup", typeof(LocalizationResource))]
        Group,

        [EnumLocalization("EnumEntityStatusGroupAddressBook", typeof(LocalizationResource))]
        AddressBook,

        [EnumLocalization("EnumEntityStatusGroupOutlook", typeof(LocalizationResource))]
        Outlook,
        /// <summary>
        /// From here on the members carry no EnumLocalization attribute, unlike the four members
        /// above.
        /// </summary>
        MultiuserChatPersistent,
        MultiuserChat,
        Other,
        None,
        Contact,
        PinnedContact,
        ExternalContact
    }
}
