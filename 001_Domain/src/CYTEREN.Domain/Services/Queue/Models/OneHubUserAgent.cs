using CYTEREN.Domain.Services.Common;

namespace CYTEREN.Domain.Services.Queue.Models;

public class OneHubUserAgent
{
    public UserDetails Presence { get; set; }
    public OneHubQueueAgent QueueAgent { get; set; }
}
