using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Presence.Models;

namespace CYTEREN.Domain.Services.Common;

/// <summary>A group with its presence, as entity fields show it.</summary>
public class GroupDetails
{
    public GroupDetails(OneHubGroup group, OneHubGroupPresenceState presenceState)
    {
        Group = group;
        PresenceState = presenceState;
    }

    public OneHubGroup Group { get; }
    public string Id => Group.Id;
    public OneHubGroupPresenceState PresenceState { get; }
}
