/*
 * Contract for a filtered, live call list of journal entries, its redial list, deletion and
 * reloading.
 */
using CYTEREN.Domain.Services.Journal.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Journal;

public interface ICallListService : IDisposable
{
    IReadOnlyList<OneHubJournalEntry> Items { get; }
    IObservable<IChangeSet<OneHubJournalEntry, string>> Connect();
    IObservable<IChangeSet<OneHubJournalEntry, string>> ConnectRedials();
    Task DeleteEntryAsync(string callId);
    void Load(CallListFilter? callListFilter, bool clear = false);
}
