/*
 * Telephony states of a user or group, as their presence shows them.
 */
namespace CYTEREN.Domain.Services.Presence.Models;

public enum OneHubTelephonyState
{
    Available,
    Break,
    Busy,
    Dialing,
    Established,
    NotAvailable,
    Ready,
    Ringing,
    Talking,
    Unavailable,
    WaitingForExternal
}
