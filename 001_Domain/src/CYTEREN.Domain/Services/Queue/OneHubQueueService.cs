/*
 * Wraps UCI queue objects into models that follow them: calls, agents and statistics each get one
 * wrapper per UCI object from a weak table, fed the current values and then the UCI changes.
 * Agents and the call list share call wrappers, so an agent's QueueCall is the same object that
 * appears in the call stream. Queue ids are parsed as integers, so a non-numeric id throws
 * FormatException. Call streams also number the waiting calls by arrival.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using DynamicData;
using NLog;
using CYTEREN.Domain.Models.Uci.IQueue;
using CYTEREN.Domain.Services.Queue.Models;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.Queue;

/// <summary>
/// The queues of the PBX, their agents, calls and statistics, as the UCI queue service keeps them; a queue's id is its
/// account id. A waiting call is grabbed onto the own primary phone.
/// </summary>
public class OneHubQueueService : IOneHubQueueService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Weak tables: the same UCI object always maps to the same wrapper while it lives.
    /// </summary>
    private readonly ConditionalWeakTable<UciQueueCall, OneHubQueueCall> _queueCalls = new();
    private readonly ConditionalWeakTable<UciQueueAgent, OneHubQueueAgent> _queueAgents = new();
    private readonly ConditionalWeakTable<UciQueueStatistics, OneHubQueueStatistics> _queueStatistics = new();
    private IUciQueueService? _uciQueueService;
    private IUciPhoneService? _uciPhoneService;

    public OneHubQueueService(IUciQueueService? uciQueueService = null, IUciPhoneService? uciPhoneService = null)
    {
        _uciQueueService = uciQueueService;
        _uciPhoneService = uciPhoneService;
    }

    private IUciQueueService UciQueueService => _uciQueueService ??= _uciQueueService.EnsureService();

    private IUciPhoneService UciPhoneService => _uciPhoneService ??= _uciPhoneService.EnsureService();

    /// <summary>
    /// A queue's id is its account id as a string, the form every other method parses back.
    /// </summary>
    public IReadOnlyList<OneHubQueue> GetQueues() => UciQueueService.GetUciQueueSettings()
        .Select(setting => new OneHubQueue { Id = setting.AccountId.ToString(), Name = setting.Name })
        .ToList();

    public IObservable<IChangeSet<OneHubQueueAgent>> ConnectQueueAgents(string queueId) =>
        UciQueueService.ConnectAgents(int.Parse(queueId)).Transform(GetQueueAgent);

    /// <summary>The calls of the queue; a waiting call's position counts the calls that came before it and still wait.</summary>
    public IObservable<IChangeSet<OneHubQueueCall, string>> ConnectQueueCalls(string queueId) =>
        Observable.Create<IChangeSet<OneHubQueueCall, string>>(observer =>
        {
            // Built per subscriber: a cache of wrapped calls keyed by call id, read by both the
            // position updater and the observer.
            var queueCalls = UciQueueService.ConnectCalls(int.Parse(queueId))
                .Transform(GetQueueCall)
                .AddKey(queueCall => queueCall.CallId)
                .AsObservableCache();
            // Recomputes every position over the whole collection on each cache change and
            // whenever a call's state changes. It is subscribed before the observer, so the first
            // items the observer gets already have positions.
            var positions = queueCalls.Connect()
                .AutoRefreshOnObservable(queueCall => queueCall.QueueCallStateChanged)
                .ToCollection()
                .Subscribe(SetPositions);
            // Disposing the subscription stops the position updates and the forwarding and
            // releases the cache.
            return new CompositeDisposable(positions, queueCalls.Connect().SubscribeSafe(observer), queueCalls);
        });

    /// <summary>
    /// The same UCI statistics object yields the same wrapper, so repeated calls share one live
    /// object.
    /// </summary>
    public OneHubQueueStatistics GetQueueStatistics(string queueId) =>
        _queueStatistics.GetValue(UciQueueService.GetUciQueueStatistics(int.Parse(queueId)), CreateQueueStatistics);

    public async Task GrabQueueCallAsync(string queueId, string callId)
    {
        // The primary phone is looked up first, so a non-numeric queue id only throws after that
        // lookup.
        var phoneId = await UciPhoneService.GetPrimaryPhoneIdAsync();
        Logger.Info($"{queueId}, {phoneId}, {callId}");
        await UciQueueService.GrabQueueCallAsync(int.Parse(queueId), phoneId, callId);
    }

    private OneHubQueueCall GetQueueCall(UciQueueCall uciQueueCall) => _queueCalls.GetValue(uciQueueCall, CreateQueueCall);

    private OneHubQueueAgent GetQueueAgent(UciQueueAgent uciQueueAgent) => _queueAgents.GetValue(uciQueueAgent, CreateQueueAgent);

    private static OneHubQueueCall CreateQueueCall(UciQueueCall uciQueueCall)
    {
        // BotOutput always starts empty here.
        var queueCall = new OneHubQueueCall
        {
            CallId = uciQueueCall.CallId,
            QueueId = uciQueueCall.QueueAccountId.ToString(),
            Name = uciQueueCall.Name,
            Number = uciQueueCall.Number,
            IncomingTime = uciQueueCall.IncomingTime,
            ConnectedTime = uciQueueCall.ConnectedTime,
            BotOutput = new Dictionary<string, string>(),
            QueueCallState = GetQueueCallState(uciQueueCall.UciQueueCallState, uciQueueCall.AssociatedQueueAgentAccountIds)
        };
        // CombineLatest needs a value from both streams; StartWith gives each its current one, so
        // the state is recomputed at once and again on every change of either.
        uciQueueCall.UciQueueCallStateChanged.StartWith(uciQueueCall.UciQueueCallState)
            .CombineLatest(uciQueueCall.AssociatedQueueAgentAccountIdsChanged.StartWith(uciQueueCall.AssociatedQueueAgentAccountIds), GetQueueCallState)
            .Subscribe(queueCallState =>
            {
                // ConnectedTime is copied before the state is set, so code reacting to the state
                // change reads the current time.
                queueCall.ConnectedTime = uciQueueCall.ConnectedTime;
                queueCall.QueueCallState = queueCallState;
            });
        return queueCall;
    }

    /// <summary>
    /// Connected wins. Otherwise any associated agents make the call ringing, while null or an
    /// empty list leaves it waiting; e.g. a call that is not connected with agent ids [7] gives
    /// CallRinging.
    /// </summary>
    private static OneHubQueueCallState GetQueueCallState(UciQueueCallState uciQueueCallState, List<int>? agentAccountIds) =>
        uciQueueCallState switch
        {
            UciQueueCallState.Connected => OneHubQueueCallState.CallConnected,
            _ when agentAccountIds?.Count > 0 => OneHubQueueCallState.CallRinging,
            _ => OneHubQueueCallState.CallWaiting
        };

    /// <summary>
    /// Not static because it maps the agent's call through GetQueueCall, sharing wrappers with
    /// ConnectQueueCalls.
    /// </summary>
    private OneHubQueueAgent CreateQueueAgent(UciQueueAgent uciQueueAgent)
    {
        var queueAgent = new OneHubQueueAgent
        {
            Name = uciQueueAgent.Name,
            UserId = uciQueueAgent.AccountId.ToString(),
            IsLoggedOn = uciQueueAgent.UciQueueAgentState.IsLoggedIn,
            QueueCall = uciQueueAgent.UciQueueCall is { } uciQueueCall ? GetQueueCall(uciQueueCall) : null
        };
        // These streams get no StartWith; the initializer above supplies the starting values.
        uciQueueAgent.UciQueueAgentState.IsLoggedInChanged.Subscribe(isLoggedIn => queueAgent.IsLoggedOn = isLoggedIn);
        uciQueueAgent.UciQueueCallChanged.Subscribe(call => queueAgent.QueueCall = call is null ? null : GetQueueCall(call));
        return queueAgent;
    }

    private static OneHubQueueStatistics CreateQueueStatistics(UciQueueStatistics uciQueueStatistics)
    {
        var queueStatistics = new OneHubQueueStatistics();
        // Each statistic is fed its current value first, then every change.
        uciQueueStatistics.CallersInQueueChanged.StartWith(uciQueueStatistics.CallersInQueue).Subscribe(value => queueStatistics.CallersInQueue = value);
        uciQueueStatistics.FreeAgentsChanged.StartWith(uciQueueStatistics.FreeAgents).Subscribe(value => queueStatistics.FreeAgents = value);
        uciQueueStatistics.MissedCallsChanged.StartWith(uciQueueStatistics.MissedCalls).Subscribe(value => queueStatistics.MissedCalls = value);
        uciQueueStatistics.UnansweredCallsChanged.StartWith(uciQueueStatistics.UnansweredCalls).Subscribe(value => queueStatistics.UnansweredCalls = value);
        uciQueueStatistics.AverageWaitingTimeChanged.StartWith(uciQueueStatistics.AverageWaitingTime).Subscribe(value => queueStatistics.AverageWaitingTime = value);
        uciQueueStatistics.TotalCallsChanged.StartWith(uciQueueStatistics.TotalCalls).Subscribe(value => queueStatistics.TotalCalls = value);
        return queueStatistics;
    }

    private static void SetPositions(IReadOnlyCollection<OneHubQueueCall> queueCalls)
    {
        // Connected calls get 0; every other call, ringing included, gets the next number in
        // arrival order, e.g. A at 10:00 waiting, B at 10:01 connected and C at 10:02 ringing get
        // 1, 0 and 2.
        var position = 0;
        foreach (var queueCall in queueCalls.OrderBy(queueCall => queueCall.IncomingTime))
        {
            queueCall.Position = queueCall.QueueCallState == OneHubQueueCallState.CallConnected ? 0 : ++position;
        }
    }
}
