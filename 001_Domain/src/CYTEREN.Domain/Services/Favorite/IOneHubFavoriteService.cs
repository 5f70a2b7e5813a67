/*
 * Contract for favourite categories and their favourites: creating, renaming, moving and deleting
 * them, and reading them as a change set or an ordered list. Positions count from 1, and ids are
 * the ids of the underlying function keys.
 */
using CYTEREN.Domain.Services.Favorite.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Favorite;

public interface IOneHubFavoriteService
{
    IObservable<IChangeSet<OneHubFavoriteGroup, string>> Connect();
    Task CreateCategoryFavoriteAsync(string categoryId, string name, int position, string groupId);
    Task CreateDirectCallFavoriteAsync(string categoryId, string name, int position, string phoneNumber);
    Task CreateFavoriteCategoryAsync(string name, int position, IEnumerable<IOneHubNewFavorite> favorites);
    Task CreateUserFavoriteAsync(string categoryId, string name, int position, string userId);
    Task DeleteFavoriteAsync(string favoriteId);
    Task DeleteFavoriteCategoryAsync(string categoryId);
    IEnumerable<OneHubFavoriteGroup> GetFavoriteCategories();
    Task MoveFavoriteAsync(string favoriteId, int position);
    Task MoveFavoriteCategoryAsync(string categoryId, int position);
    Task RenameFavoriteAsync(string favoriteId, string name);
    Task RenameFavoriteCategoryAsync(string categoryId, string name);
}
