using CYTEREN.Domain.Services.User.Models;

namespace CYTEREN.Domain.Services.User;

public interface IOneHubUserService
{
    Task<byte[]> GetAvatarAsync(string id);
    Task<OneHubUser?> GetUserAsync(string id);
    Task<List<OneHubUser>> GetUsersAsync();
    Task<List<OneHubUser>> SearchUsersAsync(string searchTerm, OneHubUserSearchType userSearchType, OneHubUserSearchType userSearchType2);
}
