/*
 * Empty implementation of the member-less probe interface.
 */
namespace CYTEREN.Domain.Services.System;

public class OneHubSystemProbeService : IOneHubSystemProbeService
{
}
