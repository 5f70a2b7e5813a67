namespace CYTEREN.Domain.Services.Favorite.Models;

/// <summary>A group to call, as a favourite of a new category.</summary>
public class OneHubNewCategoryFavorite : IOneHubNewFavorite
{
    public OneHubNewCategoryFavorite(string name, int position, string groupId)
    {
        Name = name;
        Position = position;
        GroupId = groupId;
    }

    public string Name { get; }
    public int Position { get; }
    public string GroupId { get; }
}
