using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Models.Uci.Lists;

namespace CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;

/// <summary>
/// What a list service asks the PBX for: the time span, the group, the order and the page size.
/// </summary>
public abstract class ListFilter
{
    private readonly int _days;

    protected ListFilter(TimeFilter timeFilter, GroupFilter groupFilter, bool isAscending)
    {
        _days = (int)timeFilter;
        GroupId = groupFilter.GroupId;
        OrderDirection = isAscending ? UciOrderDirection.OrderAscending : UciOrderDirection.OrderDescending;
    }

    protected ListFilter(ListFilter listFilter)
    {
        _days = listFilter._days;
        GroupId = listFilter.GroupId;
        OrderDirection = listFilter.OrderDirection;
    }

    public DateTime StartDate => DateTime.Today.AddDays(-_days);

    /// <summary>A day ahead, so that entries that come in later still match.</summary>
    public DateTime EndDate => DateTime.Now.AddDays(1.0);

    public string GroupId { get; }

    public UciOrderDirection OrderDirection { get; }

    public int RequestCount => 50;
}
