namespace CYTEREN.Domain.Services.Favorite.Models;

public class OneHubNewUserFavorite
{
}
