/*
 * Exposes the call list as two DynamicData change-set streams of the same entry type, a general
 * one and a redials one; Load fills them by filter and entries are deleted by call id.
 */
using DynamicData;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;
using CYTEREN.Domain.Services.Journal.Models;

namespace CYTEREN.Domain.Services.Various.Proxies.Interfaces;

public interface ICallListService : IDisposable
{
    IObservable<IChangeSet<UciCallListEntry>> Connect();
    IObservable<IChangeSet<UciCallListEntry>> ConnectRedials();
    void Load(CallListFilter listFilter, bool reload);
    Task DeleteEntryAsync(string callId);
}
