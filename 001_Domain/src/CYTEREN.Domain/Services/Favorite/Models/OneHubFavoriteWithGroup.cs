/*
 * Pairs a favourite with the favourite group it belongs to.
 */
namespace CYTEREN.Domain.Services.Favorite.Models;

public class OneHubFavoriteWithGroup
{
    public OneHubFavorite Favorite { get; set; }
    public OneHubFavoriteGroup FavoriteGroup { get; set; }
}
