namespace CYTEREN.Domain.Services.Call;

public interface IOneHubCallService
{
    Task SetCallDataAsync(string uciCallId, string value, string value2);
}
