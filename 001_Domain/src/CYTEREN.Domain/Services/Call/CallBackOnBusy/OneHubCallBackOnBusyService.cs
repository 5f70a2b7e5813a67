namespace CYTEREN.Domain.Services.Call.CallBackOnBusy;

/// <summary>Callbacks on busy of the own user; offering, requesting and giving them up go through the phone service.</summary>
public class OneHubCallBackOnBusyService : IOneHubCallBackOnBusyService
{
}
