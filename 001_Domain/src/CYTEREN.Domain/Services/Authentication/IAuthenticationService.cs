using System.Reactive;
using CYTEREN.Domain.Services.Authentication.Models;
using CYTEREN.Domain.Services.Connection;

namespace CYTEREN.Domain.Services.Authentication;

public interface IAuthenticationService
{
    string? AccessToken { get; }
    bool CanChangePassword { get; }
    DateTime ConnectionTimestamp { get; }
    string NetworkHost { get; }
    IObservable<Unit> RefreshedExpiredToken { get; }
    Task CancelOutstandingLoginAsync();
    Task ChangePasswordAsync();
    bool HasCachedOAuthToken();
    Task<ConnectionStatus> LoginAsync(ConnectionSettings connectionSettings, bool enabled, bool enabled2);
    Task LogoutAsync(bool enabled, bool enabled2);
}
