// Stand-in for the contact interface of SolvaRia.IMProvider, the maker's Office instant-messaging provider.
using SolvaRia.IMProvider.Models;

namespace SolvaRia.IMProvider.Interfaces;

public interface IUcOfficeUser
{
    string Id { get; }
    string Name { get; }
    string Email { get; }
    string JabberId { get; }
    string Phone { get; }
    string Phone2 { get; }
    string HomePhone { get; }
    string MobilePhone { get; }
    string InternalPhone { get; }
    ChatAvailability ChatAvailability { get; }
    string ChatPresenceMessage { get; }
    TelephonyAvailability TelephonyAvailability { get; }
    bool DoNotDisturb { get; }
}
