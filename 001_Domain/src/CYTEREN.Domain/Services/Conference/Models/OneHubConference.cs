/*
 * Holds one conference with change notification on five properties: CanStart,
 * ConferenceParticipants, IsModerator, Name and StartTime. Each of these setters ignores a value
 * equal to the current one. Otherwise it stores the value and pushes it to a replay subject, so
 * each Changed stream emits only real changes.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Services.Conference.Models;

public class OneHubConference
{
    private bool _canStart;
    private List<OneHubConferenceParticipant> _conferenceParticipants;
    private bool _isModerator;
    private string _name;
    private DateTime _startTime;

    /// <summary>
    /// Each subject replays only its last value, so a late subscriber gets the current value at
    /// once. Nothing is replayed until the property is first set to something different from its
    /// default.
    /// </summary>
    private readonly ISubject<bool> _canStartChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<List<OneHubConferenceParticipant>> _conferenceParticipantsChanged = new ReplaySubject<List<OneHubConferenceParticipant>>(1);
    private readonly ISubject<bool> _isModeratorChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<string> _nameChanged = new ReplaySubject<string>(1);
    private readonly ISubject<DateTime> _startTimeChanged = new ReplaySubject<DateTime>(1);

    public IObservable<bool> CanStartChanged => _canStartChanged.AsObservable();
    public IObservable<List<OneHubConferenceParticipant>> ConferenceParticipantsChanged => _conferenceParticipantsChanged.AsObservable();
    public IObservable<bool> IsModeratorChanged => _isModeratorChanged.AsObservable();
    public IObservable<string> NameChanged => _nameChanged.AsObservable();
    public IObservable<DateTime> StartTimeChanged => _startTimeChanged.AsObservable();

    public bool CanStart
    {
        get => _canStart;
        set
        {
            // The default is false, so setting CanStart to false on a new object emits nothing.
            // The same holds for IsModerator, and for StartTime set to default(DateTime).
            if (Equals(_canStart, value))
            {
                return;
            }

            _canStart = value;
            _canStartChanged.OnNext(value);
        }
    }

    public List<OneHubConferenceParticipant> ConferenceParticipants
    {
        get => _conferenceParticipants;
        set
        {
            // List<T> compares by reference here. Assigning a new list with the same items emits,
            // while changing the current list in place emits nothing.
            if (Equals(_conferenceParticipants, value))
            {
                return;
            }

            _conferenceParticipants = value;
            _conferenceParticipantsChanged.OnNext(value);
        }
    }

    /// <summary>
    /// ConferenceState, Id and Recurrence are plain properties with no change stream.
    /// </summary>
    public OneHubConferenceState ConferenceState { get; set; }
    public string Id { get; set; }
    public bool IsModerator
    {
        get => _isModerator;
        set
        {
            if (Equals(_isModerator, value))
            {
                return;
            }

            _isModerator = value;
            _isModeratorChanged.OnNext(value);
        }
    }

    public string Name
    {
        get => _name;
        set
        {
            if (Equals(_name, value))
            {
                return;
            }

            _name = value;
            _nameChanged.OnNext(value);
        }
    }

    public OneHubRecurrence Recurrence { get; set; }
    public DateTime StartTime
    {
        get => _startTime;
        set
        {
            if (Equals(_startTime, value))
            {
                return;
            }

            _startTime = value;
            _startTimeChanged.OnNext(value);
        }
    }

}
