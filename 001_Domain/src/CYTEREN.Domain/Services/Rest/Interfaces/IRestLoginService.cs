/*
 * Attempts a reconnect to the REST backend, reporting success as a bool, and fetches an auth token
 * string.
 */
namespace CYTEREN.Domain.Services.Rest.Interfaces;

public interface IRestLoginService
{
    Task<bool> TryReconnectAsync();
    Task<string> GetAuthTokenAsync();
}
