namespace CYTEREN.Domain.Services.Favorite.Models;

public interface IOneHubNewFavorite
{
}
