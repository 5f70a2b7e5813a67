/*
 * Holds the display data of one voicemail. The Name and VoicemailFolder setters publish to
 * one-slot replay subjects, and only when the value actually changes. As a result, a late
 * subscriber gets the latest value at once and never sees repeats.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CYTEREN.Domain.Services.Common;

namespace CYTEREN.Domain.Services.Voicemail.Models;

public class OneHubVoicemailEntry
{
    private string _name;
    private OneHubVoicemailFolder _voicemailFolder;

    /// <summary>
    /// A ReplaySubject of size one replays the last folder to each new subscriber. Before the first
    /// set, it replays nothing.
    /// </summary>
    private readonly ISubject<OneHubVoicemailFolder> _voiceMailFolderChanged = new ReplaySubject<OneHubVoicemailFolder>(1);
    private readonly ISubject<string> _nameChanged = new ReplaySubject<string>(1);

    public IObservable<string> NameChanged => _nameChanged.AsObservable();

    public string Duration { get; set; }
    public string GroupName { get; set; }
    public string Id { get; set; }
    public bool IsGroupCall { get; set; }
    public string Name
    {
        get => _name;
        set
        {
            // Setting the same name publishes nothing. The first set from null to an empty string
            // does publish.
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
    public IObservable<OneHubVoicemailFolder> VoiceMailFolderChanged => _voiceMailFolderChanged.AsObservable();
    public OneHubVoicemailFolder VoicemailFolder
    {
        get => _voicemailFolder;
        set
        {
            // Enum aliases share values, so setting Old when Archive is already set counts as
            // equal and publishes nothing.
            if (Equals(_voicemailFolder, value))
            {
                return;
            }

            _voicemailFolder = value;
            _voiceMailFolderChanged.OnNext(value);
        }
    }
}
