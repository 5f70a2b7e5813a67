namespace CYTEREN.Domain.Services.Connection;

/// <summary>
/// The state of a login and, when it failed, why.
/// </summary>
public class ConnectionStatus
{
    public ConnectionStatus(ConnectionState state, ConnectionStateCode? error = null)
    {
        State = state;
        Error = error;
    }

    public ConnectionStateCode? Error { get; }

    /// <summary>
    /// Whether the login is over without a connection: neither connected nor still connecting.
    /// </summary>
    public bool IsDisconnected => State is not (ConnectionState.Connected or ConnectionState.Connecting);

    public ConnectionState State { get; }
}
