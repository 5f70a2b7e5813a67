using CYTEREN.Domain.Models.Uci.AddressBook;
using CYTEREN.Domain.Services.Common;

namespace CYTEREN.Domain.Services.Search.Models;

public class SearchResult
{
    public GroupDetails? GroupDetails { get; set; }
    public ResolvedContact? ResolvedContact { get; set; }
    public UserDetails? UserDetails { get; set; }
}
