using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Presence.Models;

namespace CYTEREN.Domain.Services.Common;

public class GroupDetails
{
    public OneHubGroup Group { get; set; }
    public string Id { get; set; }
    public OneHubGroupPresenceState PresenceState { get; set; }
}
