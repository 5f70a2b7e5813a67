using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Services.Call.Models;

namespace CYTEREN.Domain.Services.Call.Phone.Models;

/// <summary>The participant as the newer layer names it: its UCI values in the newer layer's terms.</summary>
public partial class CallParticipant
{
    /// <summary>
    /// A value stored under this key becomes Note, and no value under it ever goes into BotOutput.
    /// </summary>
    private const string NoteKey = "Note";

    /// <summary>
    /// Replays the latest value to late subscribers, but emits nothing until the first change.
    /// </summary>
    private readonly ISubject<string> _noteChanged = new ReplaySubject<string>(1);
    private readonly ISubject<Dictionary<string, string>> _botOutputChanged = new ReplaySubject<Dictionary<string, string>>(1);

    public string CallId => UciCallId;

    public OneHubCallState CallState => this.ToOneHubCallState();
    /// <summary>
    /// CallState is recomputed whenever any of the four sources emits. The replayed values of those
    /// subjects can repeat one result, and DistinctUntilChanged drops the repeats.
    /// </summary>
    public IObservable<OneHubCallState> CallStateChanged => Observable.Merge(UciCallStateChanged.Select(_ => Unit.Default),
            IsCallbackOnBusyPossibleChanged.Select(_ => Unit.Default), IsConsultationCallChanged.Select(_ => Unit.Default),
            ConsultationCallReferenceChanged.Select(_ => Unit.Default))
        .Select(_ => CallState).DistinctUntilChanged();

    /// <summary>
    /// Before any update IsCaller is false, so a new participant reads as Inbound.
    /// </summary>
    public OneHubCallDirection CallDirection => IsCaller ? OneHubCallDirection.Outgoing : OneHubCallDirection.Inbound;

    public OneHubForwardType ForwardType => UciForwardType.ToOneHubForwardType();
    public IObservable<OneHubForwardType> ForwardTypeChanged => UciForwardTypeChanged.Select(forwardType => forwardType.ToOneHubForwardType());

    public bool IsOpenDoorPossible => IsDoorLineCall;
    public IObservable<bool> IsOpenDoorPossibleChanged => IsDoorLineCallChanged;

    public bool IsOwnConferenceAdmin => IsConferenceAdmin;
    public bool IsOwnConferenceParticipant => IsOwnConferenceCall;
    public IObservable<bool> IsOwnConferenceParticipantChanged => IsOwnConferenceCallChanged;
    public bool IsListeningToConference => IsConferenceListening;
    public bool IsMutedInConference => IsConferenceMuted;
    public bool IsTalkingInConference => IsConferenceTalking;

    /// <summary>The user on the other side, known by the jabber id the PBX names.</summary>
    public string PeerUserId => PeerJabberId;
    public IObservable<string> PeerUserIdChanged => PeerJabberIdChanged;

    /// <summary>True once the participant was connected (a call that ends without it was missed).</summary>
    public bool WasConnected => _wasConnected;

    /// <summary>The destination of a blind transfer that came back unanswered: the forwarder of the returned call.</summary>
    public string ReturnedBlindTransferDestination =>
        UciForwardType == UciForwardType.CallBlindTransferReturn ? ForwarderNumber : string.Empty;
    /// <summary>
    /// StartWith lets the result emit even if the forwarder number was never set. No value comes
    /// out until the forward type has been set once.
    /// </summary>
    public IObservable<string> ReturnedBlindTransferDestinationChanged =>
        UciForwardTypeChanged.CombineLatest(ForwarderNumberChanged.StartWith(ForwarderNumber),
                (forwardType, forwarderNumber) => forwardType == UciForwardType.CallBlindTransferReturn ? forwarderNumber : string.Empty)
            .DistinctUntilChanged();

    public string Note { get; private set; } = string.Empty;
    public IObservable<string> NoteChanged => _noteChanged.AsObservable();

    /// <summary>The call data that the PBX keeps for the call besides the note (e.g. what a queue bot asked the caller).</summary>
    public Dictionary<string, string> BotOutput { get; private set; } = new();
    public IObservable<Dictionary<string, string>> IsBotOutputChanged => _botOutputChanged.AsObservable();

    /// <summary>Takes a value of the call data that the PBX keeps for the call.</summary>
    internal void SetCallData(string key, string value)
    {
        if (key == NoteKey)
        {
            // NoteChanged fires only when the note differs.
            if (value == Note) return;
            Note = value;
            _noteChanged.OnNext(value);
            return;
        }

        // A new dictionary replaces the old one, so dictionaries already emitted are never
        // mutated. Writing the same key and value emits again.
        BotOutput = new Dictionary<string, string>(BotOutput) { [key] = value };
        _botOutputChanged.OnNext(BotOutput);
    }
}
