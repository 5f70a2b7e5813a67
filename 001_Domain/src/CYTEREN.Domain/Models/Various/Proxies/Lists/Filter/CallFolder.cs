namespace CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;

public enum CallFolder
{
    All,
    Incoming,
    Outgoing,
    Missed,
    Answered
}
