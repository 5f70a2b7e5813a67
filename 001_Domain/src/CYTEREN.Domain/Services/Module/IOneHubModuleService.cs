/*
 * Modules listed as a keyed change stream by module id, and switched on or off by id.
 */
using CYTEREN.Domain.Services.Module.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Module;

public interface IOneHubModuleService
{
    Task ActivateModuleAsync(string moduleId);
    IObservable<IChangeSet<OneHubModule, string>> Connect();
    Task DeactivateModuleAsync(string moduleId);
}
