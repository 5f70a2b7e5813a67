/*
 * Streams FMC phones as DynamicData change sets and loads, saves or deletes them; the load takes
 * an ignoreConnectedObserver flag and may return null.
 */
using DynamicData;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Events.Interfaces;

namespace CYTEREN.Domain.Services.Uci.Interfaces;

public interface IUciFmcPhoneService : IEventReceiver
{
    IObservable<IChangeSet<UciFmcPhone>> Connect();
    Task<List<UciFmcPhone>?> GetFmcPhonesAsync(bool ignoreConnectedObserver);
    Task SaveFmcPhoneAsync(UciFmcPhone uciFmcPhone);
    Task DeleteFmcPhoneAsync(UciFmcPhone uciFmcPhone);
}
