namespace CYTEREN.Domain.Services.Call.Models;

public enum OneHubForwardType
{
}
