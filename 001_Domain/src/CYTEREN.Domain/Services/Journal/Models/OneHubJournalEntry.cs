/*
 * Describes one call of the journal, with an observable comment, called-back mark and name, so
 * views can follow changes on an entry that stays in place.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Common;

namespace CYTEREN.Domain.Services.Journal.Models;

public class OneHubJournalEntry
{
    private OneHubJournalCalledBack? _calledBack;
    private OneHubJournalComment? _comment;
    private string _name;

    /// <summary>
    /// Each change subject replays its latest value, so a subscriber that arrives after the entry
    /// was built still receives the current comment, mark or name.
    /// </summary>
    private readonly ISubject<OneHubJournalCalledBack?> _calledBackChanged = new ReplaySubject<OneHubJournalCalledBack?>(1);
    private readonly ISubject<OneHubJournalComment?> _commentChanged = new ReplaySubject<OneHubJournalComment?>(1);
    private readonly ISubject<string> _nameChanged = new ReplaySubject<string>(1);

    public IObservable<OneHubJournalCalledBack?> CalledBackChanged => _calledBackChanged.AsObservable();
    public IObservable<OneHubJournalComment?> CommentChanged => _commentChanged.AsObservable();
    public IObservable<string> NameChanged => _nameChanged.AsObservable();

    public OneHubJournalEntryAnswerType AnswerType { get; set; }
    public OneHubCallDirection CallDirection { get; set; }
    public OneHubJournalCalledBack? CalledBack
    {
        get => _calledBack;
        set
        {
            // Comment and called-back objects are compared by reference, so assigning a new object
            // with the same content still emits; UpdateMarks only assigns when the text or flag
            // differs.
            if (Equals(_calledBack, value))
            {
                return;
            }

            _calledBack = value;
            _calledBackChanged.OnNext(value);
        }
    }

    public string ChatId { get; set; }
    public OneHubJournalComment? Comment
    {
        get => _comment;
        set
        {
            if (Equals(_comment, value))
            {
                return;
            }

            _comment = value;
            _commentChanged.OnNext(value);
        }
    }

    public TimeSpan Duration { get; set; }
    public string GroupCallAnsweredBy { get; set; }
    public string GroupId { get; set; }
    public string GroupName { get; set; }
    public string Id { get; set; }
    public string Name
    {
        get => _name;
        set
        {
            // Strings compare by value, so setting the same name again emits nothing; the first
            // assignment, even of an empty string, emits because the field starts null.
            if (Equals(_name, value))
            {
                return;
            }

            _name = value;
            _nameChanged.OnNext(value);
        }
    }

    public OneHubRemoteParticipant RemoteParticipant { get; set; }
    public DateTime StartTimestamp { get; set; }
    public string TranscriptionId { get; set; }
    public string VoiceMailId { get; set; }
}
