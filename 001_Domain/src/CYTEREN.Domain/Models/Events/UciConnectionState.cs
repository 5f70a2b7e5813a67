/*
 * Login states of the UCI connection. LoggedOut is zero, so it is the default value.
 */
namespace CYTEREN.Domain.Models.Events
{
    public enum UciConnectionState
    {
        ConnectionStateLoggedOut,
        ConnectionStateConnecting,
        ConnectionStateLoggedIn,
        ConnectionStateFailed,
        ConnectionStateFailedAuthentication
    }
}
