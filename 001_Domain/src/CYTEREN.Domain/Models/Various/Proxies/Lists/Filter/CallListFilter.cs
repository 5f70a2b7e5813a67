using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Models.Uci.Lists;

namespace CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;

public class CallListFilter : ListFilter
{
    public CallListFilter(CallFolder callFolder, TimeFilter timeFilter, GroupFilter groupFilter, bool isAscending)
        : base(timeFilter, groupFilter, isAscending)
    {
        CallFolder = callFolder;
        Direction = callFolder switch
        {
            CallFolder.Incoming => UciCallDirection.CdrInbound,
            CallFolder.Outgoing => UciCallDirection.CdrOutbound,
            _ => UciCallDirection.CdrDirectionBoth
        };
        CallResult = callFolder switch
        {
            CallFolder.Missed => UciCallResult.CdrMissed,
            CallFolder.Answered => UciCallResult.CdrNormal,
            _ => UciCallResult.CdrResultBoth
        };
    }

    public CallFolder CallFolder { get; }

    public UciCallDirection Direction { get; }

    public UciCallResult CallResult { get; }

    public UciCallListEntryProperties SortBy => UciCallListEntryProperties.CdrStartTime;
}
