/*
 * Favourite content holding only the phone number to call directly.
 */
namespace CYTEREN.Domain.Services.Favorite.Models;

public class OneHubDirectCallFavoriteContent : OneHubFavoriteContent
{
    public string PhoneNumber { get; set; }
}
