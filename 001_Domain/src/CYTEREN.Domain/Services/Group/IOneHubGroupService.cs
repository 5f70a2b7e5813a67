/*
 * Contract for group memberships as a change stream and as full snapshots, plus group names by id,
 * logging on and off, and searching groups by code or name.
 */
using CYTEREN.Domain.Services.Group.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Group;

public interface IOneHubGroupService
{
    IObservable<IEnumerable<OneHubGroupMembership>> GroupMembershipsChanged { get; }
    IObservable<IChangeSet<OneHubGroupMembership, string>> Connect();
    Task<string> GetGroupNameAsync(string groupId);
    Task LogOffAsync(string groupId);
    Task LogOnAsync(string groupId);
    Task<List<OneHubGroup>> SearchGroupsAsync(string searchTerm, params OneHubGroupSearchType[] groupSearchTypes);
}
