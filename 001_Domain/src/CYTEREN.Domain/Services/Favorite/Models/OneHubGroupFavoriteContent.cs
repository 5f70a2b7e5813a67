/*
 * Favourite content that holds the group a favourite stands for.
 */
using CYTEREN.Domain.Services.Group.Models;

namespace CYTEREN.Domain.Services.Favorite.Models;

public class OneHubGroupFavoriteContent : OneHubFavoriteContent
{
    public OneHubGroup Group { get; set; }
}
