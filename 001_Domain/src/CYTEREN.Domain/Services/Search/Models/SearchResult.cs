using CYTEREN.Domain.Services.Common;

namespace CYTEREN.Domain.Services.Search.Models;

/// <summary>A user, a group or a contact that a search found.</summary>
public class SearchResult
{
    internal string Key { get; init; }
    public GroupDetails? GroupDetails { get; init; }
    public ResolvedContact? ResolvedContact { get; init; }
    public UserDetails? UserDetails { get; init; }
}
