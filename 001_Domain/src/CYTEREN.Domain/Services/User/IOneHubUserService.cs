/*
 * Users by id, all users, and a search by term and search types; also a user's avatar bytes.
 */
using CYTEREN.Domain.Services.User.Models;

namespace CYTEREN.Domain.Services.User;

public interface IOneHubUserService
{
    Task<byte[]> GetAvatarAsync(string userId);
    Task<OneHubUser?> GetUserAsync(string userId);
    Task<List<OneHubUser>> GetUsersAsync();
    Task<List<OneHubUser>> SearchUsersAsync(string searchTerm, params OneHubUserSearchType[] userSearchTypes);
}
