using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.Domain.Services.Presence.Models;
using CYTEREN.Domain.Services.User.Models;

namespace CYTEREN.Domain.Services.Common;

public class UserDetails
{
    public string ChatId { get; set; }
    public string EmailAddress { get; set; }
    public HashSet<string> EmailAddresses { get; set; }
    public string Id { get; set; }
    public OneHubPhoneNumber? InternalPhoneNumber { get; set; }
    public string Name { get; set; }
    public List<OneHubPhoneNumber> PhoneNumbers { get; set; }
    public OneHubUserPresenceState PresenceState { get; set; }
    public OneHubUser User { get; set; }
}
