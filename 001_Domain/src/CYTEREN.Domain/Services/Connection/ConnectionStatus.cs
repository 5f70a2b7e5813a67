namespace CYTEREN.Domain.Services.Connection;

public class ConnectionStatus
{
    public ConnectionStateCode? Error { get; set; }
    public bool IsDisconnected { get; set; }
    public ConnectionState State { get; set; }
}
