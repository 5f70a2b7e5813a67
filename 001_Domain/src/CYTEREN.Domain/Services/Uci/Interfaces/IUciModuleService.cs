/*
 * Streams modules as change sets and tries to activate or deactivate one by id, reporting success
 * as a bool.
 */
using DynamicData;
using CYTEREN.Domain.Models.Uci.Module;

namespace CYTEREN.Domain.Services.Uci.Interfaces;

public interface IUciModuleService
{
	IObservable<bool> IsConnected { get; }
	IObservable<IChangeSet<UciModule>> Connect();
	Task<bool> TrySetModuleState(string moduleId, bool isActive);
}
