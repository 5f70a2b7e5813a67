/*
 * Fax list filter: the time, group and sort settings of ListFilter plus the chosen fax folder,
 * mapped to the PBX folder.
 */
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;

namespace CYTEREN.Domain.Services.Fax.Models;

public class FaxListFilter : ListFilter
{
    public FaxListFilter(FaxFolder faxFolder, TimeFilter timeFilter, GroupFilter groupFilter, bool isAscending)
        : base(timeFilter, groupFilter, isAscending)
    {
        FaxFolder = faxFolder;
    }

    public FaxListFilter(FaxFolder faxFolder, TimeFilter timeFilter, GroupFilter groupFilter, ListSort listSort)
        : base(timeFilter, groupFilter, listSort)
    {
        FaxFolder = faxFolder;
    }

    /// <summary>
    /// Kept as given; Folder derives the PBX folder from it, e.g. Trash gives FaxOutbox.
    /// </summary>
    public FaxFolder FaxFolder { get; }

    /// <summary>The PBX folder: the inbox holds the new faxes, to which FaxListService adds the old ones.</summary>
    public UciFaxFolder Folder => FaxFolder switch
    {
        FaxFolder.Archive => UciFaxFolder.FaxPrivate,
        FaxFolder.Trash => UciFaxFolder.FaxOutbox,
        _ => UciFaxFolder.FaxNew
    };

    /// <summary>
    /// The sort property is fixed to reception time; the constructors' sort arguments reach only
    /// the base class.
    /// </summary>
    public UciFaxListEntryProperties SortBy => UciFaxListEntryProperties.FaxReceptionTime;
}
