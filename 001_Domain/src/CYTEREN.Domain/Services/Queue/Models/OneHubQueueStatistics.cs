/*
 * Live counters of a queue. Each of the six integer properties stores its value and pushes it
 * through its own BehaviorSubject, but only when it differs from the stored one. The subject is
 * exposed as an observable. Unlike the replay subjects of the queue call, each subject starts with
 * 0, so a subscriber gets a value at once even before anything is set, then every later change.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Services.Queue.Models;

public class OneHubQueueStatistics
{
    private int _averageWaitingTime;
    private int _callersInQueue;
    private int _freeAgents;
    private int _missedCalls;
    private int _totalCalls;
    private int _unansweredCalls;

    /// <summary>
    /// Each subject's seed of 0 matches its field's default, so the first value a stream gives
    /// equals what the getter returns before any set.
    /// </summary>
    private readonly ISubject<int> _averageWaitingTimeChanged = new BehaviorSubject<int>(0);
    private readonly ISubject<int> _callersInQueueChanged = new BehaviorSubject<int>(0);
    private readonly ISubject<int> _freeAgentsChanged = new BehaviorSubject<int>(0);
    private readonly ISubject<int> _missedCallsChanged = new BehaviorSubject<int>(0);
    private readonly ISubject<int> _totalCallsChanged = new BehaviorSubject<int>(0);
    private readonly ISubject<int> _unansweredCallsChanged = new BehaviorSubject<int>(0);

    /// <summary>
    /// AsObservable hides the subject, so subscribers cannot push values of their own.
    /// </summary>
    public IObservable<int> AverageWaitingTimeChanged => _averageWaitingTimeChanged.AsObservable();
    public IObservable<int> CallersInQueueChanged => _callersInQueueChanged.AsObservable();
    public IObservable<int> FreeAgentsChanged => _freeAgentsChanged.AsObservable();
    public IObservable<int> MissedCallsChanged => _missedCallsChanged.AsObservable();
    public IObservable<int> TotalCallsChanged => _totalCallsChanged.AsObservable();
    public IObservable<int> UnansweredCallsChanged => _unansweredCallsChanged.AsObservable();

    public int AverageWaitingTime
    {
        get => _averageWaitingTime;
        set
        {
            // Setting 0 before any other value publishes nothing, since the subject already holds
            // 0. Setting 5 and then 5 again publishes 5 once.
            if (Equals(_averageWaitingTime, value))
            {
                return;
            }

            // The field is written before OnNext, so a subscriber that reads the property during
            // the notification sees the new value.
            _averageWaitingTime = value;
            _averageWaitingTimeChanged.OnNext(value);
        }
    }

    public int CallersInQueue
    {
        get => _callersInQueue;
        set
        {
            if (Equals(_callersInQueue, value))
            {
                return;
            }

            _callersInQueue = value;
            _callersInQueueChanged.OnNext(value);
        }
    }

    public int FreeAgents
    {
        get => _freeAgents;
        set
        {
            if (Equals(_freeAgents, value))
            {
                return;
            }

            _freeAgents = value;
            _freeAgentsChanged.OnNext(value);
        }
    }

    public int MissedCalls
    {
        get => _missedCalls;
        set
        {
            if (Equals(_missedCalls, value))
            {
                return;
            }

            _missedCalls = value;
            _missedCallsChanged.OnNext(value);
        }
    }

    public int TotalCalls
    {
        get => _totalCalls;
        set
        {
            if (Equals(_totalCalls, value))
            {
                return;
            }

            _totalCalls = value;
            _totalCallsChanged.OnNext(value);
        }
    }

    public int UnansweredCalls
    {
        get => _unansweredCalls;
        set
        {
            if (Equals(_unansweredCalls, value))
            {
                return;
            }

            _unansweredCalls = value;
            _unansweredCallsChanged.OnNext(value);
        }
    }

}
