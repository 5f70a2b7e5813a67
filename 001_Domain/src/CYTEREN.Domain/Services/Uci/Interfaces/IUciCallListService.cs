/*
 * Provides call history: a filtered, ordered and paged query, plus deleting entries, editing or
 * clearing a comment and toggling the called-back flag per entry id.
 */
using CYTEREN.Domain.Models.Uci.Lists;

namespace CYTEREN.Domain.Services.Uci.Interfaces;

public interface IUciCallListService
{
    IObservable<bool> IsConnected { get; }

    /// <summary>
    /// Takes endDate before startDate; startOffset and requestCount page the result, and groupId
    /// restricts it.
    /// </summary>
    Task<List<UciCallListEntry>> GetCallListAsync(DateTime endDate, DateTime startDate, UciCallDirection direction,
        UciCallResult callResult, string groupId, UciCallListEntryProperties orderBy, UciOrderDirection uciOrderDirection, int startOffset, int requestCount);

    Task DeleteCallListEntriesAsync(List<string> cdrIds);

    Task EditCommentAsync(string callListEntryId, string comment);

    Task ClearCommentAsync(string callListEntryId);

    Task ToggleCalledBackAsync(string callListEntryId, bool calledBack);
}
