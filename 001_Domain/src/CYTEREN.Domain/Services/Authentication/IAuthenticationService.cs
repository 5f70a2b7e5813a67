/*
 * Contract of login and logout. It reports the login outcome, the access token, the connection
 * time and host, and whether the password can be changed.
 */
using CYTEREN.Domain.Services.Authentication.Models;
using CYTEREN.Domain.Services.Connection;

namespace CYTEREN.Domain.Services.Authentication;

public interface IAuthenticationService
{
    string? AccessToken { get; }
    bool CanChangePassword { get; }
    DateTime ConnectionTimestamp { get; }
    string NetworkHost { get; }
    IObservable<ConnectionStateCode> RefreshedExpiredToken { get; }
    Task CancelOutstandingLoginAsync();
    Task ChangePasswordAsync();
    /// <summary>
    /// True when the credentials of an earlier successful login are cached.
    /// </summary>
    bool HasCachedOAuthToken();
    Task<ConnectionStatus> LoginAsync(ConnectionSettings connectionSettings, bool silentLogin, bool isAutomaticLogin);
    Task LogoutAsync(bool isManualLogout, bool clearCredentials);
}
