/*
 * A transcription session for one call, keyed by SessionId. Its state is published on a
 * ReplaySubject of one, so late subscribers get the last value set. The setter skips equal values,
 * so the stream carries only real changes and stays silent until the first set.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Services.Transcription.Models;

public class OneHubTranscriptionSession
{
    private OneHubTranscriptionState _transcriptionState;

    private readonly ISubject<OneHubTranscriptionState> _transcriptionStateChanged = new ReplaySubject<OneHubTranscriptionState>(1);

    public IObservable<OneHubTranscriptionState> TranscriptionStateChanged => _transcriptionStateChanged.AsObservable();

    public string CallId { get; set; }
    public string SessionId { get; set; }
    public OneHubTranscriptionState TranscriptionState
    {
        get => _transcriptionState;
        set
        {
            if (Equals(_transcriptionState, value))
            {
                return;
            }

            _transcriptionState = value;
            _transcriptionStateChanged.OnNext(value);
        }
    }

}
