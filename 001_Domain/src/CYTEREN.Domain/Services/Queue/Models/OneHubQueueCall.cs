/*
 * A call waiting in or handled by a queue. Its position and state publish changes through
 * one-value replay subjects, and the other members are plain properties. Each setter returns early
 * on an equal value, so subscribers see only real changes, and a late subscriber receives the
 * latest published value.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Services.Queue.Models;

public class OneHubQueueCall
{
    private int _position;
    private OneHubQueueCallState? _queueCallState;

    private readonly ISubject<int> _positionChanged = new ReplaySubject<int>(1);
    private readonly ISubject<OneHubQueueCallState> _queueCallStateChanged = new ReplaySubject<OneHubQueueCallState>(1);

    public IObservable<int> PositionChanged => _positionChanged.AsObservable();
    public IObservable<OneHubQueueCallState> QueueCallStateChanged => _queueCallStateChanged.AsObservable();

    public Dictionary<string, string> BotOutput { get; set; }
    public string CallId { get; set; }
    public DateTime ConnectedTime { get; set; }
    public DateTime IncomingTime { get; set; }
    public string Name { get; set; }
    public string Number { get; set; }
    public int Position
    {
        get => _position;
        set
        {
            // Position starts at 0, so a first set to 0 publishes nothing.
            if (Equals(_position, value))
            {
                return;
            }

            _position = value;
            _positionChanged.OnNext(value);
        }
    }

    public OneHubQueueCallState QueueCallState
    {
        get => _queueCallState.GetValueOrDefault();
        set
        {
            // The field is nullable, so the first assignment of any state counts as a change and
            // is published, even CallWaiting, the enum's 0. Until then the getter returns
            // CallWaiting.
            if (Equals(_queueCallState, value))
            {
                return;
            }

            _queueCallState = value;
            _queueCallStateChanged.OnNext(value);
        }
    }

    public string QueueId { get; set; }
}
