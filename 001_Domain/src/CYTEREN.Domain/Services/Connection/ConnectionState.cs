/*
 * ConnectionStatus treats every state but Connected and Connecting as disconnected.
 */
namespace CYTEREN.Domain.Services.Connection;

public enum ConnectionState
{
    Connected,
    Connecting,
    Disconnected,
    Inactive,
    Unknown
}
