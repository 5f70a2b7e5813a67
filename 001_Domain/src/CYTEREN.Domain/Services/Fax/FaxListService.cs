/*
 * Mirrors the fax list proxy's entries into a keyed cache of OneHubFaxEntry objects, converting
 * each one and then following its folder changes; loading, deleting and moving go straight to the
 * proxy, whose list changes flow back through the mirror.
 */
using System.Reactive.Disposables;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Fax.Models;
using CYTEREN.Domain.Services.Common;
using DynamicData;
using FaxListProxy = CYTEREN.Domain.Services.Various.Proxies.FaxListService;

namespace CYTEREN.Domain.Services.Fax;

/// <summary>
/// The fax list of one widget: the entries of the older fax list proxy, their folder kept up to date; the trash deletes.
/// </summary>
public class FaxListService : IFaxListService
{
    private readonly FaxListProxy _faxListProxy;
    private readonly SourceCache<OneHubFaxEntry, string> _entries = new(entry => entry.Id);
    /// <summary>
    /// Holds the mirror subscription and every per-entry folder subscription made in CreateEntry,
    /// all ended together by Dispose.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();

    public FaxListService(FaxListProxy? faxListProxy = null)
    {
        _faxListProxy = faxListProxy ?? new FaxListProxy();
        _faxListProxy.Connect()
            .MirrorInto(uciFaxListEntry => uciFaxListEntry.Id, _entries, CreateEntry)
            .DisposeWith(_subscriptions);
    }

    public IEnumerable<OneHubFaxEntry> Items => _entries.Items;

    public IObservable<IChangeSet<OneHubFaxEntry, string>> Connect() => _entries.Connect();

    public Task DeleteEntryAsync(string faxId) => _faxListProxy.DeleteEntryAsync(faxId);

    public void Load(FaxListFilter? faxListFilter, bool reset) => _faxListProxy.Load(faxListFilter, reset);

    /// <summary>
    /// Trash is deleted at the PBX rather than moved, because ToUciFaxFolder has no trash case and
    /// would send it to FaxNew.
    /// </summary>
    public Task MoveEntryAsync(string faxId, OneHubFaxFolder faxFolder) =>
        faxFolder == OneHubFaxFolder.Trash
            ? _faxListProxy.DeleteEntryAsync(faxId)
            : _faxListProxy.MoveEntryAsync(faxId, OneHubFaxService.ToUciFaxFolder(faxFolder));

    public void Dispose()
    {
        _subscriptions.Dispose();
        _faxListProxy.Dispose();
        _entries.Dispose();
    }

    private OneHubFaxEntry CreateEntry(UciFaxListEntry uciFaxListEntry)
    {
        var entry = OneHubFaxService.ToFaxEntry(uciFaxListEntry);
        // Each later folder change of the proxy entry is converted and written to the entry, whose
        // setter raises FaxFolderChanged.
        uciFaxListEntry.FolderChanged
            .Subscribe(uciFaxFolder => entry.FaxFolder = OneHubFaxService.ToFaxFolder(uciFaxFolder))
            .DisposeWith(_subscriptions);
        return entry;
    }
}
