namespace CYTEREN.Domain.Services.Call.Phone.Models;

/// <summary>
/// Where a phone number comes from; the converter cleans it up accordingly.
/// Numbers from lists, the address book and calls carry no public access prefix; numbers typed or pasted by the user may;
/// numbers of unknown source are taken as they are.
/// </summary>
public enum PhoneNumberSource
{
    /// <summary>
    /// ExternalNumberContainsPublicAccessPrefix lists the prefix-free members; any member it does
    /// not list, a newly added one included, is treated as possibly carrying the public access
    /// prefix.
    /// </summary>
    IsFromUnknownSource,
    IsUserInput,
    IsFromAddressbook,
    IsFromCRM,
    IsFromOffice,
    IsFromTapi,
    IsUciCallList,
    IsUciCallerId,
    None,
    NONE,
    Unknown,
    AddressBook,
    AddressBookSearch,
    Contact,
    ContactList,
    OneHubPhoneBook,
    Journal,
    ReturnCall,
    Call,
    Peer,
    User,
    Internal,
    CallerId,
    ConnectedTo,
    DialIn,
    Manual,
    Raw,
    Custom,
    Alternative,
    OperatingField,
    OneHubDirectDial,
    ChatContent,
    Hotkey
}
