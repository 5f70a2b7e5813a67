/*
 * Sort direction values; each direction has a short and a long spelling.
 */
namespace CYTEREN.Domain.Services.Common;

public enum OneHubOrderDirection
{
    ASC,
    Ascending,
    Desc,
    Descending
}
