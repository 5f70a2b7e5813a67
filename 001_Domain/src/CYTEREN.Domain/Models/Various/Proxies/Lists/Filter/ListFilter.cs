using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Models.Uci.Lists;

namespace CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;

/// <summary>
/// What a list service asks the PBX for: the time span, the group, the order and the page size.
/// </summary>
public abstract class ListFilter
{
    protected ListFilter(TimeFilter timeFilter, GroupFilter groupFilter, bool isAscending)
        : this(timeFilter, groupFilter, isAscending ? ListSort.Ascending : ListSort.Default)
    {
    }

    protected ListFilter(TimeFilter timeFilter, GroupFilter groupFilter, ListSort listSort)
    {
        TimeFilter = timeFilter;
        GroupId = groupFilter.GroupId;
        GroupName = groupFilter.GroupName;
        UciOrderDirection = listSort is ListSort.Ascending or ListSort.TimeAsc or ListSort.Elapsed
            ? UciOrderDirection.OrderAscending
            : UciOrderDirection.OrderDescending;
        OrderDirection = listSort switch
        {
            ListSort.TimeAsc => OneHubOrderDirection.ASC,
            ListSort.Elapsed or ListSort.Newer => OneHubOrderDirection.Descending,
            ListSort.Descending => OneHubOrderDirection.Desc,
            _ => OneHubOrderDirection.Ascending
        };
    }

    protected ListFilter(ListFilter listFilter)
    {
        TimeFilter = listFilter.TimeFilter;
        GroupId = listFilter.GroupId;
        GroupName = listFilter.GroupName;
        UciOrderDirection = listFilter.UciOrderDirection;
        OrderDirection = listFilter.OrderDirection;
    }

    public TimeFilter TimeFilter { get; }

    public DateTime StartDate => TimeFilter switch
    {
        TimeFilter.Today => DateTime.Today,
        TimeFilter.LastSeven => DateTime.Today.AddDays(-7),
        _ => DateTime.UnixEpoch
    };

    /// <summary>A day ahead, so that entries that come in later still match.</summary>
    public DateTime EndDate => DateTime.Now.AddDays(1.0);

    public string GroupId { get; }

    public string GroupName { get; }

    /// <summary>The order as the list's filter view shows it.</summary>
    public OneHubOrderDirection OrderDirection { get; }

    /// <summary>The order as the PBX is asked for it.</summary>
    public UciOrderDirection UciOrderDirection { get; }

    public int RequestCount => 50;
}
