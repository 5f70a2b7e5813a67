/*
 * Login states of the REST connection. Undefined is zero, so it is the default value.
 */
namespace CYTEREN.Domain.Models.Events
{
    public enum RestConnectionState
    {
        RestConnectionStateUndefined,
        RestConnectionStateLoggedOut,
        RestConnectionStateLoggedIn,
        RestConnectionStateFailed
    }
}
