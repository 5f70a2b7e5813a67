/*
 * Gives a view of queues per queue account id: change-set streams of agents and of calls, grabbing
 * a queued call onto a phone, and synchronous reads of settings and per-queue statistics.
 */
using DynamicData;
using CYTEREN.Domain.Models.Uci.IQueue;
using CYTEREN.Domain.Services.Events.Interfaces;

namespace CYTEREN.Domain.Services.Uci.Interfaces;

public interface IUciQueueService : IEventReceiver
{
    IObservable<bool> IsConnected { get; }

    IObservable<IChangeSet<UciQueueAgent>> ConnectAgents(int queueAccountId);
    IObservable<IChangeSet<UciQueueCall>> ConnectCalls(int queueAccountId);

    Task GrabQueueCallAsync(int queueAccountId, string phoneId, string uciCallId);
    List<UciQueueSetting> GetUciQueueSettings();
    UciQueueStatistics GetUciQueueStatistics(int queueAccountId);
}
