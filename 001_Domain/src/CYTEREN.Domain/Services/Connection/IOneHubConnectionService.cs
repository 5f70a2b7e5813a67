using CYTEREN.Domain.Services.Connection.Models;

namespace CYTEREN.Domain.Services.Connection;

public interface IOneHubConnectionService
{
    IObservable<bool> LoginFormRequiredChanged { get; }
    IObservable<OneHubServicesConnectionStatus> ServicesConnectionStatusChanged { get; }
    bool ServicesConnected();
    void UpdateHasGrpcPermission(bool hasLoginPermission);
}
