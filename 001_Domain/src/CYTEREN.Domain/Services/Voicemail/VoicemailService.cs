/*
 * Wraps a VoicemailListService and mirrors its UCI entries into a cache of OneHub entries keyed by
 * id, with CreateEntry building each one. Each built entry subscribes to its source's
 * FolderChanged, so its folder follows the server. Loading, server-side deleting and moving are
 * forwarded to the list service. Dispose ends the subscriptions, the list service and the cache,
 * in that order.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Voicemail.Models;
using CYTEREN.Domain.Services.Various.Proxies;
using CYTEREN.Domain.Services.Common;
using DynamicData;

namespace CYTEREN.Domain.Services.Voicemail;

/// <summary>
/// The voicemail list of one widget: the entries of the older voicemail list proxy, their folder kept up to date.
/// </summary>
public class VoicemailService : IVoicemailService
{
    private readonly VoicemailListService _voicemailListService;
    private readonly SourceCache<OneHubVoicemailEntry, string> _entries = new(entry => entry.Id);
    private readonly CompositeDisposable _subscriptions = new();

    public VoicemailService(VoicemailListService? voicemailListService = null)
    {
        // With no list service given, one is created. Dispose disposes the service in both cases.
        _voicemailListService = voicemailListService ?? new VoicemailListService();
        _voicemailListService.Connect()
            .MirrorInto(uciVoiceListEntry => uciVoiceListEntry.Id, _entries, CreateEntry)
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Returns a snapshot copy; later cache changes do not show up in it.
    /// </summary>
    public IReadOnlyList<OneHubVoicemailEntry> Items => _entries.Items.ToList();

    public IObservable<IChangeSet<OneHubVoicemailEntry, string>> Connect() => _entries.Connect();

    /// <summary>
    /// Removes the entry from the local cache only; the list service is not called.
    /// </summary>
    public void DeleteCachedEntry(string voicemailId) => _entries.RemoveKey(voicemailId);

    public Task DeleteEntryAsync(string voicemailId) => _voicemailListService.DeleteEntryAsync(voicemailId);

    public OneHubVoicemailFolder? GetVoiceMailFolder(string voicemailId)
    {
        var entry = _entries.Lookup(voicemailId);
        // Returns null when the id is not in the cache.
        return entry.HasValue ? entry.Value.VoicemailFolder : null;
    }

    public void Load(VoicemailsFilter? voicemailsFilter, bool reload) => _voicemailListService.Load(voicemailsFilter, reload);

    public Task MoveEntryAsync(string voicemailId, OneHubVoicemailFolder voicemailFolder) =>
        _voicemailListService.MoveEntryAsync(voicemailId, OneHubVoicemailService.ToUciVoiceFolder(voicemailFolder));

    public void Dispose()
    {
        // Subscriptions are ended first, so no folder update or mirror step writes into the cache
        // after it is disposed.
        _subscriptions.Dispose();
        _voicemailListService.Dispose();
        _entries.Dispose();
    }

    private OneHubVoicemailEntry CreateEntry(UciVoiceListEntry uciVoiceListEntry)
    {
        var entry = OneHubVoicemailService.ToVoicemailEntry(uciVoiceListEntry);
        // The subscription goes into the shared _subscriptions, so Dispose ends it.
        uciVoiceListEntry.FolderChanged
            .Subscribe(uciVoiceFolder => entry.VoicemailFolder = OneHubVoicemailService.ToVoicemailFolder(uciVoiceFolder))
            .DisposeWith(_subscriptions);
        return entry;
    }
}
