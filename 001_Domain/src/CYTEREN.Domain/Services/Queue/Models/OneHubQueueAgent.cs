/*
 * A queue agent with name, user id, logged-on state and current queue call; the last two each have
 * a stream that replays its last value.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Services.Queue.Models;

public class OneHubQueueAgent
{
    private bool _isLoggedOn;
    private OneHubQueueCall? _queueCall;

    private readonly ISubject<bool> _loggedInChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<OneHubQueueCall?> _uciQueueCallChanged = new ReplaySubject<OneHubQueueCall?>(1);

    public IObservable<bool> LoggedInChanged => _loggedInChanged.AsObservable();
    public IObservable<OneHubQueueCall?> UciQueueCallChanged => _uciQueueCallChanged.AsObservable();

    /// <summary>
    /// Unlike the other models, these setters publish on every assignment, an equal value included,
    /// and QueueCall publishes null as well.
    /// </summary>
    public bool IsLoggedOn
    {
        get => _isLoggedOn;
        set
        {
            _isLoggedOn = value;
            _loggedInChanged.OnNext(value);
        }
    }

    /// <summary>The queue call the agent's phone has, null when it has none.</summary>
    public OneHubQueueCall? QueueCall
    {
        get => _queueCall;
        set
        {
            _queueCall = value;
            _uciQueueCallChanged.OnNext(value);
        }
    }

    public string Name { get; set; }
    public string UserId { get; set; }
}
