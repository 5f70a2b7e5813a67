/*
 * Exposes the fax list as one DynamicData change-set stream filled by Load with a filter; single
 * entries are deleted, or moved to another UCI fax folder, by fax id.
 */
using DynamicData;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;
using CYTEREN.Domain.Services.Fax.Models;

namespace CYTEREN.Domain.Services.Various.Proxies.Interfaces;

public interface IFaxListService : IDisposable
{
    IObservable<IChangeSet<UciFaxListEntry>> Connect();
    void Load(FaxListFilter listFilter, bool reload);
    Task DeleteEntryAsync(string faxId);
    Task MoveEntryAsync(string faxId, UciFaxFolder uciFaxFolder);
}
