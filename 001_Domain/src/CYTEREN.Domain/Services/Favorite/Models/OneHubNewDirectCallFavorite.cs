namespace CYTEREN.Domain.Services.Favorite.Models;

/// <summary>A number to call, as a favourite of a new category.</summary>
public class OneHubNewDirectCallFavorite : IOneHubNewFavorite
{
    /// <summary>
    /// The values are fixed at construction, and nothing checks the number or position here.
    /// </summary>
    public OneHubNewDirectCallFavorite(string name, int position, string phoneNumber)
    {
        Name = name;
        Position = position;
        PhoneNumber = phoneNumber;
    }

    public string Name { get; }
    public int Position { get; }
    public string PhoneNumber { get; }
}
