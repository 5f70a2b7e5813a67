using CYTEREN.Domain.Services.Common;

namespace CYTEREN.Domain.Services.Queue.Models;

/// <summary>A queue agent with the details of its user.</summary>
public class OneHubUserAgent
{
    public OneHubUserAgent(OneHubQueueAgent queueAgent, UserDetails presence)
    {
        QueueAgent = queueAgent;
        Presence = presence;
    }

    public UserDetails Presence { get; }
    public OneHubQueueAgent QueueAgent { get; }
}
