/*
 * Only RecvAuthenticated and NotReconnecting count as connected; the rest mean disconnected.
 */
namespace CYTEREN.Domain.Services.Connection.Models;

public enum OneHubServiceConnectionState
{
    DisconnectedOrReconnectFailed,
    NotReconnecting,
    RecvAuthenticated,
    RecvUnauthenticated
}
