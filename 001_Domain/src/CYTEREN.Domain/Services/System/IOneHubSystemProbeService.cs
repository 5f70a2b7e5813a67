/*
 * Marker interface with no members for system probing.
 */
namespace CYTEREN.Domain.Services.System;

public interface IOneHubSystemProbeService
{
}
