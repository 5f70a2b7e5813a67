namespace CYTEREN.Domain.Services.Favorite.Models;

/// <summary>A user to call, as a favourite of a new category.</summary>
public class OneHubNewUserFavorite : IOneHubNewFavorite
{
    public OneHubNewUserFavorite(string name, int position, string userId)
    {
        Name = name;
        Position = position;
        UserId = userId;
    }

    public string Name { get; }
    public int Position { get; }
    public string UserId { get; }
}
