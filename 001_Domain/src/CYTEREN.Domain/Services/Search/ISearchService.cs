/*
 * Searches by term with an optional id and include flags; results arrive as a keyed change set,
 * and SearchFinished emits a string.
 */
using CYTEREN.Domain.Services.Search.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Search;

public interface ISearchService : IDisposable
{
    IObservable<string> SearchFinished { get; }
    void Search(string searchTerm, string searchId = "", bool includeUsers = true, bool includePhoneCalls = true);
    IObservable<IChangeSet<SearchResult, string>> SearchResults();
}
