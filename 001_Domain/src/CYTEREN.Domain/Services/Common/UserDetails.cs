/*
 * Bundles a user with a presence state and a chat id. The email and phone collections are built
 * once from the user at construction.
 */
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.Domain.Services.Presence.Models;
using CYTEREN.Domain.Services.User.Models;

namespace CYTEREN.Domain.Services.Common;

/// <summary>A user with the user's presence and chat id, as entity fields show them.</summary>
public class UserDetails
{
    public UserDetails(OneHubUser user, OneHubUserPresenceState presenceState, string chatId)
    {
        User = user;
        PresenceState = presenceState;
        ChatId = chatId;
        // A null or empty address gives an empty set; otherwise the set holds that one address.
        // PhoneNumbers likewise holds zero or one number.
        EmailAddresses = string.IsNullOrEmpty(user.EmailAddress) ? new HashSet<string>() : new HashSet<string> { user.EmailAddress };
        PhoneNumbers = user.InternalPhoneNumber == null ? new List<OneHubPhoneNumber>() : new List<OneHubPhoneNumber> { user.InternalPhoneNumber };
    }

    public string ChatId { get; }
    /// <summary>
    /// These read User on each access, while EmailAddresses and PhoneNumbers stay as they were
    /// built.
    /// </summary>
    public string EmailAddress => User.EmailAddress;
    public HashSet<string> EmailAddresses { get; }
    public string Id => User.Id;
    public OneHubPhoneNumber? InternalPhoneNumber => User.InternalPhoneNumber;
    public string Name => User.Name;
    public List<OneHubPhoneNumber> PhoneNumbers { get; }
    public OneHubUserPresenceState PresenceState { get; }
    public OneHubUser User { get; }
}
