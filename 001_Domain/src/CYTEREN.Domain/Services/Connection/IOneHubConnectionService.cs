/*
 * Reports services connection status changes and codes that call for the login form. A status
 * counts as connected on RecvAuthenticated or NotReconnecting.
 */
using CYTEREN.Domain.Services.Connection.Models;

namespace CYTEREN.Domain.Services.Connection;

public interface IOneHubConnectionService
{
    IObservable<ConnectionStateCode> LoginFormRequiredChanged { get; }
    IObservable<OneHubServicesConnectionStatus> ServicesConnectionStatusChanged { get; }
    bool ServicesConnected();
    void UpdateHasGrpcPermission(bool hasLoginPermission);
}
