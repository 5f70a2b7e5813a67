namespace CYTEREN.Domain.Services.Favorite.Models;

public class OneHubDirectCallFavoriteContent
{
    public string PhoneNumber { get; set; }
}
