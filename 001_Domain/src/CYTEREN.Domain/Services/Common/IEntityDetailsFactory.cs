/*
 * Builds group or user details; only the chat-id lookup returns null when nothing matches.
 */
namespace CYTEREN.Domain.Services.Common;

public interface IEntityDetailsFactory
{
    Task<GroupDetails> CreateGroupDetailsAsync(string id);
    Task<UserDetails?> CreateUserDetailsByChatIdAsync(string peerJabberId);
    Task<UserDetails> CreateUserDetailsByUserIdAsync(string userId);
}
