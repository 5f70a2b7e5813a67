using CYTEREN.Domain.Services.Common.Utils;
using CYTEREN.Domain.Services.Connection;

namespace CYTEREN.Domain.Services.Connection.Models;

public class OneHubServicesConnectionStatus
{
    public bool Connected { get; set; }
    public string ConnectionId { get; set; }
    public bool Disconnected { get; set; }
    public ConnectionStateCode? ErrorCode { get; set; }
    public OneHubServiceConnectionState ServicesConnectionState { get; set; }
}
