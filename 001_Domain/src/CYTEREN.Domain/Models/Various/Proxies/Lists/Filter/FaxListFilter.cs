using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Models.Uci.Lists;

namespace CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;

public class FaxListFilter : ListFilter
{
    public FaxListFilter(FaxFolder faxFolder, TimeFilter timeFilter, GroupFilter groupFilter, bool isAscending)
        : base(timeFilter, groupFilter, isAscending)
    {
        // Incoming: the new faxes, to which FaxListService adds the old ones.
        Folder = UciFaxFolder.FaxNew;
    }

    public UciFaxFolder Folder { get; }

    public UciFaxListEntryProperties SortBy => UciFaxListEntryProperties.FaxReceptionTime;
}
