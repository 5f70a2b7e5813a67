/*
 * Extends the shared list filter with a call folder and a search term. From the folder it derives
 * the direction, result and sort key of the call list query.
 */
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;

namespace CYTEREN.Domain.Services.Journal.Models;

public class CallListFilter : ListFilter
{
    /// <summary>
    /// This overload leaves SearchTerm at its empty default, which the search treats as matching
    /// every entry.
    /// </summary>
    public CallListFilter(CallFolder callFolder, TimeFilter timeFilter, GroupFilter groupFilter, bool isAscending)
        : base(timeFilter, groupFilter, isAscending)
    {
        CallFolder = callFolder;
    }

    public CallListFilter(CallFolder callFolder, TimeFilter timeFilter, GroupFilter groupFilter, ListSort listSort = default,
        string searchTerm = "")
        : base(timeFilter, groupFilter, listSort)
    {
        CallFolder = callFolder;
        SearchTerm = searchTerm ?? string.Empty;
    }

    public CallFolder CallFolder { get; }

    /// <summary>Part of a name or number; the list shows only the entries that hold it.</summary>
    public string SearchTerm { get; } = string.Empty;

    /// <summary>
    /// Only Incoming and Outgoing narrow the direction; Missed, Answered and the queue folders keep
    /// both directions and narrow by CallResult instead.
    /// </summary>
    public UciCallDirection Direction => CallFolder switch
    {
        CallFolder.Incoming => UciCallDirection.CdrInbound,
        CallFolder.Outgoing => UciCallDirection.CdrOutbound,
        _ => UciCallDirection.CdrDirectionBoth
    };

    public UciCallResult CallResult => CallFolder switch
    {
        CallFolder.Missed or CallFolder.LostCalls => UciCallResult.CdrMissed,
        CallFolder.Answered or CallFolder.SuccessfulCalls => UciCallResult.CdrNormal,
        _ => UciCallResult.CdrResultBoth
    };

    public UciCallListEntryProperties SortBy => UciCallListEntryProperties.CdrStartTime;
}
