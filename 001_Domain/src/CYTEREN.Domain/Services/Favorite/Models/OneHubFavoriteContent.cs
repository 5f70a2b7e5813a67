/*
 * Base of the content a favourite holds: a user, a group or a phone number.
 */
namespace CYTEREN.Domain.Services.Favorite.Models;

public abstract class OneHubFavoriteContent
{
}
