using CYTEREN.Domain.Models.Uci.Account;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.Chat;

/// <summary>The chat address (jabber id) of a user of the PBX, by the user's id (its account id), as the UCI account search finds it.</summary>
public class OneHubChatService : IOneHubChatService
{
    private IUciAccountService? _uciAccountService;

    public OneHubChatService(IUciAccountService? uciAccountService = null)
    {
        _uciAccountService = uciAccountService;
    }

    private IUciAccountService UciAccountService => _uciAccountService ??= _uciAccountService.EnsureService();

    /// <summary>The user's jabber id; empty when the PBX knows no user with the id.</summary>
    public async Task<string> GetChatIdAsync(string userId)
    {
        if (string.IsNullOrEmpty(userId))
        {
            return string.Empty;
        }

        var users = await UciAccountService.SearchAccountsAsync(userId, UciUserDataSearchType.CompleteData);
        return users?.FirstOrDefault(user => user.AccountId.ToString() == userId)?.JabberId ?? string.Empty;
    }
}
