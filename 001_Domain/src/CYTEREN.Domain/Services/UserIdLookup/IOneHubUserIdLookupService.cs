/*
 * Declares an interface with no members, so implementing it requires no code.
 */
namespace CYTEREN.Domain.Services.UserIdLookup;

public interface IOneHubUserIdLookupService
{
}
