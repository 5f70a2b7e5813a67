/*
 * Queue access by queue id: the list of queues, agents as a change stream, calls as a keyed
 * stream, live statistics, and grabbing a waiting call.
 */
using CYTEREN.Domain.Services.Queue.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Queue;

public interface IOneHubQueueService
{
    IObservable<IChangeSet<OneHubQueueAgent>> ConnectQueueAgents(string queueId);
    IObservable<IChangeSet<OneHubQueueCall, string>> ConnectQueueCalls(string queueId);
    OneHubQueueStatistics GetQueueStatistics(string queueId);
    IReadOnlyList<OneHubQueue> GetQueues();
    Task GrabQueueCallAsync(string queueId, string callId);
}
