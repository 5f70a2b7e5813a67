/*
 * Contract for setting one key and value of call data on a UCI call.
 */
namespace CYTEREN.Domain.Services.Call;

public interface IOneHubCallService
{
    Task SetCallDataAsync(string uciCallId, string key, string value);
}
