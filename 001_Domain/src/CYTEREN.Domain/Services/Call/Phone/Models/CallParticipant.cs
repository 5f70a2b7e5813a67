/*
 * Holds one participant of a phone call and keeps its state in step with UCI call, conference call
 * and CCBS events and with a linked local SipCall. The Update methods read each incoming object
 * and pass most values through a private Set method. That method compares the value with the
 * current property, stores it, pushes it to a ReplaySubject exposed as an observable, and raises
 * ChangedSinceLastDump. At the end of each update path, UpdatePossibleActions recomputes the
 * allowed call actions from the stored state, so the state and conference fields must be set
 * before it runs. ShouldDumpToLog and DumpToStringBuilder let a caller write a text snapshot only
 * when something changed since the last one.
 */
using NLog;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Utils;
using System;
using CYTEREN.Domain.Models.Calls;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using CYTEREN.Domain.Api.Calls;

namespace CYTEREN.Domain.Services.Call.Phone.Models;

public partial class CallParticipant
{
    /// <summary>
    /// One logger for all instances; creation and each UCI call update log at debug level, and many
    /// of the Set methods log the fired value at trace level.
    /// </summary>
    private static readonly NLog.Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    /// <summary>
    /// SIP call IDs from the last UCI call event, rebuilt from scratch on each UpdateFromUciCall
    /// and handed out live through SipCallIdsFromUciCall.
    /// </summary>
    private readonly HashSet<string> _sipCallIdsFromUciCall = new HashSet<string>();
    /// <summary>
    /// Latches on the first event in a connected-like state, so ConnectedTimestamp is computed only
    /// on that first transition; nothing in this class sets it back to false.
    /// </summary>
    private bool _wasConnected;
    /// <summary>
    /// Comma-joined channel and peer names from the last UCI call, kept only so DumpToStringBuilder
    /// can print them; they are never published.
    /// </summary>
    private string _channelNamesForTrace;
    private string _phoneNamesForTrace;
    /// <summary>
    /// SIP call linked through UpdateFromSipCall, or null when none is linked. Its own change flag
    /// also counts in ShouldDumpToLog, and its dump is nested in this participant's dump.
    /// </summary>
    private SipCall _localSipCall;
    /// <summary>
    /// These two record which kinds of event have updated this participant; together they drive
    /// IsConferenceParticipant.
    /// </summary>
    private bool _receivedUciCallEvent;
    private bool _receivedConferenceCallEvent;
    /// <summary>
    /// True only for a participant fed by conference call events that has never seen a plain UCI
    /// call event; once UpdateFromUciCall has run, it stays false for the life of the object.
    /// </summary>
    internal bool IsConferenceParticipant => _receivedConferenceCallEvent && !_receivedUciCallEvent;

    #region Publisher subjects

    /// <summary>
    /// Each subject replays its last value to new subscribers, with a buffer of one. Because the
    /// Set methods publish only on a real change, a subject whose property never left its default
    /// has nothing to replay.
    /// </summary>
    private readonly ISubject<UciCallState> _uciCallStateChanged = new ReplaySubject<UciCallState>(1); 
    private readonly ISubject<bool> _isCallbackOnBusyPossibleChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<UciCcbsCallState> _isCcbsStateChanged = new ReplaySubject<UciCcbsCallState>(1);

    private readonly ISubject<DateTime> _connectedTimestampChanged = new ReplaySubject<DateTime>(1);
    private readonly ISubject<long> _durationChanged = new ReplaySubject<long>(1);

    private readonly ISubject<bool> _isCallerChanged = new ReplaySubject<bool>(1);

    private readonly ISubject<string> _ownNumberChanged = new ReplaySubject<string>(1);
    private readonly ISubject<string> _ownNameChanged = new ReplaySubject<string>(1);

    private readonly ISubject<string> _peerNumberChanged = new ReplaySubject<string>(1);
    private readonly ISubject<string> _peerNameChanged = new ReplaySubject<string>(1);
    private readonly ISubject<string> _peerAvatarHashChanged = new ReplaySubject<string>(1);
    private readonly ISubject<string> _peerJabberIdChanged = new ReplaySubject<string>(1);

    private readonly ISubject<string> _forwarderNumberChanged = new ReplaySubject<string>(1);
    private readonly ISubject<string> _forwarderNameChanged = new ReplaySubject<string>(1);
    private readonly ISubject<UciForwardType> _forwardTypeChanged = new ReplaySubject<UciForwardType>(1);

    private readonly ISubject<bool> _isAnswerCallPossibleChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isGrabVoicemailBoxCallPossibleChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isHoldCallPossibleChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isResumeCallPossibleChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isSwitchPhonePossibleChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isParkAndOrbitPossibleChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isForwardCallPossibleChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isTransferSourcePossibleChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isTransferDestinationPossibleChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isTransferToConferenceDestinationPossible = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isTransferToVoicemailBoxPossibleChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isPlayDtmfPossibleChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isMonitorCallPossibleChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isMonitoringCallChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isPlaceConsultationCallPossibleChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isTransferConsultationCallPossibleChanged = new ReplaySubject<bool>(1);
    /// <summary>
    /// Used as a pulse rather than a state: SetTapiChanged is the only writer and always pushes
    /// true, once for each changed state, caller, own, peer or forwarding field.
    /// </summary>
    private readonly ISubject<bool> _hasTapiRelevantDataChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isTransferToConferenceConsultationCallPossibleChanged = new ReplaySubject<bool>(1);

    private readonly ISubject<bool> _isConferencePossibleChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isMutePossibleChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isMutedChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isConferenceMutedChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isConferenceListeningChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isConferenceTalkingChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _doesWantToSpeakToConferenceChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<string> _conferenceRoomIdChanged = new ReplaySubject<string>(1);
    private readonly ISubject<bool> _isOwnConferenceCallChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _isConferenceAdminChanged = new ReplaySubject<bool>(1);

    private readonly ISubject<bool> _isConsultationCallChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<string> _consultationCallReferenceChanged = new ReplaySubject<string>(1);
    private readonly ISubject<bool> _isDoorLineCallChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<string> _doorLineCamUrlChanged = new ReplaySubject<string>(1);
    private readonly ISubject<string> _doorLineDtmfCodeChanged = new ReplaySubject<string>(1);

    #endregion

    #region Change notifier

    /// <summary>
    /// Dirty flag for logging. It starts true so the first dump always writes, most Set methods
    /// raise it on a real change, and only DumpToStringBuilder clears it.
    /// </summary>
    private bool ChangedSinceLastDump { get; set; } = true;

    /// <summary>
    /// Each observable wraps its subject so subscribers can listen but cannot push values of their
    /// own.
    /// </summary>
    public IObservable<UciCallState>  UciCallStateChanged  => _uciCallStateChanged.AsObservable();
    public IObservable<bool> IsCallbackOnBusyPossibleChanged => _isCallbackOnBusyPossibleChanged.AsObservable();
    public IObservable<UciCcbsCallState>  IsUciCcbsCallStateChanged  => _isCcbsStateChanged.AsObservable();
    public IObservable<DateTime> ConnectedTimestampChanged => _connectedTimestampChanged.AsObservable();
    public IObservable<long> DurationChanged => _durationChanged.AsObservable();
    public IObservable<bool> IsCallerChanged => _isCallerChanged.AsObservable();
    public IObservable<string> OwnNumberChanged => _ownNumberChanged.AsObservable();
    public IObservable<string> OwnNameChanged => _ownNameChanged.AsObservable();
    public IObservable<string> PeerNumberChanged => _peerNumberChanged.AsObservable();
    public IObservable<string> PeerNameChanged => _peerNameChanged.AsObservable();
    public IObservable<string> PeerAvatarHashChanged => _peerAvatarHashChanged.AsObservable();
    public IObservable<string> PeerJabberIdChanged => _peerJabberIdChanged.AsObservable();
    public IObservable<string> ForwarderNumberChanged => _forwarderNumberChanged.AsObservable();
    public IObservable<string> ForwarderNameChanged => _forwarderNameChanged.AsObservable();
    public IObservable<UciForwardType> UciForwardTypeChanged => _forwardTypeChanged.AsObservable();
    public IObservable<bool> IsAnswerCallPossibleChanged => _isAnswerCallPossibleChanged.AsObservable();
    public IObservable<bool> IsGrabVoicemailBoxCallPossibleChanged => _isGrabVoicemailBoxCallPossibleChanged.AsObservable();
    public IObservable<bool> IsHoldCallPossibleChanged => _isHoldCallPossibleChanged.AsObservable();
    public IObservable<bool> IsResumeCallPossibleChanged => _isResumeCallPossibleChanged.AsObservable();
    public IObservable<bool> IsSwitchPhonePossibleChanged => _isSwitchPhonePossibleChanged.AsObservable();
    public IObservable<bool> IsParkAndOrbitPossibleChanged => _isParkAndOrbitPossibleChanged.AsObservable();
    public IObservable<bool> IsForwardCallPossibleChanged => _isForwardCallPossibleChanged.AsObservable();
    public IObservable<bool> IsTransferSourcePossibleChanged => _isTransferSourcePossibleChanged.AsObservable();
    public IObservable<bool> IsTransferDestinationPossibleChanged => _isTransferDestinationPossibleChanged.AsObservable();
    public IObservable<bool> IsTransferToConferenceDestinationPossibleChanged => _isTransferToConferenceDestinationPossible.AsObservable();
    public IObservable<bool> IsTransferToVoicemailBoxPossibleChanged => _isTransferToVoicemailBoxPossibleChanged.AsObservable();
    public IObservable<bool> IsPlayDtmfPossibleChanged => _isPlayDtmfPossibleChanged.AsObservable();
    public IObservable<bool> IsMonitoringCallChanged => _isMonitoringCallChanged.AsObservable();
    public IObservable<bool> IsPlaceConsultationCallPossibleChanged => _isPlaceConsultationCallPossibleChanged.AsObservable();
    public IObservable<bool> IsTransferConsultationCallPossibleChanged => _isTransferConsultationCallPossibleChanged.AsObservable();
    public IObservable<bool> HasTapiRelevantDataChanged => _hasTapiRelevantDataChanged.AsObservable();
    public IObservable<bool> IsTransferToConferenceConsultationCallPossibleChanged => _isTransferToConferenceConsultationCallPossibleChanged.AsObservable();
    public IObservable<bool> IsConferencePossibleChanged => _isConferencePossibleChanged.AsObservable();
    public IObservable<bool> IsMutePossibleChanged => _isMutePossibleChanged.AsObservable();
    public IObservable<bool> IsMutedChanged => _isMutedChanged.AsObservable();
    public IObservable<bool> IsConferenceMutedChanged => _isConferenceMutedChanged.AsObservable();
    public IObservable<bool> IsConferenceListeningChanged => _isConferenceListeningChanged.AsObservable();
    public IObservable<bool> IsConferenceTalkingChanged => _isConferenceTalkingChanged.AsObservable();
    public IObservable<bool> DoesWantToSpeakToConferenceChanged => _doesWantToSpeakToConferenceChanged.AsObservable();
    public IObservable<string> ConferenceRoomIdChanged => _conferenceRoomIdChanged.AsObservable();
    public IObservable<bool> IsOwnConferenceCallChanged => _isOwnConferenceCallChanged.AsObservable();
    public IObservable<bool> IsConferenceAdminChanged => _isConferenceAdminChanged.AsObservable();
    public IObservable<bool> IsConsultationCallChanged => _isConsultationCallChanged.AsObservable();
    public IObservable<string> ConsultationCallReferenceChanged => _consultationCallReferenceChanged.AsObservable();

    public IObservable<bool> IsDoorLineCallChanged => _isDoorLineCallChanged.AsObservable();
    public IObservable<string> DoorLineCamUrlChanged => _doorLineCamUrlChanged.AsObservable();
    public IObservable<string> DoorLineDtmfCodeChanged => _doorLineDtmfCodeChanged.AsObservable();

    #endregion

    #region Properties

    /// <summary>
    /// Stable key for this participant: either the ID the caller asked for or a new GUID string. It
    /// never changes after construction.
    /// </summary>
    public string CallParticipantId { get; }

    /// <summary>
    /// Set once in the constructor; later updates log the incoming call's ID but never reassign
    /// this.
    /// </summary>
    public string UciCallId { get; private set; }
    /// <summary>
    /// Returns the field itself, not a copy, so holders see it cleared and refilled by each
    /// UpdateFromUciCall.
    /// </summary>
    public HashSet<string> SipCallIdsFromUciCall => _sipCallIdsFromUciCall;
    /// <summary>
    /// Empty string, not null, when no SIP call is linked.
    /// </summary>
    public string LocalSipCallId => _localSipCall?.SipCallId ?? string.Empty;
    internal SipCall SipCall => _localSipCall;


    /// <summary>
    /// These setters are public, but assigning through them only stores the value; no subject is
    /// notified and the dump flag is not raised. The private Set methods below do both and skip
    /// unchanged values.
    /// </summary>
    public UciCallState UciCallState { get; set; } = UciCallState.CallStateNone;
    public bool IsCallbackOnBusyPossible { get; set; }
    public UciCcbsCallState UciCcbsCallState { get; set; }
    /// <summary>
    /// Defaults to the moment of construction and is replaced by UpdateFromUciCall when the call
    /// first reaches a connected-like state.
    /// </summary>
    public DateTime ConnectedTimestamp { get; set; } = DateTime.Now;
    public long Duration { get; set; }

    public bool IsCaller { get; set; }

    public string OwnNumber { get; set; }
    public string OwnName { get; set; }

    public string PeerNumber { get; set; }
    public string PeerName { get; set; }
    public string PeerAvatarHash { get; set; }
    public string PeerJabberId { get; set; }

    public string ForwarderNumber { get; set; }
    public string ForwarderName { get; set; }
    public UciForwardType UciForwardType { get; set; }

    public bool IsAnswerCallPossible { get; set; }
    public bool IsGrabVoicemailBoxCallPossible { get; set; }
    public bool IsHoldCallPossible { get; set; }
    public bool IsResumeCallPossible { get; set; }
    public bool IsSwitchPhonePossible { get; set; }
    public bool IsParkAndOrbitPossible { get; set; }
    public bool IsForwardCallPossible { get; set; }
    public bool IsTransferSourcePossible { get; set; }
    public bool IsTransferDestinationPossible { get; set; }
    public bool IsTransferToConferenceDestinationPossible { get; set; }
    public bool IsTransferToVoicemailBoxPossible { get; set; }
    public bool IsPlayDtmfPossible { get; set; }
    public bool IsMonitorCallPossible { get; set; }
    public bool IsMonitoringCall { get; set; }
    public bool IsPlaceConsultationCallPossible { get; set; }
    public bool IsTransferConsultationCallPossible { get; set; }
    public bool IsTransferToConferenceConsultationCallPossible { get; set; }
    public bool IsConferencePossible { get; set; }

    /// <summary>
    /// From here most setters are private, so these values change only through this class's Set
    /// methods. IsInternalCall is stored directly, with no subject.
    /// </summary>
    public bool IsMuted { get; private set; }
    public bool IsMutePossible { get; set; }
    public bool IsConferenceListening { get; set; }
    public bool IsConferenceMuted { get; set; }
    public bool IsConferenceTalking { get; set; }
    public bool DoesWantToSpeakToConference { get; set; }
    public string ConferenceRoomId { get; private set; }
    public bool IsOwnConferenceCall { get; private set; }
    public bool IsConferenceAdmin { get; private set; }
    public bool IsConsultationCall { get; private set; }
    public string ConsultationCallReference { get; private set; }
    public bool IsDoorLineCall { get; private set; }
    public string DoorLineDtmfCode { get; private set; }
    public string DoorLineCamUrl { get; private set; }
    public bool IsInternalCall { get; private set; }
    public bool IsDeclinedManually { get; set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor for a call participant of a 2-party call where both participants are phones 
    /// (either two SIP endpoints or one SIP endpoint and one station or one other type)
    /// </summary>
    public CallParticipant(de.cyteren.integration.uci.java.v30.types.Call call, string requestedCallParticipantId = "")
    {
        // A null or empty requested ID falls back to a fresh GUID.
        CallParticipantId = string.IsNullOrEmpty(requestedCallParticipantId) ? Guid.NewGuid().ToString() : requestedCallParticipantId;
        UciCallId = call.getId();
        Logger.Debug($"{CallParticipantId} for UCI call {UciCallId}");
        // Takes the same path as later events, so the first update publishes every value that
        // differs from the defaults and computes the initial possible actions.
        UpdateFromUciCall(call);
    }

    /// <summary>
    /// Constructor for a call participant of a call between a station and a conference/call inbox
    /// </summary>
    public CallParticipant(de.cyteren.integration.uci.java.v30.types.ConferenceCall conferenceCall)
    {
        // A conference participant always gets a fresh GUID; this constructor takes no requested
        // ID.
        CallParticipantId = Guid.NewGuid().ToString();
        UciCallId = conferenceCall.getId();
        Logger.Debug($"{CallParticipantId} for conference UCI call {UciCallId}");
        // This sets _receivedConferenceCallEvent, so the new participant counts as a conference
        // participant until a plain UCI call event arrives.
        UpdateFromConferenceCall(conferenceCall);
    }

    #endregion

    #region Update from UCI

    /// <summary>
    /// Applies a full UCI call event. Door line fields and the call state come first, then identity
    /// fields, the one-time connected timestamp, duration, conference and consultation data, SIP
    /// IDs and trace names. UpdatePossibleActions comes last, because it reads the state,
    /// consultation reference and admin flag set earlier.
    /// </summary>
    internal void UpdateFromUciCall(de.cyteren.integration.uci.java.v30.types.Call call)
    {
        Logger.Debug($"Update call participant {CallParticipantId} from UCI call {call.getId()}");

        // Marks that a plain call event arrived, which makes IsConferenceParticipant false from
        // now on.
        _receivedUciCallEvent = true;

        var doorLineDtmfCode = call.getDoorlineDtmfCode();
        // The state is converted once and handed to SetIsDoorLineCall before SetUciCallState
        // stores it, so the door line check uses the new state rather than the previous one.
        var uciCallState = UciUtils.ConvertCallState(call.getState());
        // A door line call needs both a non-empty DTMF code and the connected state. A code that
        // arrives while the call is still ringing gives false until a later event reports it
        // connected.
        SetIsDoorLineCall(doorLineDtmfCode, uciCallState);
        SetDoorLineDtmfCode(doorLineDtmfCode);
        SetDoorLineCamUrl(call.getDoorlineCamUrl());

        SetUciCallState(uciCallState);

        // do not update calling / called numbers on callback on busy. Always set busy number as 'peer number'
        if (!IsCallbackOnBusyPossible)
        {
            // isCaller arrives as a boxed Java Boolean and is unboxed here; it is read even when
            // the conference branch below skips it.
            var isCaller = call.isCaller().booleanValue();
            // With a conference room ID, IsCaller and the own and peer fields are left untouched;
            // for such calls the peer fields are set only by UpdateFromConferenceCall.
            if (string.IsNullOrEmpty(call.getConferenceRoomId()))
            {
                SetIsCaller(isCaller);
                var calledName = call.getCalledName()?.Trim();
                var calledNumber = call.getCalledNumber()?.Trim();
                var callerName = call.getCallerName()?.Trim();
                var callerNumber = call.getCallerNumber()?.Trim();
                // The isCaller flag picks the sides. If it is true, caller 100 and called 200 give
                // OwnNumber 100 and PeerNumber 200; if it is false, the two swap. Values are
                // trimmed, and null stays null through the null-conditional calls.
                SetOwnNumber(isCaller ? callerNumber : calledNumber);
                SetOwnName(isCaller ? callerName : calledName);
                // SetPeerNumber and SetPeerName drop an empty value while one is already stored,
                // so a later event that lacks the peer keeps the old one.
                SetPeerNumber(isCaller ? calledNumber : callerNumber);
                SetPeerName(isCaller ? calledName : callerName);
            }

            // A parked call keeps the avatar hash it already had instead of taking the one from
            // the parked event.
            if (UciCallState != UciCallState.CallStateParked)
            {
                SetPeerAvatarHash(call.getAvatarHash());
            }

            SetPeerJabberId(call.getJabberId());
            SetForwarderNumber(call.getForwarderCallerIdNumber());
            SetForwarderName(call.getForwarderCallerIdName());
            SetForwardType(UciUtils.ConvertForwardType(call.getForwardType()));
        }

        // Only the first event in one of these states sets the timestamp; later events update
        // Duration alone.
        if (!_wasConnected)
        {
            switch (UciCallState)
            {
                case UciCallState.CallStateConnected:
                case UciCallState.CallStateConferenceActive:
                case UciCallState.CallStateLoginLogout:
                case UciCallState.CallStateVoicemailMain: // important, so parties in incoming email calls are displayed
                case UciCallState.CallStateConsult:
                case UciCallState.CallStateConferenceConsult:
                case UciCallState.CallStateConferenceInactive:
                    _wasConnected = true;
                    // Back-dates the timestamp to when the call connected. With a reported
                    // duration of 4000 ms, the stored time is now minus 4 seconds. A duration of
                    // zero or less leaves it at now.
                    var connectedTimestamp = DateTime.Now;
                    var durationMsecs = call.getDuration();
                    if (durationMsecs > 0)
                    {
                        connectedTimestamp -= TimeSpan.FromMilliseconds(durationMsecs);
                    }

                    SetConnectedTimestamp(connectedTimestamp);
                    break;
            }
        }

        // Copied as reported on every event, whatever the state, and published whenever the
        // millisecond count moves.
        SetDuration(call.getDuration());

        // The room ID may be set to null or empty here. IsOwnConferenceCall only latches to true
        // when a room ID is present and never falls back.
        SetConferenceRoomId(call.getConferenceRoomId());
        SetIsConferenceAdmin(call.isConferenceAdmin());
        SetIsOwnConferenceCall(!String.IsNullOrEmpty(call.getConferenceRoomId()));

        SetIsConsultationCall(call.isConsultationCall());
        // force is false, so an empty reference in this event keeps the previously stored
        // reference instead of clearing it.
        SetConsultationCallReference(call.getReferenceOfConsultation(), false);

        SetIsMonitoringCall(call.isRecorder().booleanValue());

        // Stored with no comparison, no subject and no dump flag.
        IsInternalCall = call.isInternalCall();

        // The count before clearing is kept so the rebuild can be compared against it below.
        var oldCount = _sipCallIdsFromUciCall.Count;
        _sipCallIdsFromUciCall.Clear();

        var sipCallIds = call.getSipCallIds();
        if (sipCallIds != null)
        {
            for (var i = 0; i < sipCallIds.size(); i++)
            {
                var sipCallId = (string)sipCallIds.get(i);
                // Null or empty IDs are skipped, and each ID is kept once even if the event
                // repeats it.
                if (!string.IsNullOrEmpty(sipCallId) && !_sipCallIdsFromUciCall.Contains(sipCallId))
                {
                    _sipCallIdsFromUciCall.Add(sipCallId);
                }
            }
        }

        // Here only a change in the number of IDs raises the flag; replacing one ID with another
        // at the same count does not raise it in this step.
        if (_sipCallIdsFromUciCall.Count != oldCount)
        {
            ChangedSinceLastDump = true;
        }
        
        // Null lists give empty strings, so the dump prints an empty field rather than failing.
        _channelNamesForTrace = ListToLogString(call.getChannelNames());
        _phoneNamesForTrace = ListToLogString(call.getPeerNames());

        // Must stay last so the action flags see every value stored above.
        UpdatePossibleActions();
    }

    /// <summary>
    /// Applies a conference call event. Unlike UpdateFromUciCall, the peer fields are always taken,
    /// with no callback-on-busy guard, and no connected timestamp or SIP IDs are touched.
    /// </summary>
    internal void UpdateFromConferenceCall(de.cyteren.integration.uci.java.v30.types.ConferenceCall conferenceCall)
    {
        _receivedConferenceCallEvent = true;

        SetConferenceRoomId(conferenceCall.getRoomId());
        // The admin flag must be stored before UpdatePossibleActions, which needs it for
        // IsTransferToConferenceDestinationPossible.
        SetIsConferenceAdmin(conferenceCall.isAdmin().booleanValue());

        SetUciCallState(UciUtils.ConvertCallState(conferenceCall.getState()));

        // The same empty-value guard applies: an empty conference number does not overwrite a peer
        // number that is already stored.
        SetPeerNumber(conferenceCall.getNumber());
        SetPeerName(conferenceCall.getName());
        SetPeerAvatarHash(conferenceCall.getAvatarHash());
        SetPeerJabberId(conferenceCall.getJabberId());

        SetIsConferenceMuted(conferenceCall.isMuted().booleanValue());
        SetIsConferenceListening(conferenceCall.isListening().booleanValue());
        SetIsConferenceTalking(conferenceCall.isTalking().booleanValue());
        // The want-to-speak value is read as a Java number. Any non-zero value, such as 1 or 2,
        // counts as wanting to speak; 0 counts as not.
        SetDoesWantToSpeakToConference(((java.lang.Number)conferenceCall.getWantToSpeak()).intValue() != 0);

        UpdatePossibleActions();
    }

    /// <summary>
    /// Applies a CCBS event. The converted state is stored first, then callback on busy becomes
    /// possible only when that state is CCBS_AVAILABLE. While it is possible, UpdateFromUciCall
    /// leaves numbers, names and forwarding fields untouched.
    /// </summary>
    internal void UpdateFromCcbsCall(de.cyteren.integration.uci.java.v30.types.CcbsCall call)
    {
        SetCUciCcbsCallState(UciUtils.ConvertCcbsCallState(call.getCcbsCallState()));
        SetCallbackOnBusyPossible(UciCcbsCallState == UciCcbsCallState.CCBS_AVAILABLE);

        UpdatePossibleActions();
    }

    /// <summary>
    /// Links or replaces the local SIP call. A null argument clears the link and sets answer and
    /// mute possible to false; otherwise they follow the SIP call's ringing and connected flags.
    /// </summary>
    internal void UpdateFromSipCall(SipCall sipCall)
    {
        _localSipCall = sipCall;

        SetIsAnswerCallPossible(_localSipCall?.IsRinging ?? false);
        SetIsMutePossible(_localSipCall?.IsConnected ?? false);

        UpdatePossibleActions();
    }

    /// <summary>
    /// Drops the SIP call link and does nothing if none is linked. Only answer possible is reset
    /// here. Mute possible and the state-based flags keep their last values, since
    /// UpdatePossibleActions is not called.
    /// </summary>
    internal void RemoveSipCallReference()
    {
        if (_localSipCall == null)
        {
            return;
        }

        _localSipCall = null;
        SetIsAnswerCallPossible(false);
        ChangedSinceLastDump = true;
    }


    /// <summary>
    /// Called from outside this class. It publishes only when the value really changes.
    /// </summary>
    internal void SetIsMuted(bool isMuted)
    {
        if (isMuted == IsMuted) return;

        IsMuted = isMuted;
        _isMutedChanged.OnNext(isMuted);
        ChangedSinceLastDump = true;
    }

    /// <summary>
    /// An equal value is ignored. A null or empty value is also ignored unless force is true, so
    /// forcing is the only way to clear a stored reference.
    /// </summary>
    internal void SetConsultationCallReference(string consultationCallReference, bool force)
    {
        if (consultationCallReference == ConsultationCallReference) return;
        if (!force && string.IsNullOrEmpty(consultationCallReference)) return;

        ConsultationCallReference = consultationCallReference;
        _consultationCallReferenceChanged.OnNext(consultationCallReference);
        ChangedSinceLastDump = true;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Recomputes the state-based action flags from UciCallState, ConsultationCallReference and
    /// IsConferenceAdmin. Answer and mute possible come from the SIP call instead. Each flag goes
    /// through its own Set method, so only flags whose value flips are published.
    /// </summary>
    private void UpdatePossibleActions()
    {
        SetIsHoldCallPossible(UciCallState == UciCallState.CallStateConnected || UciCallState == UciCallState.CallStateConsult);
        SetIsResumeCallPossible(UciCallState == UciCallState.CallStateParked);
        SetIsSwitchPhonePossible(UciCallState == UciCallState.CallStateConnected);

        SetIsPlayDtmfPossible(UciCallState == UciCallState.CallStateOutgoing 
            || UciCallState == UciCallState.CallStateConnected
            || UciCallState == UciCallState.CallStateConferenceActive
            || UciCallState == UciCallState.CallStateLoginLogout
            || UciCallState == UciCallState.CallStateVoicemailMain);
        SetIsMonitorCallPossible(UciCallState == UciCallState.CallStateConnected);
        SetIsParkAndOrbitPossible(UciCallState == UciCallState.CallStateConnected);
        SetIsForwardCallPossible(UciCallState == UciCallState.CallStateIncoming || UciCallState == UciCallState.CallStateRinging || UciCallState == UciCallState.CallStateConnected);
        SetIsTransferToVoicemailBoxPossible(UciCallState == UciCallState.CallStateConnected || UciCallState == UciCallState.CallStateRinging);
        SetIsTransferSourcePossible(UciCallState == UciCallState.CallStateConnected);
        SetIsTransferDestinationPossible(UciCallState == UciCallState.CallStateParked);
        SetIsPlaceConsultationCallPossible(UciCallState == UciCallState.CallStateConnected || UciCallState == UciCallState.CallStateConferenceActive);
        // The && binds tighter than ||, so the result is true in the consult state, or when
        // connected with a non-empty consultation reference. Connected with no reference gives
        // false.
        SetIsTransferConsultationCallPossible(UciCallState == UciCallState.CallStateConsult
                                              || UciCallState == UciCallState.CallStateConnected && !string.IsNullOrEmpty(ConsultationCallReference));

        // Same grouping as above, with the conference consult and conference inactive states also
        // allowed.
        SetIsTransferToConferenceConsultationCallPossible(UciCallState == UciCallState.CallStateConsult
                                                          || UciCallState == UciCallState.CallStateConferenceConsult
                                                          || UciCallState == UciCallState.CallStateConferenceInactive
                                                          || UciCallState == UciCallState.CallStateConnected && !string.IsNullOrEmpty(ConsultationCallReference));

        SetIsConferencePossible(UciCallState == UciCallState.CallStateConnected
                                || UciCallState == UciCallState.CallStateConsult);

        // Needs admin rights and a conference that is active or inactive; a non-admin in
        // ConferenceActive gets false.
        SetIsTransferToConferenceDestinationPossible(IsConferenceAdmin
                                                     && (UciCallState == UciCallState.CallStateConferenceActive
                                                         || UciCallState == UciCallState.CallStateConferenceInactive));
        SetIsGrabVoicemailBoxCallPossible(UciCallState == UciCallState.CallStateVoicemailLinked);
    }

    /// <summary>
    /// When the state leaves connected, the flag drops back to false even if the DTMF code is still
    /// present.
    /// </summary>
    private void SetIsDoorLineCall(string doorLineDtmfCode, UciCallState uciCallState)
    {
        var newState = !string.IsNullOrEmpty(doorLineDtmfCode) && uciCallState == UciCallState.CallStateConnected;
        if (newState == IsDoorLineCall)
        {
            return;
        }

        IsDoorLineCall = newState;
        Logger.Trace($"Fire IsDoorLineCallChanged {newState}");
        _isDoorLineCallChanged.OnNext(newState);
        ChangedSinceLastDump = true;
    }

    /// <summary>
    /// Pattern shared by most Set methods below: return on an equal value, store it, log at trace
    /// level where present, publish to the subject, raise the dump flag. Strings compare by value,
    /// and null equals null, so two null events publish nothing.
    /// </summary>
    private void SetDoorLineDtmfCode(string doorLineDtmfCode)
    {
        if (doorLineDtmfCode == DoorLineDtmfCode)
        {
            return;
        }

        DoorLineDtmfCode = doorLineDtmfCode;
        Logger.Trace($"Fire DoorLineDtmfCodeChanged {doorLineDtmfCode}");
        _doorLineDtmfCodeChanged.OnNext(doorLineDtmfCode);
        ChangedSinceLastDump = true;
    }


    private void SetDoorLineCamUrl(string doorLineCamUrl)
    {
        if (doorLineCamUrl == DoorLineCamUrl)
        {
            return;
        }

        DoorLineCamUrl = doorLineCamUrl;
        Logger.Trace($"Fire DoorLineCamUrlChanged {doorLineCamUrl}");
        _doorLineCamUrlChanged.OnNext(doorLineCamUrl);
        ChangedSinceLastDump = true;
    }
    

    /// <summary>
    /// A state change also pushes true to the TAPI-relevant subject, after its own subject fires.
    /// </summary>
    private void SetUciCallState(UciCallState callState)
    {
        if (callState == UciCallState) return;

        UciCallState = callState;
        Logger.Trace($"Fire UciCallStateChanged {callState}");
        _uciCallStateChanged.OnNext(callState);
        ChangedSinceLastDump = true;

        SetTapiChanged(true);
    }

    /// <summary>
    /// This flag gates the identity updates in UpdateFromUciCall; a change also counts as
    /// TAPI-relevant.
    /// </summary>
    private void SetCallbackOnBusyPossible(bool isCallbackOnBusyPossible)
    {
        if (isCallbackOnBusyPossible == IsCallbackOnBusyPossible) return;

        IsCallbackOnBusyPossible = isCallbackOnBusyPossible;
        _isCallbackOnBusyPossibleChanged.OnNext(isCallbackOnBusyPossible);
        ChangedSinceLastDump = true;
        SetTapiChanged(true);
    }

    /// <summary>
    /// Stores the CCBS state. Unlike the callback-on-busy flag, it is not reported as
    /// TAPI-relevant.
    /// </summary>
    private void SetCUciCcbsCallState(UciCcbsCallState uciCcbsCallState)
    {
        if (uciCcbsCallState == UciCcbsCallState) return;

        UciCcbsCallState = uciCcbsCallState;
        _isCcbsStateChanged.OnNext(uciCcbsCallState);
        ChangedSinceLastDump = true;
    }

    /// <summary>
    /// Called only from the first-connect branch in UpdateFromUciCall, so in this class it
    /// publishes at most once per participant.
    /// </summary>
    private void SetConnectedTimestamp(DateTime timestamp)
    {
        if (timestamp == ConnectedTimestamp) return;

        ConnectedTimestamp = timestamp;
        _connectedTimestampChanged.OnNext(timestamp);
        ChangedSinceLastDump = true;
    }

    private void SetDuration(long duration)
    {
        if (duration == Duration) return;

        Duration = duration;
        _durationChanged.OnNext(duration);
        ChangedSinceLastDump = true;
    }

    private void SetIsCaller(bool isCaller)
    {
        if (isCaller == IsCaller) return;

        IsCaller = isCaller;
        _isCallerChanged.OnNext(isCaller);

        SetTapiChanged(true);
        ChangedSinceLastDump = true;
    }

    /// <summary>
    /// No comparison and no dump flag here: each call publishes true, so one event that changes
    /// several relevant fields produces several pulses.
    /// </summary>
    private void SetTapiChanged(bool tapiRelevantDataChanged)
    {
        _hasTapiRelevantDataChanged.OnNext(tapiRelevantDataChanged);
    }

    private void SetOwnNumber(string ownNumber)
    {
        if (ownNumber == OwnNumber) return;

        OwnNumber = ownNumber;
        _ownNumberChanged.OnNext(ownNumber);
        SetTapiChanged(true);
        ChangedSinceLastDump = true;
    }

    private void SetOwnName(string ownName)
    {
        if (ownName == OwnName) return;

        OwnName = ownName;
        _ownNameChanged.OnNext(ownName);
        SetTapiChanged(true);
        ChangedSinceLastDump = true;
    }

    private void SetPeerNumber(string peerNumber)
    {
        // The validity check runs first and rejects an empty value only when a peer number is
        // already stored. With "200" stored, an incoming "" is dropped; with null stored, ""
        // passes and then replaces the null.
        if (!IsUpdatedPeerNumberValid(peerNumber)) return;
        if (peerNumber == PeerNumber) return;

        PeerNumber = peerNumber;
        _peerNumberChanged.OnNext(peerNumber);
        ChangedSinceLastDump = true;
        SetTapiChanged(true);
    }

    private bool IsUpdatedPeerNumberValid(string peerNumber)
    {
        // don't clear old PeerNumber value while having a valid one
        return !string.IsNullOrEmpty(peerNumber) || string.IsNullOrEmpty(PeerNumber);
    }

    /// <summary>
    /// Same guard as SetPeerNumber, applied to the name.
    /// </summary>
    private void SetPeerName(string peerName)
    {
        if (!IsUpdatedPeerNameValid(peerName)) return;
        if (peerName == PeerName) return;

        PeerName = peerName;
        _peerNameChanged.OnNext(peerName);
        ChangedSinceLastDump = true;
        SetTapiChanged(true);
    }

    private bool IsUpdatedPeerNameValid(string peerName)
    {
        // don't clear old PeerName value while having a valid one
        return !string.IsNullOrEmpty(peerName) || string.IsNullOrEmpty(PeerName);
    }


    /// <summary>
    /// There is no empty-value guard here, so an event without an avatar hash clears the stored
    /// one.
    /// </summary>
    private void SetPeerAvatarHash(string peerAvatarHash)
    {
        if (peerAvatarHash == PeerAvatarHash) return;

        PeerAvatarHash = peerAvatarHash;
        _peerAvatarHashChanged.OnNext(peerAvatarHash);
        ChangedSinceLastDump = true;
    }

    /// <summary>
    /// Like the avatar, null or empty replaces whatever was stored.
    /// </summary>
    private void SetPeerJabberId(string peerJabberId)
    {
        if (peerJabberId == PeerJabberId) return;

        PeerJabberId = peerJabberId;
        _peerJabberIdChanged.OnNext(peerJabberId);
        ChangedSinceLastDump = true;
    }

    /// <summary>
    /// Forwarder fields accept null and empty, so a later event without forwarding information
    /// clears them.
    /// </summary>
    private void SetForwarderNumber(string forwarderNumber)
    {
        if (forwarderNumber == ForwarderNumber) return;

        ForwarderNumber = forwarderNumber;
        _forwarderNumberChanged.OnNext(forwarderNumber);
        ChangedSinceLastDump = true;
        SetTapiChanged(true);
    }

    private void SetForwarderName(string forwarderName)
    {
        if (forwarderName == ForwarderName) return;

        ForwarderName = forwarderName;
        _forwarderNameChanged.OnNext(forwarderName);
        ChangedSinceLastDump = true;
        SetTapiChanged(true);
    }

    private void SetForwardType(UciForwardType forwardType)
    {
        if (forwardType == UciForwardType) return;

        UciForwardType = forwardType;
        _forwardTypeChanged.OnNext(forwardType);
        ChangedSinceLastDump = true;
        SetTapiChanged(true);
    }

    /// <summary>
    /// Driven only by the SIP call link, never by UpdatePossibleActions.
    /// </summary>
    private void SetIsAnswerCallPossible(bool isAnswerCallPossible)
    {
        if (isAnswerCallPossible == IsAnswerCallPossible) return;

        IsAnswerCallPossible = isAnswerCallPossible;
        Logger.Trace($"Fire IsAnswerCallPossibleChanged {isAnswerCallPossible}");
        _isAnswerCallPossibleChanged.OnNext(isAnswerCallPossible);
        ChangedSinceLastDump = true;
    }

    private void SetIsGrabVoicemailBoxCallPossible(bool isGrabVoicemailBoxCallPossible)
    {
        if (isGrabVoicemailBoxCallPossible == IsGrabVoicemailBoxCallPossible) return;

        IsGrabVoicemailBoxCallPossible = isGrabVoicemailBoxCallPossible;
        Logger.Trace($"Fire IsGrabVoicemailBoxCallPossibleChanged {isGrabVoicemailBoxCallPossible}");
        _isGrabVoicemailBoxCallPossibleChanged.OnNext(isGrabVoicemailBoxCallPossible);
        ChangedSinceLastDump = true;
    }
    private void SetIsHoldCallPossible(bool isHoldCallPossible)
    {
        if (isHoldCallPossible == IsHoldCallPossible) return;

        IsHoldCallPossible = isHoldCallPossible;
        Logger.Trace($"Fire IsHoldCallPossibleChanged {isHoldCallPossible}");
        _isHoldCallPossibleChanged.OnNext(isHoldCallPossible);
        ChangedSinceLastDump = true;
    }


    private void SetIsResumeCallPossible(bool isResumeCallPossible)
    {
        if (isResumeCallPossible == IsResumeCallPossible) return;

        IsResumeCallPossible = isResumeCallPossible;
        Logger.Trace($"Fire IsResumeCallPossibleChanged {isResumeCallPossible}");
        _isResumeCallPossibleChanged.OnNext(isResumeCallPossible);
        ChangedSinceLastDump = true;
    }

    private void SetIsSwitchPhonePossible(bool isSwitchPhonePossible)
    {
        if (isSwitchPhonePossible == IsSwitchPhonePossible) return;

        IsSwitchPhonePossible = isSwitchPhonePossible;
        Logger.Trace($"Fire IsSwitchPhonePossibleChanged {isSwitchPhonePossible}");
        _isSwitchPhonePossibleChanged.OnNext(isSwitchPhonePossible);
        ChangedSinceLastDump = true;
    }

    private void SetIsParkAndOrbitPossible(bool isParkAndOrbitPossible)
    {
        if (isParkAndOrbitPossible == IsParkAndOrbitPossible) return;

        IsParkAndOrbitPossible = isParkAndOrbitPossible;
        Logger.Trace($"Fire IsParkAndOrbitPossibleChanged {isParkAndOrbitPossible}");
        _isParkAndOrbitPossibleChanged.OnNext(isParkAndOrbitPossible);
        ChangedSinceLastDump = true;
    }


    private void SetIsForwardCallPossible(bool isForwardCallPossible)
    {
        if (isForwardCallPossible == IsForwardCallPossible) return;

        IsForwardCallPossible = isForwardCallPossible;
        Logger.Trace($"Fire IsForwardCallPossibleChanged {isForwardCallPossible}");
        _isForwardCallPossibleChanged.OnNext(isForwardCallPossible);
        ChangedSinceLastDump = true;
    }

    private void SetIsTransferSourcePossible(bool isTransferSourcePossible)
    {
        if (isTransferSourcePossible == IsTransferSourcePossible) return;

        IsTransferSourcePossible = isTransferSourcePossible;
        Logger.Trace($"Fire IsTransferSourcePossibleChanged {isTransferSourcePossible}");
        _isTransferSourcePossibleChanged.OnNext(isTransferSourcePossible);
        ChangedSinceLastDump = true;
    }

    private void SetIsTransferDestinationPossible(bool isTransferDestinationPossible)
    {
        if (isTransferDestinationPossible == IsTransferDestinationPossible) return;

        IsTransferDestinationPossible = isTransferDestinationPossible;
        Logger.Trace($"Fire IsTransferDestinationPossibleChanged {isTransferDestinationPossible}");
        _isTransferDestinationPossibleChanged.OnNext(isTransferDestinationPossible);
        ChangedSinceLastDump = true;
    }

    private void SetIsTransferToConferenceDestinationPossible(bool isTransferToConferenceDestinationPossible)
    {
        if (isTransferToConferenceDestinationPossible == IsTransferToConferenceDestinationPossible) return;

        IsTransferToConferenceDestinationPossible = isTransferToConferenceDestinationPossible;
        Logger.Trace($"Fire IsTransferToConferenceDestinationPossibleChanged {isTransferToConferenceDestinationPossible}");
        _isTransferToConferenceDestinationPossible.OnNext(isTransferToConferenceDestinationPossible);
        ChangedSinceLastDump = true;
    }

    private void SetIsTransferToVoicemailBoxPossible(bool isTransferToVoicemailBoxPossible)
    {
        if (isTransferToVoicemailBoxPossible == IsTransferToVoicemailBoxPossible) return;

        IsTransferToVoicemailBoxPossible = isTransferToVoicemailBoxPossible;
        Logger.Trace($"Fire IsTransferToVoicemailBoxPossibleChanged {isTransferToVoicemailBoxPossible}");
        _isTransferToVoicemailBoxPossibleChanged.OnNext(isTransferToVoicemailBoxPossible);
        ChangedSinceLastDump = true;
    }

    private void SetIsPlayDtmfPossible(bool isPlayDtmfPossible)
    {
        if (isPlayDtmfPossible == IsPlayDtmfPossible) return;

        IsPlayDtmfPossible = isPlayDtmfPossible;
        Logger.Trace($"Fire IsPlayDtmfPossibleChanged {isPlayDtmfPossible}");
        _isPlayDtmfPossibleChanged.OnNext(isPlayDtmfPossible);
        ChangedSinceLastDump = true;
    }

    private void SetIsMonitorCallPossible(bool isMonitorCallPossible)
    {
        if (isMonitorCallPossible == IsMonitorCallPossible) return;

        IsMonitorCallPossible = isMonitorCallPossible;
        Logger.Trace($"Fire IsMonitorCallPossibleChanged {isMonitorCallPossible}");
        _isMonitorCallPossibleChanged.OnNext(isMonitorCallPossible);
        ChangedSinceLastDump = true;
    }

    /// <summary>
    /// Fed from the UCI call's recorder flag rather than derived from the call state.
    /// </summary>
    private void SetIsMonitoringCall(bool isMonitoringCall)
    {
        if (isMonitoringCall == IsMonitoringCall) return;

        IsMonitoringCall = isMonitoringCall;
        Logger.Trace($"Fire IsMonitoringCallChanged {isMonitoringCall}");
        _isMonitoringCallChanged.OnNext(isMonitoringCall);
        ChangedSinceLastDump = true;
    }

    private void SetIsPlaceConsultationCallPossible(bool isPlaceConsultationCallPossible)
    {
        if (isPlaceConsultationCallPossible == IsPlaceConsultationCallPossible) return;

        IsPlaceConsultationCallPossible = isPlaceConsultationCallPossible;
        Logger.Trace($"Fire IsPlaceConsultationCallPossibleChanged {isPlaceConsultationCallPossible}");
        _isPlaceConsultationCallPossibleChanged.OnNext(isPlaceConsultationCallPossible);
        ChangedSinceLastDump = true;
    }

    private void SetIsTransferConsultationCallPossible(bool isTransferConsultationCallPossible)
    {
        if (isTransferConsultationCallPossible == IsTransferConsultationCallPossible) return;

        IsTransferConsultationCallPossible = isTransferConsultationCallPossible;
        Logger.Trace($"Fire IsTransferConsultationCallPossibleChanged {isTransferConsultationCallPossible}");
        _isTransferConsultationCallPossibleChanged.OnNext(isTransferConsultationCallPossible);
        ChangedSinceLastDump = true;
    }

    private void SetIsTransferToConferenceConsultationCallPossible(bool isTransferToConferenceConsultationCallPossible)
    {
        if (isTransferToConferenceConsultationCallPossible == IsTransferToConferenceConsultationCallPossible) return;

        IsTransferToConferenceConsultationCallPossible = isTransferToConferenceConsultationCallPossible;
        Logger.Trace($"Fire IsTransferToConferenceConsultationCallPossibleChanged {isTransferToConferenceConsultationCallPossible}");
        _isTransferToConferenceConsultationCallPossibleChanged.OnNext(isTransferToConferenceConsultationCallPossible);
        ChangedSinceLastDump = true;
    }

    private void SetIsConferencePossible(bool isConferencePossible)
    {
        if (isConferencePossible == IsConferencePossible) return;

        IsConferencePossible = isConferencePossible;
        Logger.Trace($"Fire IsConferencePossibleChanged {isConferencePossible}");
        _isConferencePossibleChanged.OnNext(isConferencePossible);
        ChangedSinceLastDump = true;
    }

    /// <summary>
    /// Driven by the SIP call's connected flag.
    /// </summary>
    private void SetIsMutePossible(bool isMutePossible)
    {
        if (isMutePossible == IsMutePossible) return;

        IsMutePossible = isMutePossible;
        Logger.Trace($"Fire IsMutePossibleChanged {isMutePossible}");
        _isMutePossibleChanged.OnNext(isMutePossible);
        ChangedSinceLastDump = true;
    }

    private void SetIsConferenceMuted(bool isMuted)
    {
        if (isMuted == IsConferenceMuted) return;

        IsConferenceMuted = isMuted;
        _isConferenceMutedChanged.OnNext(isMuted);
        ChangedSinceLastDump = true;
    }

    private void SetIsConferenceListening(bool isListening)
    {
        if (isListening == IsConferenceListening) return;

        IsConferenceListening = isListening;
        _isConferenceListeningChanged.OnNext(isListening);
        ChangedSinceLastDump = true;
    }

    private void SetIsConferenceTalking(bool isTalking)
    {
        if (isTalking == IsConferenceTalking) return;

        IsConferenceTalking = isTalking;
        _isConferenceTalkingChanged.OnNext(isTalking);
    }

    /// <summary>
    /// Fed from the non-zero test on the conference event's want-to-speak value.
    /// </summary>
    private void SetDoesWantToSpeakToConference(bool doesWantToSpeakToConference)
    {
        if (doesWantToSpeakToConference == DoesWantToSpeakToConference) return;

        DoesWantToSpeakToConference = doesWantToSpeakToConference;
        _doesWantToSpeakToConferenceChanged.OnNext(doesWantToSpeakToConference);
        ChangedSinceLastDump = true;
    }

    private void SetConferenceRoomId(string conferenceRoomId)
    {
        if (conferenceRoomId == ConferenceRoomId) return;

        ConferenceRoomId = conferenceRoomId;
        _conferenceRoomIdChanged.OnNext(conferenceRoomId);
        ChangedSinceLastDump = true;
    }

    /// <summary>
    /// One-way latch. A false input is ignored, and once true the property stays true, so true is
    /// published at most once.
    /// </summary>
    private void SetIsOwnConferenceCall(bool isOwnConferenceCall)
    {
        if (!isOwnConferenceCall) return;
        if (IsOwnConferenceCall) return;

        IsOwnConferenceCall = true;
        _isOwnConferenceCallChanged.OnNext(true);
        ChangedSinceLastDump = true;
    }

    /// <summary>
    /// UpdatePossibleActions also reads this, so each update path sets it before that call.
    /// </summary>
    private void SetIsConferenceAdmin(bool isConferenceAdmin)
    {
        if (isConferenceAdmin == IsConferenceAdmin) return;

        IsConferenceAdmin = isConferenceAdmin;
        _isConferenceAdminChanged.OnNext(isConferenceAdmin);
        ChangedSinceLastDump = true;
    }

    private void SetIsConsultationCall(bool isConsultationCall)
    {
        if (isConsultationCall == IsConsultationCall) return;

        IsConsultationCall = isConsultationCall;
        _isConsultationCallChanged.OnNext(isConsultationCall);
        ChangedSinceLastDump = true;
    }

    /// <summary>
    /// Joins the non-empty entries of a Java list with ", ". For example, ["a", "", null, "b"]
    /// gives "a, b", and a null or empty list gives an empty string. Each entry is cast to string.
    /// </summary>
    private string ListToLogString(java.util.List javaList)
    {
        var logString = string.Empty;
        if (javaList == null) return logString;

        for (var i = 0; i < javaList.size(); i++)
        {
            var entry = (string)javaList.get(i);
            if (string.IsNullOrEmpty(entry)) continue;
            logString = string.IsNullOrEmpty(logString) ? entry : $"{logString}, {entry}";
        }

        return logString;
    }

    #endregion

    #region Dump

    /// <summary>
    /// True when this participant or its linked SIP call has changed since the last dump; with no
    /// SIP call, only this participant's flag counts.
    /// </summary>
    internal bool ShouldDumpToLog()
    {
        return ChangedSinceLastDump || (_localSipCall?.ChangedSinceLastDump ?? false);
    }

    /// <summary>
    /// Writes a snapshot framed by tilde lines. This participant's flag is cleared before writing;
    /// the SIP call's block and flag are left to its own DumpToStringBuilder.
    /// </summary>
    internal void DumpToStringBuilder(StringBuilder builder)
    {
        ChangedSinceLastDump = false;
            
        builder.AppendLine("~~~~~~");
        builder.AppendLine($"Participant ID:            {CallParticipantId}");
        builder.AppendLine($"UCI Call ID:               {UciCallId}");
        builder.AppendLine($"UCI call state:            {UciCallState}");

        builder.AppendLine($"Own number / name:         {OwnNumber} / {OwnName}");
        builder.AppendLine($"Peer number / name:        {PeerNumber} / {PeerName}");

        builder.AppendLine($"Conference room:           {ConferenceRoomId}");
        builder.AppendLine($"Is own conference call:    {IsOwnConferenceCall}");

        // Forwarding lines appear only when a forward type is known.
        if (UciForwardType != UciForwardType.Undefined)
        {
            builder.AppendLine($"Forward type:              {UciForwardType}, Forwarded by {ForwarderNumber} / {ForwarderName}");
            builder.AppendLine($"Forwarded by               {ForwarderNumber} / {ForwarderName}");
        }

        builder.AppendLine($"Avatar:                    {PeerAvatarHash}");
        builder.AppendLine($"Phone names:               {_phoneNamesForTrace}");
        builder.AppendLine($"Channels:                  {_channelNamesForTrace}");

        // Consultation lines appear for a consultation call, or whenever a reference is stored
        // even if the call is not itself a consultation.
        if (IsConsultationCall || !string.IsNullOrEmpty(ConsultationCallReference))
        {
            builder.AppendLine($"Is consultation call:      {IsConsultationCall}");
            builder.AppendLine($"Reference:                 {ConsultationCallReference}");
        }

        // This pattern matches only when the set is non-null and holds at least one ID.
        if (_sipCallIdsFromUciCall is { Count: > 0 })
        {
            builder.AppendLine("Related SIP Calls:");
            foreach (var sipCallId in _sipCallIdsFromUciCall)
            {
                builder.AppendLine($"                           {sipCallId}");
            }
        }

        builder.AppendLine($"Is muted:                  {IsMuted}");

        builder.AppendLine($"Is answer call possible:   {IsAnswerCallPossible}");
        // The SIP call's dump is nested inside the frame when a SIP call is linked; otherwise the
        // frame closes directly.
        _localSipCall?.DumpToStringBuilder(builder);
        builder.AppendLine("~~~~~~");
    }

    #endregion
}
