namespace CYTEREN.Domain.Services.Favorite.Models;

/// <summary>A favourite to create with a new category: its name and position in the category.</summary>
public interface IOneHubNewFavorite
{
    string Name { get; }
    int Position { get; }
}
