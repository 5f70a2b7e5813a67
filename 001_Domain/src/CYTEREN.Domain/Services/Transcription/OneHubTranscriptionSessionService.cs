/*
 * Runs transcriptions of the user's own calls through the REST service. Starting one caches a
 * session object in a SourceCache keyed by session id, exposed by Connect, and watches the call
 * for its hangup. Pause and resume send a state string and copy the state the server returns into
 * the session. On hangup, the call and session id go into the static EndedCalls queue, which all
 * instances share, for TranscriptionOf. The transcription is then fetched again, the session is
 * dropped from the cache, and TranscriptionReady announces it if the server marks it ready.
 * Services are resolved through EnsureService when first needed.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using NLog;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Services.Transcription.Models;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.Transcription;

/// <summary>
/// The transcription sessions of the own calls at the PBX: started, paused and resumed while the call runs; when the call
/// ends the session is over and the PBX's transcription is announced as ready.
/// </summary>
public class OneHubTranscriptionSessionService : IOneHubTranscriptionSessionService
{
    /// <summary>
    /// These strings are sent to set a state and are also the values ToTranscriptionState
    /// recognises.
    /// </summary>
    private const string Processing = "Processing";
    private const string Paused = "Paused";

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>The transcribed calls that ended, with their sessions: the call list entry of such a call (same peer, same
    /// length) shows its transcription.</summary>
    private static readonly ConcurrentQueue<(CallParticipant CallParticipant, string SessionId)> EndedCalls = new();

    /// <summary>
    /// If the server returns a session id that is already cached, the start reuses that object and
    /// does not watch the call a second time.
    /// </summary>
    private readonly SourceCache<OneHubTranscriptionSession, string> _sessions = new(session => session.SessionId);
    /// <summary>
    /// A plain Subject replays nothing, so a subscriber that joins after an announcement misses it.
    /// </summary>
    private readonly ISubject<OneHubTranscriptionContent?> _transcriptionReady = new Subject<OneHubTranscriptionContent?>();
    private IRestCallsService? _restCallsService;
    private IPhoneService? _phoneService;

    public OneHubTranscriptionSessionService(IRestCallsService? restCallsService = null, IPhoneService? phoneService = null)
    {
        _restCallsService = restCallsService;
        _phoneService = phoneService;
    }

    public IObservable<OneHubTranscriptionContent?> TranscriptionReady => _transcriptionReady.AsObservable();

    public IObservable<IChangeSet<OneHubTranscriptionSession, string>> Connect() => _sessions.Connect();

    public async Task<OneHubTranscriptionSession> StartTranscriptionAsync(string uciCallId)
    {
        _restCallsService = _restCallsService.EnsureService();
        _phoneService = _phoneService.EnsureService();

        // A null result means the start failed, and it is turned into an exception.
        var transcription = await _restCallsService.StartTranscriptionAsync(uciCallId)
                            ?? throw new InvalidOperationException($"The transcription of UCI call {uciCallId} could not be started");
        Logger.Info($"Transcription {transcription.SessionId} of UCI call {uciCallId} started");

        var lookup = _sessions.Lookup(transcription.SessionId);
        var session = lookup.HasValue ? lookup.Value : null;
        if (session == null)
        {
            session = new OneHubTranscriptionSession { SessionId = transcription.SessionId, CallId = uciCallId };
            _sessions.AddOrUpdate(session);
            WatchCallEnd(session);
        }

        // Runs for both new and reused sessions so the server's state wins; the setter emits only
        // if the state actually changed.
        session.TranscriptionState = ToTranscriptionState(transcription.State);
        return session;
    }

    public Task PauseTranscriptionAsync(OneHubTranscriptionSession transcriptionSession) => SetStateAsync(transcriptionSession, Paused);

    public Task ResumeTranscriptionAsync(OneHubTranscriptionSession transcriptionSession) => SetStateAsync(transcriptionSession, Processing);

    private async Task SetStateAsync(OneHubTranscriptionSession transcriptionSession, string state)
    {
        _restCallsService = _restCallsService.EnsureService();
        var transcription = await _restCallsService.SetTranscriptionStateAsync(transcriptionSession.SessionId, state);
        // On a null result the local state is left unchanged and only a warning is logged.
        if (transcription == null)
        {
            Logger.Warn($"Transcription {transcriptionSession.SessionId} refused the state {state}");
            return;
        }

        transcriptionSession.TranscriptionState = ToTranscriptionState(transcription.State);
    }

    /// <summary>When the transcribed call hangs up, the session is over: its transcription is ready at the PBX.</summary>
    private void WatchCallEnd(OneHubTranscriptionSession session)
    {
        CallParticipant? callParticipant;
        // The binding's subscription ends with this block, so only the call groups bound while it
        // was open are searched, and only once.
        using (_phoneService!.Connect().Bind(out ReadOnlyObservableCollection<CallGroup> callGroups).Subscribe())
        {
            callParticipant = callGroups.SelectMany(callGroup => callGroup.CallParticipants)
                .FirstOrDefault(participant => participant.CallId == session.CallId);
        }

        // Without the call no hangup watch is set up, so nothing in this class removes the session
        // later.
        if (callParticipant == null)
        {
            Logger.Warn($"UCI call {session.CallId} of transcription {session.SessionId} is not among the own calls");
            return;
        }

        // FirstAsync reacts to the first hangup only and then completes. The enqueue happens
        // before the fetch, so TranscriptionOf can match the call even if the fetch fails. On an
        // error, only a log entry is written and the session stays cached.
        callParticipant.UciCallStateChanged
            .FirstAsync(state => state == UciCallState.CallStateHangup)
            .Do(_ => EndedCalls.Enqueue((callParticipant, session.SessionId)))
            .SelectMany(_ => _restCallsService!.GetTranscriptionAsync(session.SessionId))
            .Subscribe(transcription =>
            {
                // The session is removed whatever the fetch returned, including null or a
                // transcription that is not ready.
                _sessions.Remove(session);
                if (transcription?.IsReady == true)
                {
                    _transcriptionReady.OnNext(new OneHubTranscriptionContent { SessionId = transcription.SessionId, Title = transcription.Title });
                }
            }, exception => Logger.Error(exception));
    }

    /// <summary>The session of the transcribed call that the call list entry of the peer number and length stands for, if any.</summary>
    internal static string? TranscriptionOf(string peerNumber, TimeSpan duration) =>
        EndedCalls.LastOrDefault(call => call.CallParticipant.PeerNumber == peerNumber
                                         && TimeSpan.FromSeconds(call.CallParticipant.Duration / 1000) == duration).SessionId;

    /// <summary>
    /// "Processing" and "Paused" map to their states, and any other string, null included, maps to
    /// None; this mapping never yields Aborted.
    /// </summary>
    private static OneHubTranscriptionState ToTranscriptionState(string state) => state switch
    {
        Processing => OneHubTranscriptionState.Processing,
        Paused => OneHubTranscriptionState.Paused,
        _ => OneHubTranscriptionState.None
    };
}
