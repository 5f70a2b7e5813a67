/*
 * Exposes the monitor list as a DynamicData change-set stream of voice list entries, the same
 * entry type as voicemails, filled by filter, cleared, or pruned by id.
 */
using DynamicData;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;

namespace CYTEREN.Domain.Services.Various.Proxies.Interfaces;

public interface IMonitorListService : IDisposable
{
    IObservable<IChangeSet<UciVoiceListEntry>> Connect();
    void Load(MonitorListFilter listFilter, bool reload);
    void Clear();
    Task DeleteEntryAsync(string monitorId);
}
