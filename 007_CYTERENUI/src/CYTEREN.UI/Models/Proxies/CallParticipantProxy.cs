/*
 * Mirrors one CallParticipant as a set of bindable properties for the UI. The constructor copies
 * every tracked field from the participant, then passes each of the participant's change streams
 * to Track with a setter lambda and the shared _cleanUp container. Later domain changes therefore
 * land in the same properties, where SetAndRaise raises PropertyChanged only if the value differs
 * from what is stored. Most properties are plain copies, but two differ: IsConferenceParticipant
 * is derived from whether a conference room id is present, and PeerName refuses empty values. The
 * identity members at the bottom read through to the wrapped participant without notification, and
 * Dispose ends the tracking.
 */
namespace CYTEREN.UI.Models.Proxies;

using DynamicData.Binding;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.UI.Helper.Extensions;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

public sealed class CallParticipantProxy : AbstractNotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Set by the first Dispose call so repeated calls do nothing.
    /// </summary>
    private bool _disposed;
    
    /// <summary>
    /// The wrapped domain object, exposed internally so other UI code can reach the model behind a
    /// proxy. The read-through identity properties below also depend on it.
    /// </summary>
    internal CallParticipant CallParticipant { get; }

    #region Private Fields

    private bool _isCallbackOnBusyPossible;
    private bool _isOpenDoorPossible;
    private string? _doorLineDtmfCode;
    private string? _doorLineCamUrl;
    private OneHubCallState _callState;
    private string? _ownNumber;
    private string? _ownName;
    private string? _peerNumber;
    private string? _peerName;
    private string? _peerUserId;
    private string? _peerAvatarHash;
    private string? _forwarderName;
    private string? _forwarderNumber;
    private string? _consultationCallReference;
    private OneHubForwardType _forwardType;
    private DateTime _connectedTimestamp;
    private bool _isAnswerCallPossible;
    private bool _isGrabVoicemailBoxCallPossible;
    private bool _isResumeCallPossible;
    private bool _isMonitoringCall;
    private bool _isConsultationCall;
    private bool _isConferencePossible;
    private bool _isOwnConferenceParticipant;
    private bool _isConferenceAdmin;
    private bool _isConferenceParticipant;
    private bool _isConferenceListening;
    private bool _isConferenceMuted;
    private bool _doesWantToSpeakToConference;
    private bool _isConferenceTalking;
    private bool _isPlayDtmfPossible;
    private string? _returnedBlindTransferDestination;
    private string? _note;
    /// <summary>
    /// Held by reference. SetAndRaise compares dictionaries with default equality, which is
    /// reference equality, so mutating the same dictionary in place raises no notification; only
    /// assigning a different instance does.
    /// </summary>
    private Dictionary<string, string>? _botOutput;

    #endregion

    #region Public Properties - Model
    public bool IsCallbackOnBusyPossible
    {
        get => _isCallbackOnBusyPossible;
        set => SetAndRaise(ref _isCallbackOnBusyPossible, value);
    }
    public bool IsOpenDoorPossible
    {
        get => _isOpenDoorPossible;
        set => SetAndRaise(ref _isOpenDoorPossible, value);
    }
    public string? DoorLineDtmfCode
    {
        get => _doorLineDtmfCode;
        set => SetAndRaise(ref _doorLineDtmfCode, value);
    }
    public string? DoorLineCamUrl
    {
        get => _doorLineCamUrl;
        set => SetAndRaise(ref _doorLineCamUrl, value);
    }
    public OneHubCallState CallState
    {
        get => _callState;
        set => SetAndRaise(ref _callState, value);
    }
    public string? OwnNumber
    {
        get => _ownNumber;
        set => SetAndRaise(ref _ownNumber, value);
    }
    public string? OwnName
    {
        get => _ownName;
        set => SetAndRaise(ref _ownName, value);
    }
    public string? PeerNumber
    {
        get => _peerNumber;
        set => SetAndRaise(ref _peerNumber, value);
    }
    /// <summary>
    /// Unlike the other setters, this one ignores null and empty strings and keeps the previous
    /// name. For example, if the name is "Desk" and PeerNameChanged then pushes "", PeerName stays
    /// "Desk". If the participant starts with no name, the field simply remains null until a
    /// non-empty value arrives.
    /// </summary>
    public string? PeerName
    {
        get => _peerName;
        set
        {
            if (string.IsNullOrEmpty(value)) return;
            SetAndRaise(ref _peerName, value);
        }
    }
    /// <summary>
    /// Each remaining model property follows the same pattern: it is seeded in the constructor,
    /// then kept current by one tracked change stream.
    /// </summary>
    public string? PeerUserId
    {
        get => _peerUserId;
        set => SetAndRaise(ref _peerUserId, value);
    }
    public string? PeerAvatarHash
    {
        get => _peerAvatarHash;
        set => SetAndRaise(ref _peerAvatarHash, value);
    }
    public string? ConsultationCallReference
    {
        get => _consultationCallReference;
        set => SetAndRaise(ref _consultationCallReference, value);
    }
    public string? ForwarderName
    {
        get => _forwarderName;
        set => SetAndRaise(ref _forwarderName, value);
    }
    public string? ForwarderNumber
    {
        get => _forwarderNumber;
        set => SetAndRaise(ref _forwarderNumber, value);
    }
    public OneHubForwardType ForwardType
    {
        get => _forwardType;
        set => SetAndRaise(ref _forwardType, value);
    }
    public DateTime ConnectedTimestamp
    {
        get => _connectedTimestamp;
        set => SetAndRaise(ref _connectedTimestamp, value);
    }
    public bool IsMonitoringCall
    {
        get => _isMonitoringCall;
        set => SetAndRaise(ref _isMonitoringCall, value);
    }
    public bool IsAnswerCallPossible
    {
        get => _isAnswerCallPossible;
        set => SetAndRaise(ref _isAnswerCallPossible, value);
    }
    public bool IsGrabVoicemailBoxCallPossible
    {
        get => _isGrabVoicemailBoxCallPossible;
        set => SetAndRaise(ref _isGrabVoicemailBoxCallPossible, value);
    }
    public bool IsResumeCallPossible
    {
        get => _isResumeCallPossible;
        set => SetAndRaise(ref _isResumeCallPossible, value);
    }
    public bool IsConsultationCall
    {
        get => _isConsultationCall;
        set => SetAndRaise(ref _isConsultationCall, value);
    }
    public bool IsConferencePossible
    {
        get => _isConferencePossible;
        set => SetAndRaise(ref _isConferencePossible, value);
    }
    public bool IsOwnConferenceParticipant
    {
        get => _isOwnConferenceParticipant;
        set => SetAndRaise(ref _isOwnConferenceParticipant, value);
    }
    public bool IsConferenceAdmin
    {
        get => _isConferenceAdmin;
        set => SetAndRaise(ref _isConferenceAdmin, value);
    }
    public bool IsConferenceParticipant
    {
        get => _isConferenceParticipant;
        set => SetAndRaise(ref _isConferenceParticipant, value);
    }
    public bool IsConferenceListening
    {
        get => _isConferenceListening;
        set => SetAndRaise(ref _isConferenceListening, value);
    }
    public bool IsConferenceMuted
    {
        get => _isConferenceMuted;
        set => SetAndRaise(ref _isConferenceMuted, value);
    }
    public bool DoesWantToSpeakToConference
    {
        get => _doesWantToSpeakToConference;
        set => SetAndRaise(ref _doesWantToSpeakToConference, value);
    }
    public bool IsConferenceTalking
    {
        get => _isConferenceTalking;
        set => SetAndRaise(ref _isConferenceTalking, value);
    }
    public bool IsPlayDtmfPossible
    {
        get => _isPlayDtmfPossible;
        set => SetAndRaise(ref _isPlayDtmfPossible, value);
    }
    public string? ReturnedBlindTransferDestination
    {
        get => _returnedBlindTransferDestination;
        set => SetAndRaise(ref _returnedBlindTransferDestination, value);
    }
    public string? Note
    {
        get => _note;
        set => SetAndRaise(ref _note, value);
    }
    /// <summary>
    /// Holds whatever dictionary instance the participant last supplied; see the field note on why
    /// in-place edits go unnoticed.
    /// </summary>
    public Dictionary<string, string>? BotOutput
    {
        get => _botOutput;
        set => SetAndRaise(ref _botOutput, value);
    }
    #endregion

    #region Public Properties - Calls

    /// <summary>
    /// These three read through to CallParticipant on every access and never raise PropertyChanged,
    /// so bindings see their value at bind time only.
    /// </summary>
    public string? CallParticipantId => CallParticipant.CallParticipantId;
    public string? UciCallId => CallParticipant.CallId;
    public OneHubCallDirection CallDirection => CallParticipant.CallDirection;

    #endregion

    /// <summary>
    /// Collects the tracked change-stream handles registered in the constructor; disposing it is
    /// what stops updates from the participant.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = new();

    #region Construction
    /// <summary>
    /// Seeding happens before any stream is tracked, so each property holds the participant's
    /// current value even if its stream never emits. Because the setters run SetAndRaise, the first
    /// assignments also raise PropertyChanged, though no UI can have subscribed to this instance
    /// yet.
    /// </summary>
    public CallParticipantProxy(CallParticipant callParticipant)
    {
        CallParticipant = callParticipant;
        IsCallbackOnBusyPossible = callParticipant.IsCallbackOnBusyPossible;
        IsOpenDoorPossible = callParticipant.IsOpenDoorPossible;
        DoorLineCamUrl = callParticipant.DoorLineCamUrl;
        DoorLineDtmfCode = callParticipant.DoorLineDtmfCode;
        CallState = callParticipant.CallState;
        OwnNumber = callParticipant.OwnNumber;
        OwnName = callParticipant.OwnName;
        PeerNumber = callParticipant.PeerNumber;
        // Goes through the filtering setter, so a null or empty starting name leaves _peerName
        // null.
        PeerName = callParticipant.PeerName;
        PeerUserId = callParticipant.PeerUserId;
        PeerAvatarHash = callParticipant.PeerAvatarHash;
        ConsultationCallReference = callParticipant.ConsultationCallReference;
        ForwarderNumber = callParticipant.ForwarderNumber;
        ForwarderName = callParticipant.ForwarderName;
        ForwardType = callParticipant.ForwardType;
        ConnectedTimestamp = callParticipant.ConnectedTimestamp;
        IsMonitoringCall = callParticipant.IsMonitoringCall;
        IsAnswerCallPossible = callParticipant.IsAnswerCallPossible;
        IsGrabVoicemailBoxCallPossible = callParticipant.IsGrabVoicemailBoxCallPossible;
        IsResumeCallPossible = callParticipant.IsResumeCallPossible;
        IsConferencePossible = callParticipant.IsConferencePossible;
        IsConsultationCall = callParticipant.IsConsultationCall;
        IsOwnConferenceParticipant = callParticipant.IsOwnConferenceParticipant;
        // Seeded from IsOwnConferenceAdmin but kept current by IsConferenceAdminChanged, the only
        // property whose seed and update come from differently named members.
        IsConferenceAdmin = callParticipant.IsOwnConferenceAdmin;
        // Derived rather than copied: a null or empty ConferenceRoomId gives false, and any
        // non-empty id gives true.
        IsConferenceParticipant = !string.IsNullOrEmpty(callParticipant.ConferenceRoomId);
        IsConferenceListening = callParticipant.IsListeningToConference;
        IsConferenceMuted = callParticipant.IsMutedInConference;
        DoesWantToSpeakToConference = callParticipant.DoesWantToSpeakToConference;
        IsConferenceTalking = callParticipant.IsTalkingInConference;
        IsPlayDtmfPossible = callParticipant.IsPlayDtmfPossible;
        ReturnedBlindTransferDestination = callParticipant.ReturnedBlindTransferDestination;
        Note = callParticipant.Note;
        BotOutput = callParticipant.BotOutput;

        // Unlike the group proxy, no DistinctUntilChanged is applied here. A repeated value still
        // reaches the setter, but SetAndRaise raises nothing when it equals the stored one.
        callParticipant.IsCallbackOnBusyPossibleChanged
            .Track(value => IsCallbackOnBusyPossible = value, _cleanUp);
        callParticipant.IsOpenDoorPossibleChanged
            .Track(value => IsOpenDoorPossible = value, _cleanUp);
        callParticipant.DoorLineDtmfCodeChanged
            .Track(value => DoorLineDtmfCode = value, _cleanUp);
        callParticipant.DoorLineCamUrlChanged
            .Track(value => DoorLineCamUrl = value, _cleanUp);
        callParticipant.CallStateChanged
            .Track(value => CallState = value, _cleanUp);
        callParticipant.OwnNumberChanged
            .Track(value => OwnNumber = value, _cleanUp);
        callParticipant.OwnNameChanged
            .Track(value => OwnName = value, _cleanUp);
        callParticipant.PeerNumberChanged
            .Track(value => PeerNumber = value, _cleanUp);
        // Values pushed here still pass through the PeerName filter, so an empty update cannot
        // blank a name already shown.
        callParticipant.PeerNameChanged
            .Track(value => PeerName = value, _cleanUp);
        callParticipant.PeerUserIdChanged
            .Track(value => PeerUserId = value, _cleanUp);
        callParticipant.PeerAvatarHashChanged
            .Track(value => PeerAvatarHash = value, _cleanUp);
        callParticipant.ConsultationCallReferenceChanged
            .Track(value => ConsultationCallReference = value, _cleanUp);
        callParticipant.ForwarderNumberChanged
            .Track(value => ForwarderNumber = value, _cleanUp);
        callParticipant.ForwarderNameChanged
            .Track(value => ForwarderName = value, _cleanUp);
        callParticipant.ForwardTypeChanged
            .Track(value => ForwardType = value, _cleanUp);
        callParticipant.ConnectedTimestampChanged
            .Track(value => ConnectedTimestamp = value, _cleanUp);
        callParticipant.IsMonitoringCallChanged
            .Track(value => IsMonitoringCall = value, _cleanUp);
        callParticipant.IsAnswerCallPossibleChanged
            .Track(value => IsAnswerCallPossible = value, _cleanUp);
        callParticipant.IsGrabVoicemailBoxCallPossibleChanged
            .Track(value => IsGrabVoicemailBoxCallPossible = value, _cleanUp);
        callParticipant.IsResumeCallPossibleChanged
            .Track(value => IsResumeCallPossible = value, _cleanUp);
        callParticipant.IsConsultationCallChanged
            .Track(value => IsConsultationCall = value, _cleanUp);
        callParticipant.IsConferencePossibleChanged
            .Track(value => IsConferencePossible = value, _cleanUp);
        callParticipant.IsOwnConferenceParticipantChanged
            .Track(value => IsOwnConferenceParticipant = value, _cleanUp);
        callParticipant.IsConferenceAdminChanged
            .Track(value => IsConferenceAdmin = value, _cleanUp);
        // Applies the same rule as the constructor on every update. For example, a room id of "r1"
        // sets IsConferenceParticipant true, and a later null or "" sets it back to false.
        callParticipant.ConferenceRoomIdChanged
            .Track(value => IsConferenceParticipant = !string.IsNullOrEmpty(value), _cleanUp);
        callParticipant.IsConferenceListeningChanged
            .Track(value => IsConferenceListening = value, _cleanUp);
        callParticipant.IsConferenceMutedChanged
            .Track(value => IsConferenceMuted = value, _cleanUp);
        callParticipant.DoesWantToSpeakToConferenceChanged
            .Track(value => DoesWantToSpeakToConference = value, _cleanUp);
        callParticipant.IsConferenceTalkingChanged
            .Track(value => IsConferenceTalking = value, _cleanUp);
        callParticipant.IsPlayDtmfPossibleChanged
            .Track(value => IsPlayDtmfPossible = value, _cleanUp);
        callParticipant.ReturnedBlindTransferDestinationChanged
            .Track(value => ReturnedBlindTransferDestination = value, _cleanUp);
        callParticipant.NoteChanged
            .Track(value => Note = value, _cleanUp);
        // Stores the incoming dictionary reference as is; a new instance raises PropertyChanged
        // even when its contents match the old one.
        callParticipant.IsBotOutputChanged
            .Track(value => BotOutput = value, _cleanUp);
    }
    #endregion

    /// <summary>
    /// Disposing _cleanUp ends all the tracked streams at once. After that the properties keep
    /// their last values but no longer follow the participant.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        
        _cleanUp?.Dispose();

        _disposed = true;
    }
}
