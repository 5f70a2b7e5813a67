/*
 * The order a list request asks the PBX for. ListFilter picks ascending only for Ascending,
 * TimeAsc and Elapsed.
 */
namespace CYTEREN.Domain.Models.Uci.Lists;

public enum UciOrderDirection
{
    OrderAscending,
    OrderDescending
}
