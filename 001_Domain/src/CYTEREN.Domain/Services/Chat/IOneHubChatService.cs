/*
 * Looks up a user's chat id by user id; empty when unknown.
 */
namespace CYTEREN.Domain.Services.Chat;

public interface IOneHubChatService
{
    Task<string> GetChatIdAsync(string userId);
}
