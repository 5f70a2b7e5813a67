/*
 * Whether a presence lookup is about a group or a user.
 */
namespace CYTEREN.Domain.Services.Presence.Models;

public enum PresenceTarget
{
    Group,
    User
}
