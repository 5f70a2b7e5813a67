// Stand-in for the models of SolvaRia.IMProvider, the maker's Office instant-messaging provider
// (how a contact's presence is handed to Office).
using SolvaRia.IMProvider.Interfaces;

namespace SolvaRia.IMProvider.Models;

public enum ChatAvailability
{
    Available,
    Away,
    DoNotDisturb,
    Unavailable,
}

public enum TelephonyAvailability
{
    Available,
    Busy,
    Unavailable,
}

/// <summary>What Office searches a contact by: its Jabber id or its phone number.</summary>
public enum SearchType
{
    JID,
    PhoneNumber,
}

public class UcOfficeUser : IUcOfficeUser
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    public string JabberId { get; set; }
    public string Phone { get; set; }
    public string Phone2 { get; set; }
    public string HomePhone { get; set; }
    public string MobilePhone { get; set; }
    public string InternalPhone { get; set; }
    public ChatAvailability ChatAvailability { get; set; }
    public string ChatPresenceMessage { get; set; }
    public TelephonyAvailability TelephonyAvailability { get; set; }
    public bool DoNotDisturb { get; set; }
}
