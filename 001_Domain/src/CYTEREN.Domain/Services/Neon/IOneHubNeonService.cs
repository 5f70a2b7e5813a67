/*
 * An interface with no members, so it declares nothing to implement.
 */
namespace CYTEREN.Domain.Services.Neon;

public interface IOneHubNeonService
{
}
