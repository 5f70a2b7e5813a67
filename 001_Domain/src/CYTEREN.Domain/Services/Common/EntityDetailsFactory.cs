/*
 * Builds the detail objects for users and groups by combining several services. Group details come
 * from a code search narrowed to an exact id match. User details combine the user from the user
 * service, a chat id from an account search and a presence state from the presence service. Each
 * method passes the service fields it needs through EnsureService before use and stores the result
 * back.
 */
using CYTEREN.Domain.Models.Uci.Account;
using CYTEREN.Domain.Services.Group;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Presence;
using CYTEREN.Domain.Services.Presence.Models;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.User;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.Common;

/// <summary>Puts together the details of a user (user, presence, chat id) or of a group (group, presence).</summary>
public class EntityDetailsFactory : IEntityDetailsFactory
{
    private IOneHubUserService? _oneHubUserService;
    private IOneHubPresenceService? _oneHubPresenceService;
    private IOneHubGroupService? _oneHubGroupService;
    private IUciAccountService? _uciAccountService;

    public EntityDetailsFactory(IOneHubUserService? oneHubUserService = null, IOneHubPresenceService? oneHubPresenceService = null,
        IOneHubGroupService? oneHubGroupService = null, IUciAccountService? uciAccountService = null)
    {
        _oneHubUserService = oneHubUserService;
        _oneHubPresenceService = oneHubPresenceService;
        _oneHubGroupService = oneHubGroupService;
        _uciAccountService = uciAccountService;
    }

    public async Task<GroupDetails> CreateGroupDetailsAsync(string id)
    {
        _oneHubGroupService = _oneHubGroupService.EnsureService();

        var groups = await _oneHubGroupService.SearchGroupsAsync(id, OneHubGroupSearchType.Code);
        // Only a result whose Id equals the requested id is taken; if there is none,
        // KeyNotFoundException is thrown.
        var group = groups.FirstOrDefault(candidate => candidate.Id == id) ?? throw new KeyNotFoundException($"Group {id} not found");
        // The presence state is a new object carrying only the id; nothing here fills in the
        // group's presence.
        return new GroupDetails(group, new OneHubGroupPresenceState { Id = id });
    }

    public async Task<UserDetails?> CreateUserDetailsByChatIdAsync(string peerJabberId)
    {
        _uciAccountService = _uciAccountService.EnsureService();

        var account = await _uciAccountService.SearchAccountAsync(UciUserDataSearchType.BY_JABBER_ID, peerJabberId);
        // If no account has the jabber id, the result is null rather than an exception. A found
        // account supplies both the user id and the chat id, so no second account search runs.
        return account == null ? null : await CreateUserDetailsAsync(account.AccountId.ToString(), account.JabberId);
    }

    public async Task<UserDetails> CreateUserDetailsByUserIdAsync(string userId)
    {
        // No chat id is known yet, so CreateUserDetailsAsync looks it up by the user's name.
        return await CreateUserDetailsAsync(userId, null);
    }

    private async Task<UserDetails> CreateUserDetailsAsync(string userId, string? chatId)
    {
        _oneHubUserService = _oneHubUserService.EnsureService();
        _oneHubPresenceService = _oneHubPresenceService.EnsureService();

        // The user is fetched first because its name drives the chat-id search. An unknown id
        // throws KeyNotFoundException before any chat or presence call.
        var user = await _oneHubUserService.GetUserAsync(userId) ?? throw new KeyNotFoundException($"User {userId} not found");
        chatId ??= await GetChatIdAsync(user.Name, userId);
        var presenceState = await _oneHubPresenceService.SubscribeUserPresenceStateAsync(userId);
        return new UserDetails(user, presenceState, chatId);
    }

    private async Task<string> GetChatIdAsync(string name, string userId)
    {
        _uciAccountService = _uciAccountService.EnsureService();

        var accounts = await _uciAccountService.SearchAccountsAsync(name, UciUserDataSearchType.CompleteData);
        // The name search can return several accounts, so the one whose AccountId text equals
        // userId is picked. For example, accounts 12 and 15 with userId "15" yield account 15's
        // jabber id. No match or a null result yields an empty string.
        return accounts?.FirstOrDefault(account => account.AccountId.ToString() == userId)?.JabberId ?? string.Empty;
    }
}
