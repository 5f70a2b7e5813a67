/*
 * Chat presence values that a user's presence state can report.
 */
namespace CYTEREN.Domain.Services.Presence.Models;

public enum OneHubChatState
{
    Available,
    Away,
    Chat,
    Dnd,
    ExtendedAway,
    Offline,
    Unavailable,
    Xa
}
