/*
 * A class that implements the lookup interface and, like it, declares no members.
 */
namespace CYTEREN.Domain.Services.UserIdLookup;

public class OneHubUserIdLookupService : IOneHubUserIdLookupService
{
}
