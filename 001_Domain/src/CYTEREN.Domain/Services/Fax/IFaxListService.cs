/*
 * Contract for a fax list: current entries, their change stream, loading by filter, and deleting
 * or moving faxes by id.
 */
using CYTEREN.Domain.Services.Fax.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Fax;

public interface IFaxListService : IDisposable
{
    IEnumerable<OneHubFaxEntry> Items { get; }
    IObservable<IChangeSet<OneHubFaxEntry, string>> Connect();
    Task DeleteEntryAsync(string faxId);
    void Load(FaxListFilter? faxListFilter, bool reset);
    Task MoveEntryAsync(string faxId, OneHubFaxFolder faxFolder);
}
