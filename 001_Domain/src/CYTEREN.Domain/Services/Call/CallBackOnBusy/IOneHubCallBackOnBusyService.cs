/*
 * Marker contract for the call-back-on-busy service; it declares no members.
 */
namespace CYTEREN.Domain.Services.Call.CallBackOnBusy;

public interface IOneHubCallBackOnBusyService
{
}
