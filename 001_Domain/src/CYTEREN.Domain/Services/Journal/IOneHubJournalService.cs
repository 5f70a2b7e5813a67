/*
 * Contract for new journal entries as they arrive and for setting an entry's comment and
 * called-back mark by id.
 */
using CYTEREN.Domain.Services.Journal.Models;

namespace CYTEREN.Domain.Services.Journal;

public interface IOneHubJournalService
{
    IObservable<OneHubJournalEntry> JournalEntryCreated { get; }
    Task ClearJournalEntryCommentAsync(string id);
    Task EditJournalEntryCommentAsync(string id, string comment);
    Task ToggleJournalEntryCalledBackAsync(string id, bool enabled);
}
