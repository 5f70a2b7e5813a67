/*
 * The group fields a search matches: code or name.
 */
namespace CYTEREN.Domain.Services.Group.Models;

public enum OneHubGroupSearchType
{
    Code,
    Name
}
