using CYTEREN.Domain.Services.Module.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Module;

public interface IOneHubModuleService
{
    Task ActivateModuleAsync(string value);
    IObservable<IChangeSet<OneHubModule, string>> Connect();
    Task DeactivateModuleAsync(string value);
}
