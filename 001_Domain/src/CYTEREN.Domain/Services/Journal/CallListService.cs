/*
 * Keeps a searchable, keyed list of journal entries fed by the call list proxy. The constructor
 * subscribes once to the proxy's entries. It turns new ones into journal entries, and for entries
 * it already holds it only takes over the comment and called-back mark, in place. Load swaps the
 * search predicate and forwards the filter to the proxy. Items and Connect both read the cache
 * through that predicate, while redials pass straight through without caching.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Journal.Models;
using DynamicData;
using CallListProxy = CYTEREN.Domain.Services.Various.Proxies.CallListService;

namespace CYTEREN.Domain.Services.Journal;

/// <summary>
/// The call list of one widget: the entries of the older call list proxy as journal entries, searched by the filter's term.
/// </summary>
public class CallListService : ICallListService
{
    private readonly CallListProxy _callListProxy;
    /// <summary>
    /// Keyed by entry Id, the same key AddKey gives the proxy's entries, so removals and lookups
    /// line up.
    /// </summary>
    private readonly SourceCache<OneHubJournalEntry, string> _entries = new(entry => entry.Id);
    /// <summary>
    /// Starts as accept-all, so every entry shows until Load receives a filter; Connect re-filters
    /// the whole cache each time a new predicate is pushed.
    /// </summary>
    private readonly BehaviorSubject<Func<OneHubJournalEntry, bool>> _searchFilter = new(_ => true);
    private readonly IDisposable _entriesSubscription;

    public CallListService(CallListProxy? callListProxy = null)
    {
        _callListProxy = callListProxy ?? new CallListProxy();
        _entriesSubscription = _callListProxy.Connect()
            .AddKey(uciCallListEntry => uciCallListEntry.Id)
            .Subscribe(changes => _entries.Edit(updater =>
            {
                foreach (var change in changes)
                {
                    if (change.Reason == ChangeReason.Remove)
                    {
                        updater.RemoveKey(change.Key);
                        continue;
                    }

                    // Any non-removal change for a known key updates the existing object instead
                    // of replacing it, so its comment and called-back observables fire, while
                    // fields such as Duration stay as first converted.
                    var existing = updater.Lookup(change.Key);
                    if (existing.HasValue)
                    {
                        OneHubJournalService.UpdateMarks(existing.Value, change.Current);
                    }
                    else
                    {
                        updater.AddOrUpdate(OneHubJournalService.ToJournalEntry(change.Current));
                    }
                }
            }));
    }

    public IReadOnlyList<OneHubJournalEntry> Items => _entries.Items.Where(_searchFilter.Value).ToList();

    public IObservable<IChangeSet<OneHubJournalEntry, string>> Connect() => _entries.Connect().Filter(_searchFilter);

    public IObservable<IChangeSet<OneHubJournalEntry, string>> ConnectRedials() =>
        _callListProxy.ConnectRedials()
            .Transform(entry => OneHubJournalService.ToJournalEntry(entry, OneHubCallDirection.Outbound, OneHubCallDirection.Inbound))
            .AddKey(journalEntry => journalEntry.Id);

    public Task DeleteEntryAsync(string callId) => _callListProxy.DeleteEntryAsync(callId);

    public void Load(CallListFilter? callListFilter, bool clear = false)
    {
        // A null filter keeps the previous search predicate and still reloads the proxy.
        if (callListFilter != null)
        {
            var searchTerm = callListFilter.SearchTerm;
            _searchFilter.OnNext(entry => string.IsNullOrEmpty(searchTerm)
                                          || Contains(entry.Name, searchTerm)
                                          || Contains(entry.RemoteParticipant.Name, searchTerm)
                                          || Contains(entry.RemoteParticipant.Number, searchTerm));
        }

        _callListProxy.Load(callListFilter, clear);
    }

    public void Dispose()
    {
        _entriesSubscription.Dispose();
        _callListProxy.Dispose();
        _entries.Dispose();
        _searchFilter.Dispose();
    }

    private static bool Contains(string? text, string searchTerm) =>
        text?.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ?? false;
}
