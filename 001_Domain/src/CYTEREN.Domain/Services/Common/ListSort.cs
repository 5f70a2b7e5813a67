namespace CYTEREN.Domain.Services.Common;

public enum ListSort
{
    Ascending,
    Default,
    Descending,
    Elapsed,
    Newer,
    None,
    TimeAsc
}
