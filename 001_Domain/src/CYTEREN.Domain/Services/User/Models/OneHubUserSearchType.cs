/*
 * The two ways a user search can match: by name or by user number.
 */
namespace CYTEREN.Domain.Services.User.Models;

public enum OneHubUserSearchType
{
    Name,
    UserNumber
}
