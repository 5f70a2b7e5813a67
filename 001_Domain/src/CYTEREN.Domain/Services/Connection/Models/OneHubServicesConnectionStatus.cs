namespace CYTEREN.Domain.Services.Connection.Models;

/// <summary>
/// The state of the connection of the services to the server, for the login it belongs to.
/// </summary>
public class OneHubServicesConnectionStatus
{
    public OneHubServicesConnectionStatus(string connectionId, OneHubServiceConnectionState servicesConnectionState,
        ConnectionStateCode? errorCode = null)
    {
        ConnectionId = connectionId;
        ServicesConnectionState = servicesConnectionState;
        ErrorCode = errorCode;
    }

    public bool Connected => ServicesConnectionState is OneHubServiceConnectionState.RecvAuthenticated
        or OneHubServiceConnectionState.NotReconnecting;

    public string ConnectionId { get; }

    public bool Disconnected => !Connected;

    public ConnectionStateCode? ErrorCode { get; }

    public OneHubServiceConnectionState ServicesConnectionState { get; }
}
