/*
 * Favourite content that holds the user a favourite stands for.
 */
using CYTEREN.Domain.Services.User.Models;

namespace CYTEREN.Domain.Services.Favorite.Models;

public class OneHubUserFavoriteContent : OneHubFavoriteContent
{
    public OneHubUser User { get; set; }
}
