/*
 * Call direction names, with three spellings each for inbound and outbound.
 */
namespace CYTEREN.Domain.Services.Call.Models;

public enum OneHubCallDirection
{
    INBOUND,
    Inbound,
    Incoming,
    OUTBOUND,
    Outbound,
    Outgoing
}
