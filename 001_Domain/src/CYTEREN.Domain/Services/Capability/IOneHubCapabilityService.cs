/*
 * Tells whether the logged-in user's permissions allow a service capability.
 */
using CYTEREN.Domain.Services.Capability.Models;

namespace CYTEREN.Domain.Services.Capability;

public interface IOneHubCapabilityService
{
    bool HasServiceCapability(OneHubServiceCapability serviceCapability);
}
