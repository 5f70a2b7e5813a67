/*
 * Keeps the client's model of ongoing calls by merging two event streams into CallGroup objects:
 * UCI call, conference and CCBS states from the PBX side, and SIP call states from the local soft
 * phone. User commands are put on the inherited AsyncQueue and run one at a time; each one finds
 * its participant or group under _lock, checks a capability flag and sends a UCI or SIP request.
 * Events arrive synchronously through OnEventReceived under the same lock and update the groups;
 * most handlers end in CommonCallEventHandling, which relinks SIP calls, recomputes and publishes
 * the audio state, and logs changed groups. Commands that start or resume a call first run
 * HoldOrDisconnectPrimaryCall, which polls until no other active call group remains. Subscribers
 * see the groups through Connect and the two replaying observables.
 */
using System.Text;
using DynamicData;
using NLog;
using SolvaRia.Headsets.Headsets;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Services.SIP;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Utils;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using CallState = de.cyteren.integration.uci.java.v30.values.CallState;
using CcbsCall = de.cyteren.integration.uci.java.v30.types.CcbsCall;

namespace CYTEREN.Domain.Services.Call.Phone;

using Call = de.cyteren.integration.uci.java.v30.types.Call;
using ConferenceCall = de.cyteren.integration.uci.java.v30.types.ConferenceCall;

public partial class PhoneService : AsyncQueue<Func<Task>>, IPhoneService, IEventReceiver
{
    /// <summary>
    /// GrabCall puts this prefix in front of a function key ID, so for key ID 12 PlaceCallWithPhone
    /// dials "*812" with an empty phone ID.
    /// </summary>
    private const string AutoAnswerKey = "*8";

    /// <summary>
    /// Created per agent name in the constructor, so several instances can log under separate agent
    /// names.
    /// </summary>
    private readonly NLog.Logger _logger;

    /// <summary>
    /// Hash of the last call-group dump written at Info level; DumpCallGroups compares against it
    /// so the same multi-line text is not logged twice in a row.
    /// </summary>
    private int _lastLogMessageHash;

    /// <summary>
    /// Each dependency is either passed in or resolved from the Splat locator in the constructor.
    /// EnsureServices runs again before every queued command and in Connect.
    /// </summary>
    private IEventService? _eventService;
    private IUciConnectionService? _uciConnectionService;
    private IUciCallService? _uciCallService;
    private IUciFunctionKeyService? _uciFunctionKeyService;
    private IUciUserStateService? _uciUserStateService;
    private ISipService? _sipService;
    private IPhoneNumberConverterService? _phoneNumberConverterService;
    private IRestUsersService? _restUsersService;
    private IUciConferenceService? _uciConferenceService;
    private IUciCallCompletionBusySubscriberService? _uciCallCompletionBusySubscriberService;

    /// <summary>
    /// The last computed audio state. CalculateAudioState sets it only when the primary or ringing
    /// call changes, and sends it out in an AudioStateEvent.
    /// </summary>
    private PhoneAudioState _phoneAudioState;
    /// <summary>
    /// Local SIP calls keyed by SipCallId. An entry is created on the first SipCallStateEvent for
    /// an ID and removed when that call reports disconnected or on CleanUp. The event handlers and
    /// HoldOrDisconnectPrimaryCall read and change it while holding _lock.
    /// </summary>
    private readonly Dictionary<string, SipCall> _sipCallDictionary = new();
    /// <summary>
    /// -1 means no primary call. CalculateAudioState compares the new ID with this one, so a
    /// changed PjSUA call ID on the same group still counts as a change.
    /// </summary>
    private int _primaryPjCallId = -1;
    /// <summary>
    /// First group whose SIP state is Ringing, as of the last CalculateAudioState. AnswerCall
    /// without an ID answers this group's primary participant.
    /// </summary>
    private CallGroup? _ringingCallGroup;
    private int _ringingPjCallId = -1;

    /// <summary>
    /// The list of live call groups. Only AddCallGroup, RemoveCallGroup and ClearCallGroups change
    /// it, and each of them publishes the new count afterwards. Connect exposes it keyed by
    /// CallGroupId.
    /// </summary>
    private readonly ISourceList<CallGroup> _callGroupSourceList = new SourceList<CallGroup>();
    /// <summary>
    /// Has no buffer limit, so a late subscriber receives every primary-group change since start,
    /// including the null sent when no call is primary anymore.
    /// </summary>
    private readonly ISubject<CallGroup?> _primaryCallGroupChanged = new ReplaySubject<CallGroup?>();
    /// <summary>
    /// Buffer of one, so a new subscriber receives at once the most recent call-group count.
    /// </summary>
    private readonly ISubject<int> _ongoingCallsCountChanged = new ReplaySubject<int>(1);
    public IObservable<CallGroup> PrimaryCallGroupChanged => _primaryCallGroupChanged;
    public IObservable<int> OngoingCallsCountChanged => _ongoingCallsCountChanged;

    /// <summary>
    /// Set only through SetPrimaryCallGroup from CalculateAudioState. HangupCall without an ID uses
    /// its primary participant.
    /// </summary>
    private CallGroup? _primaryCallGroup;
    /// <summary>
    /// The redial pair is stored before the hold check and before dialing, so a headset Redial
    /// repeats the last attempt even if it stopped there. After PressQuickDialKey the "number" is
    /// the function key ID and the source is unknown.
    /// </summary>
    private PhoneNumberSource _redialPhoneNumberSource = PhoneNumberSource.IsFromUnknownSource;
    private string? _redialPhoneNumber;

    /// <summary>
    /// Loaded on first use by IsOwnPhoneNumberAsync and reset to null by CleanUp, so the numbers
    /// are fetched again after the next login.
    /// </summary>
    private List<PhoneNumberInfo>? _ownPhoneNumbers;

    /// <summary>
    /// Shared by the synchronous event handlers, the lookup helpers, the synthesized UCI states in
    /// queued commands and the scan in HoldOrDisconnectPrimaryCall, so the call-group list and the
    /// SIP cache are never read halfway through an update.
    /// </summary>
    private readonly object _lock = new();

    /// <summary>
    /// Together with EventTypes this is what the event service is told to deliver. The switch in
    /// OnEventReceived has one case for each of the seven event types listed below.
    /// </summary>
    public List<EventTypeFilter> EventTypeFilters { get; } =
    [
        EventTypeFilter.ConnectionEvents,
        EventTypeFilter.CallEvents,
        EventTypeFilter.HardwareEvents
    ];

    public List<EventType> EventTypes { get; } =
    [
        EventType.UciConnectionStateEvent,
        EventType.SipCallStateEvent,
        EventType.SipIncomingCallEvent,
        EventType.UciCallStateEvent,
        EventType.UciConferenceCallStateEvent,
        EventType.UciCcbsEvent,
        EventType.HeadsetActionEvent
    ];

    /// <summary>
    /// Every parameter is optional; a missing one is taken from Locator.Current. EnsureServices
    /// runs before BeginQueueing, so the queue is started only after the services have been
    /// checked.
    /// </summary>
    public PhoneService(
        IEventService? eventService = null, IUciConnectionService? uciConnectionService = null,
        IUciCallService? uciCallService = null, IUciConferenceService? uciConferenceService = null,
        IUciCallCompletionBusySubscriberService? uciCallCompletionBusySubscriberService = null,
        IUciFunctionKeyService? uciFunctionKeyService = null, IUciUserStateService? uciUserStateService = null,
        ISipService? sipService = null, IPhoneNumberConverterService? phoneNumberConverterService = null,
        IRestUsersService? restUsersService = null, string agentName = null)
    {
        _logger = NLogConfigurator.GetLogger4CurrentClass(agentName);
        _eventService = eventService ?? Locator.Current.GetService<IEventService>();
        _uciConnectionService = uciConnectionService ?? Locator.Current.GetService<IUciConnectionService>();
        _uciCallService = uciCallService ?? Locator.Current.GetService<IUciCallService>();
        _uciConferenceService = uciConferenceService ??  Locator.Current.GetService<IUciConferenceService>();
        _uciCallCompletionBusySubscriberService = uciCallCompletionBusySubscriberService ?? Locator.Current.GetService<IUciCallCompletionBusySubscriberService>();
        _uciFunctionKeyService = uciFunctionKeyService ?? Locator.Current.GetService<IUciFunctionKeyService>();
        _uciUserStateService = uciUserStateService ?? Locator.Current.GetService<IUciUserStateService>();
        _sipService = sipService ?? Locator.Current.GetService<ISipService>();
        _phoneNumberConverterService = phoneNumberConverterService ?? Locator.Current.GetService<IPhoneNumberConverterService>();
        _restUsersService = restUsersService ?? Locator.Current.GetService<IRestUsersService>();

        EnsureServices();

        BeginQueueing();
    }

    public void PlaceCallWithPhone(string phoneNumber, string phoneId, PhoneNumberSource phoneNumberSource, string requestedCallParticipantId = "")
    {
        // Only logs and enqueues. The work runs later on the queue, after every command enqueued
        // before it has finished.
        _logger.Trace($"Enqueue place call to {phoneNumber}, phone {phoneId}, source {phoneNumberSource}");

        Enqueue(async () =>
        {
            // A call to one of the user's own numbers is dropped silently, before the redial
            // number is stored. The check compares the raw input, not the cleaned dial string.
            if (await IsOwnPhoneNumberAsync(phoneNumber))
                return;

            _redialPhoneNumber = phoneNumber;
            _redialPhoneNumberSource = phoneNumberSource;

            // Holds, hangs up or leaves every other active call first; if one can't be cleared,
            // nothing is dialed.
            if (!await HoldOrDisconnectPrimaryCall())
                return;

            // The converter may rewrite the number; an empty result ends the command without a UCI
            // request.
            var phoneNumberCleaned = CleanAndFixDialString(phoneNumber, phoneNumberSource);
            if (string.IsNullOrEmpty(phoneNumberCleaned))
                return;

            _logger.Info($"Place call to {phoneNumber}, phone {phoneId}, source {phoneNumberSource} -> {phoneNumberCleaned}");
            // An empty ID means the PBX did not place the call. The failure is reported only when
            // a specific phone was chosen.
            var uciCallId = await _uciCallService.PlaceCallWithPhoneAsync(phoneNumberCleaned, phoneId);
            if (string.IsNullOrEmpty(uciCallId))
            {
                if (!string.IsNullOrEmpty(phoneId))
                    _callOnChosenPhoneFailedChanged.OnNext(phoneId);
                return;
            }

            // Builds the first OUTGOING state locally so a call group with the requested
            // participant ID exists at once, without waiting for the PBX event.
            var call = new Call();
            call.setId(uciCallId);
            call.setState(CallState.OUTGOING);
            call.setCaller(java.lang.Boolean.TRUE);
            call.setCalledNumber(phoneNumberCleaned);

            // under the lock of the events: the PBX's own first state of the call may come at the same time
            lock (_lock)
            {
                // If the PBX's own event for this ID was handled first, this updates that group.
                // Otherwise it creates the group with requestedCallParticipantId, and the later
                // PBX event updates it.
                OnUciCallState(call, requestedCallParticipantId);
            }
        });
    }

    public void PressQuickDialKey(string functionKeyId, string? phoneId = null)
    {
        _logger.Trace("Enqueue PressQuickDialKey " + functionKeyId);

        Enqueue(async () =>
        {
            // The function key ID becomes the redial "number", so a headset Redial afterwards
            // dials the key ID as a phone number.
            _redialPhoneNumber = functionKeyId;
            _redialPhoneNumberSource = PhoneNumberSource.IsFromUnknownSource;

            if (!await HoldOrDisconnectPrimaryCall())
                return;

            _logger.Info("PressQuickDialKey: " + functionKeyId);
            // The key press is sent even when no call could be held, but only if
            // HoldOrDisconnectPrimaryCall returned true.
            await _uciFunctionKeyService.PressKeyAsync(
                functionKeyId: functionKeyId,
                param: phoneId);
        });
    }

    public void AnswerCall()
    {
        _logger.Trace("Enqueue answer call with primary call");
        // With no ID, DoAnswerCall answers the group stored as ringing by the last audio-state
        // calculation.
        Enqueue(() => DoAnswerCall());
    }

    public void AnswerCall(string callParticipantId)
    {
        _logger.Trace("Enqueue answer call CallParticipantId: " + callParticipantId);
        Enqueue(() => DoAnswerCall(callParticipantId));
    }

    /// <summary>
    /// Answers through the local SIP stack, not through UCI. Each check returns quietly: no
    /// participant, no answerable SIP call, no SIP call, or already answered. Other calls are held
    /// before answering. HoldOrDisconnectPrimaryCall skips groups whose answer is still possible,
    /// so the call being answered is left alone.
    /// </summary>
    private async Task DoAnswerCall(string? callParticipantId = null)
    {
        _logger.Info("Answer call CallParticipantId: " + callParticipantId);

        var callParticipant = callParticipantId == null ? _ringingCallGroup?.PrimaryCallParticipant : GetCallParticipantFromId(callParticipantId);
        if (callParticipant == null)
            return;

        if (!callParticipant.IsAnswerCallPossible)
        {
            _logger.Info("Cannot answer call, CallParticipant has no ringing SIP call");
            return;
        }
        var sipCall = callParticipant.SipCall;
        if (sipCall == null)
            return;

        if (sipCall.Answered)
        {
            _logger.Info("Call with participant " + callParticipant + " has already been answered");
            return;
        }

        if (!await HoldOrDisconnectPrimaryCall())
            return;

        _logger.Info("PjSUA Call ID: " + sipCall.PjCallId);
        await _sipService.AnswerCall(sipCall.PjCallId);
        // Set after the SIP request, so a second AnswerCall for the same participant is logged and
        // ignored.
        sipCall.Answered = true;
    }

    public void HangupCall()
    {
        _logger.Trace("Enqueue hangup with primary call");
        // With no ID, DoHangupCall uses the primary participant of the current primary call group.
        Enqueue(() => DoHangupCall());
    }

    public void HangupCall(string callParticipantId)
    {
        _logger.Trace("Enqueue hangup CallParticipantId: " + callParticipantId);
        Enqueue(() => DoHangupCall(callParticipantId));
    }

    /// <summary>
    /// Works in two steps per participant. The first call marks IsDeclinedManually and asks the PBX
    /// to hang up by UCI call ID. A later call for the same participant finds the flag set, hangs
    /// up the local SIP call once, and then feeds a HANGUP state into OnUciCallState itself.
    /// </summary>
    private async Task DoHangupCall(string? callParticipantId = null)
    {
        _logger.Info("Hangup CallParticipantId: " + callParticipantId);

        var callParticipant = callParticipantId == null ? _primaryCallGroup?.PrimaryCallParticipant : GetCallParticipantFromId(callParticipantId);
        if (callParticipant == null)
            return;

        var sipCall = callParticipant.SipCall;

        if (callParticipant.IsDeclinedManually == false)
        {
            callParticipant.IsDeclinedManually = true;
            _logger.Info("UCI Call ID: " + callParticipant.UciCallId);
            await _uciCallService.HangupCallAsync(callParticipant.UciCallId);
        }
        else
        {
            if (sipCall is not null && !sipCall.HangUpCalled)
            {
                // A SIP call that is still ringing is rejected with reason 486; an established one
                // is ended with 0.
                var signalingError = sipCall.IsRinging ? 486 : 0;

                _logger.Info("PjSUA Call ID: " + sipCall.PjCallId + ", reason " + signalingError);
                await _sipService.HangupCall(sipCall.PjCallId, signalingError);
                // Guards the SIP hangup so a third call for the same participant does not send it
                // again.
                sipCall.HangUpCalled = true;
            }

            // Missing feedback following (published) uci hangup command
            var call = new Call();
            call.setId(callParticipant.UciCallId);
            call.setState(CallState.HANGUP);
            
            // Taken like the PBX events. If the participant's group has no participants left after
            // this state, RemoveCallGroupWhenObsolete drops it.
            lock (_lock)
            {
                OnUciCallState(call);
            }
        }
    }

    public void Hold(string callParticipantId)
    {
        _logger.Trace("Enqueue hold CallParticipantId: " + callParticipantId);
        Enqueue(() => DoHold(callParticipantId));
    }

    /// <summary>
    /// Also called from HoldOrDisconnectPrimaryCall. It sends the request and returns; the held
    /// state arrives later as a UCI event.
    /// </summary>
    private async Task DoHold(string callParticipantId)
    {
        _logger.Info("Hold CallParticipantId: " + callParticipantId);

        var callParticipant = GetCallParticipantFromId(callParticipantId);
        if (callParticipant == null)
            return;

        if (!callParticipant.IsHoldCallPossible)
        {
            _logger.Info("Hold call not possible in current state");
            return;
        }

        _logger.Info("Hold UCI Call ID: " + callParticipant.UciCallId);
        await _uciCallService.HoldAsync(callParticipant.UciCallId);
    }

    public void Resume(string callParticipantId)
    {
        _logger.Trace("Enqueue resume CallParticipantId: " + callParticipantId);
        // A participant that is not a consultation call first clears every other active call. A
        // consultation call resumes without that step.
        Enqueue(async () =>
        {
            _logger.Info("Resume CallParticipantId: " + callParticipantId);

            var callParticipant = GetCallParticipantFromId(callParticipantId);
            if (callParticipant == null)
                return;

            if (!callParticipant.IsResumeCallPossible)
            {
                _logger.Info("Resume call not possible in current state");
                return;
            }

            if (!callParticipant.IsConsultationCall)
            {
                if (!await HoldOrDisconnectPrimaryCall())
                    return;
            }

            _logger.Info("Resume UCI Call ID: " + callParticipant.UciCallId);
            await _uciCallService.ResumeAsync(callParticipant.UciCallId, string.Empty);
        });
    }

    public void ParkAndOrbit(string callParticipantId, string parkAndOrbitNumber, string phoneId)
    {
        _logger.Trace($"Enqueue parkAndOrbit CallParticipantId: {callParticipantId}, parkAndOrbitNumber {parkAndOrbitNumber}, phone {phoneId}");
        // Only participants whose IsParkAndOrbitPossible flag allows it are parked; the number and
        // phone ID go to the UCI service unchanged.
        Enqueue(async () =>
        {
            _logger.Info($"ParkAndOrbit CallParticipantId: {callParticipantId}, parkAndOrbitNumber {parkAndOrbitNumber}, phone {phoneId}");

            var callParticipant = GetCallParticipantFromId(callParticipantId);
            if (callParticipant == null)
                return;

            if (!callParticipant.IsParkAndOrbitPossible)
            {
                _logger.Info("Park & orbit call not possible in current state");
                return;
            }

            _logger.Info($"ParkAndOrbit UCI Call ID: {callParticipant.UciCallId}, parkAndOrbitNumber {parkAndOrbitNumber}, phone {phoneId}");
            await _uciCallService.ParkAndOrbitAsync(callParticipant.UciCallId, parkAndOrbitNumber, phoneId);
        });
    }

    public void SwitchPhone(string callParticipantId)
    {
        _logger.Trace("Enqueue switchPhone CallParticipantId: " + callParticipantId);
        // The participant's IsSwitchPhonePossible flag decides; the log text says that flag covers
        // both call state and licensing.
        Enqueue(async () =>
        {
            _logger.Info("SwitchPhone CallParticipantId: " + callParticipantId);

            var callParticipant = GetCallParticipantFromId(callParticipantId);
            if (callParticipant == null)
                return;

            if (!callParticipant.IsSwitchPhonePossible)
            {
                _logger.Info("Switch phone not possible in current state or not licsended");
                return;
            }

            _logger.Info("SwitchPhone UCI Call ID: " + callParticipant.UciCallId);
            await _uciCallService.SwitchPhoneAsync(callParticipant.UciCallId);
        });
    }

    public void Forward(string callParticipantId, string destinationNumber, PhoneNumberSource phoneNumberSource)
    {
        _logger.Trace($"Enqueue forward CallParticipantId: {callParticipantId} to {destinationNumber}, source {phoneNumberSource}");

        // Checks in order: own-number guard on the raw destination, participant lookup, capability
        // flag, and then dial-string cleaning. An empty cleaned string ends the command.
        Enqueue(async () =>
        {
            if (await IsOwnPhoneNumberAsync(destinationNumber))
                return;

            _logger.Info($"Forward CallParticipantId: {callParticipantId} to {destinationNumber}, source {phoneNumberSource}");

            var callParticipant = GetCallParticipantFromId(callParticipantId);
            if (callParticipant == null)
                return;

            if (!callParticipant.IsForwardCallPossible)
            {
                _logger.Info("Forward call not possible in current state");
                return;
            }

            var dialString = CleanAndFixDialString(destinationNumber, phoneNumberSource);
            if (string.IsNullOrEmpty(dialString))
                return;

            _logger.Info($"Forward UCI Call ID: {callParticipant.UciCallId} to {destinationNumber}, source {phoneNumberSource}");
            await _uciCallService.ForwardAsync(callParticipant.UciCallId, dialString);
        });
    }

    public void Transfer(string callParticipantIdActive, string callParticipantIdOnHold)
    {
        _logger.Trace("Enqueue transfer CallParticipantId: " + callParticipantIdActive + " to " + callParticipantIdOnHold);
        // Both participants must exist. The first must be a valid transfer source and the second a
        // valid destination; only then is the UCI transfer sent with both UCI call IDs.
        Enqueue(async () =>
        {
            _logger.Info("Transfer CallParticipantId: " + callParticipantIdActive + " to " + callParticipantIdOnHold);

            var active = GetCallParticipantFromId(callParticipantIdActive);
            var holding = GetCallParticipantFromId(callParticipantIdOnHold);
            if (active == null) return;
            if (holding == null) return;

            if (!active.IsTransferSourcePossible)
            {
                _logger.Info("Transfer participant " + active + " not possible in current state");
                return;
            }

            if (!holding.IsTransferDestinationPossible)
            {
                _logger.Info("Transfer call to participant " + holding + " not possible in current state");
                return;
            }

            _logger.Info("Transfer UCI Call ID: " + active.UciCallId + " to " + holding.UciCallId);
            await _uciCallService.TransferAsync(active.UciCallId, holding.UciCallId);
        });
    }

    public void TransferToVoicemailBox(string callParticipantId, string mailboxId)
    {
        _logger.Trace("Enqueue transferToVoicemailBox CallParticipantId: " + callParticipantId + " to " + mailboxId);
        // The mailbox ID is passed through as given; only the participant's
        // IsTransferToVoicemailBoxPossible flag is checked.
        Enqueue(async () =>
        {
            _logger.Info("TransferToVoicemailBox CallParticipantId: " + callParticipantId + " to " + mailboxId);

            var callParticipant = GetCallParticipantFromId(callParticipantId);
            if (callParticipant == null) return;

            if (!callParticipant.IsTransferToVoicemailBoxPossible)
            {
                _logger.Info("Transfer call to voicemail box not possible in current state");
                return;
            }

            _logger.Info("TransferToVoicemailBox UCI Call ID: " + callParticipant.UciCallId + " to " + mailboxId);
            await _uciCallService.TransferToVoicemailBoxAsync(callParticipant.UciCallId, mailboxId);
        });
    }

    public void PlayDtmf(string callParticipantId, string dtmfString)
    {
        _logger.Trace("Enqueue playDtmf CallParticipantId: " + callParticipantId + ", " + dtmfString);
        // Tones go through the local SIP call when the participant has one, and through UCI
        // otherwise; a false IsPlayDtmfPossible only logs.
        Enqueue(async () =>
        {
            _logger.Info("PlayDtmf CallParticipantId: " + callParticipantId + ", " + dtmfString);

            var callParticipant = GetCallParticipantFromId(callParticipantId);
            if (callParticipant == null) return;

            var sipCall = callParticipant.SipCall;
            if (!callParticipant.IsPlayDtmfPossible)
            {
                _logger.Info("Play DTMF not possible in current state");
            }
            else if (sipCall != null)
            {
                _logger.Info("PjSUA Call ID: " + sipCall.PjCallId + ", " + dtmfString);
                await _sipService.DialDtmf(sipCall.PjCallId, dtmfString);
            }
            else
            {
                _logger.Info("UCI Call ID: " + callParticipant.UciCallId + ", " + dtmfString);
                await _uciCallService.PlayDtmfAsync(callParticipant.UciCallId, dtmfString);
            }
        });
    }

    public void Monitor(string callParticipantId)
    {
        _logger.Trace("Enqueue monitor CallParticipantId: " + callParticipantId);
        // Only the participant's IsMonitorCallPossible flag is checked before the UCI request.
        Enqueue(async () =>
        {
            _logger.Info("Monitor CallParticipantId: " + callParticipantId);

            var callParticipant = GetCallParticipantFromId(callParticipantId);
            if (callParticipant == null) return;

            if (!callParticipant.IsMonitorCallPossible)
            {
                _logger.Info("Monitor call to voicemail box not possible in current state");
                return;
            }

            _logger.Info("Monitor UCI Call ID: " + callParticipant.UciCallId);
            await _uciCallService.MonitorAsync(callParticipant.UciCallId);
        });
    }

    public void PlaceConsultationCall(string phoneNumber, string callParticipantId, PhoneNumberSource phoneNumberSource)
    {
        _logger.Trace($"Enqueue placeConsultationCallWithPhone CallParticipantId: {callParticipantId} to {phoneNumber}, source {phoneNumberSource}");

        // The queue awaits the returned Task<bool> like any other Task, so the bool is not used on
        // this path.
        Enqueue(() => DoPlaceConsultationCall(phoneNumber, callParticipantId, phoneNumberSource));
    }

    /// <summary>
    /// Same order as Forward: own-number guard, lookup, flag, dial-string cleaning. Returns true
    /// only when the UCI service returns a non-empty call ID. Other calls are not held here,
    /// because the consultation is placed against the participant's own UCI call.
    /// </summary>
    private async Task<bool> DoPlaceConsultationCall(string phoneNumber, string callParticipantId, PhoneNumberSource phoneNumberSource)
    {
        if (await IsOwnPhoneNumberAsync(phoneNumber))
            return false;

        _logger.Info($"PlaceConsultationCallWithPhone CallParticipantId: {callParticipantId} to {phoneNumber}, source {phoneNumberSource}");

        var callParticipant = GetCallParticipantFromId(callParticipantId);
        if (callParticipant == null)
            return false;

        if (!callParticipant.IsPlaceConsultationCallPossible)
        {
            _logger.Info("Place consulation call not possible in current state");
            return false;
        }

        var dialString = CleanAndFixDialString(phoneNumber, phoneNumberSource);
        if (string.IsNullOrEmpty(dialString))
            return false;

        _logger.Info($"PlaceConsultationCallWithPhone UCI Call ID: {callParticipant.UciCallId} to {phoneNumber}, source {phoneNumberSource}");
        return !string.IsNullOrEmpty(await _uciCallService.PlaceConsultationCallWithPhoneAsync(phoneNumber: dialString, string.Empty, callParticipant.UciCallId));
    }

    public void TransferConsultationCall(string callParticipantId)
    {
        _logger.Trace("Enqueue transferConsultationCall CallParticipantId: " + callParticipantId);
        // The request depends on the participant's UCI state. A participant in CallStateConsult
        // uses the consultation-transfer request. Any other state allowed by the flag transfers
        // the participant's call to its ConsultationCallReference.
        Enqueue(async () =>
        {
            _logger.Info("TransferConsultationCall CallParticipantId: " + callParticipantId);

            var holdingCallParticipant = GetCallParticipantFromId(callParticipantId);
            if (holdingCallParticipant == null)
                return;

            if (!holdingCallParticipant.IsTransferConsultationCallPossible)
            {
                _logger.Info("Transfer consulation call not possible in current state");
                return;
            }

            if (holdingCallParticipant.UciCallState == UciCallState.CallStateConsult)
            {
                _logger.Info($"TransferConsultationCall UCI Call ID: {holdingCallParticipant.UciCallId}");
                await _uciCallService.TransferConsultationCallAsync(holdingCallParticipant.UciCallId);
            }
            else
            {
                _logger.Info($"Transfer UCI Call ID: {holdingCallParticipant.UciCallId} to {holdingCallParticipant.ConsultationCallReference}");
                await _uciCallService.TransferAsync(holdingCallParticipant.UciCallId, holdingCallParticipant.ConsultationCallReference);
            }
        });
    }

    public void TransferToConferenceConsultationCall(string callParticipantId)
    {
        _logger.Trace("Enqueue transferToConferenceConsultationCall CallParticipantId: " + callParticipantId);
        Enqueue(async () =>
        {
            _logger.Info("TransferToConferenceConsultationCall CallParticipantId: " + callParticipantId);

            var holdingCallParticipant = GetCallParticipantFromId(callParticipantId);
            if (holdingCallParticipant == null)
                return;

            if (!holdingCallParticipant.IsTransferToConferenceConsultationCallPossible)
            {
                _logger.Info("Transfer to conference consulation call not possible in current state");
                return;
            }

            // Connected builds a conference from the participant's call and its consultation
            // reference; the two consult states use the dedicated request. Any other state does
            // nothing, even when the flag allowed it.
            switch (holdingCallParticipant.UciCallState)
            {
                case UciCallState.CallStateConnected:
                    _logger.Info($"Conference with UCI Call IDs: {holdingCallParticipant.UciCallId} and {holdingCallParticipant.ConsultationCallReference}");
                    await _uciCallService.ConferenceAsync(new List<string> { holdingCallParticipant.UciCallId, holdingCallParticipant.ConsultationCallReference }, string.Empty);
                    break;
                case UciCallState.CallStateConsult:
                case UciCallState.CallStateConferenceConsult:
                    _logger.Info($"TransferToConferenceConsultationCall UCI Call ID: {holdingCallParticipant.UciCallId}");
                    await _uciCallService.TransferToConferenceConsultationCallAsync(holdingCallParticipant.UciCallId);
                    break;
            }
        });
    }

    public void Conference(List<string> callParticipantIds)
    {
        _logger.Trace($"Enqueue conference CallParticipantIds: {callParticipantIds}");
        // Participants that are not found or can't join a conference are skipped one by one. If
        // IDs a, b and c are given and b is unknown, the conference is built from the UCI call IDs
        // of a and c.
        Enqueue(async () =>
        {
            _logger.Info($"Conference CallParticipantIds: {callParticipantIds}");

            var callPartipants = new List<string>();

            foreach (var pId in callParticipantIds)
            {
                var callParticipant = GetCallParticipantFromId(pId);
                if (callParticipant == null)
                    continue;

                if (!callParticipant.IsConferencePossible)
                {
                    _logger.Info($"Conference not possible for call participant {callParticipant.CallParticipantId}");
                    continue;
                }

                callPartipants.Add(callParticipant.UciCallId);
            }

            // Only if every participant was skipped is nothing sent.
            if (callPartipants.Count is 0)
            {
                _logger.Info("Conference not possible, no participants (left)");
                return;
            }

            _logger.Info($"Conference UCI Call ID: {callPartipants}");
            await _uciCallService.ConferenceAsync(callPartipants, string.Empty);
        });
    }

    public void GrabVoicemailBoxCaller(string callParticipantId)
    {
        _logger.Trace("Enqueue grabVoicemailBoxCallerWithPhone CallParticipantId: " + callParticipantId);
        // The capability is checked before the hold step, so an impossible grab leaves the other
        // calls alone.
        Enqueue(async () =>
        {
            _logger.Info("GrabVoicemailBoxCallerWithPhone CallParticipantId: " + callParticipantId);

            var callParticipant = GetCallParticipantFromId(callParticipantId);
            if (callParticipant == null)
                return;

            if (!callParticipant.IsGrabVoicemailBoxCallPossible)
            {
                _logger.Info("Grab call from voicemail box not possible in current state");
                return;
            }

            if (!await HoldOrDisconnectPrimaryCall())
                return;

            _logger.Info("GrabVoicemailBoxCallerWithPhone UCI Call ID: " + callParticipant.UciCallId);
            await _uciCallService.GrabVoicemailBoxCallerWithPhoneAsync(callParticipant.UciCallId, string.Empty);
        });
    }

    public void SetMute(string callParticipantId, bool muted)
    {
        _logger.Trace($"Enqueue SetMute CallParticipantId: {callParticipantId} -> mute: {muted}");
        // Works only for participants with a local SIP call. The participant's flag is set before
        // the SIP request; UCI-only participants are ignored.
        Enqueue(async () =>
        {
            _logger.Info($"SetMute CallParticipantId: {callParticipantId} -> mute: {muted}");

            var callParticipant = GetCallParticipantFromId(callParticipantId);
            if (callParticipant == null)
            {
                return;
            }

            var sipCall = callParticipant.SipCall;
            if (sipCall != null)
            {
                callParticipant.SetIsMuted(muted);
                _logger.Info($"SetMute PjSUA Call ID: {sipCall.PjCallId}, mute: {muted}");
                await _sipService.SetMute(sipCall.PjCallId, muted);
            }
        });
    }

    public void TransferToConference(string callGroupConferenceId, string callParticipantToTransferId)
    {
        _logger.Trace($"Enqueue transferToConference CallGroupConferenceId:  {callGroupConferenceId}, CallParticipantId: {callParticipantToTransferId}");
        // The participant must be a valid transfer source, and the target group must exist. The
        // request uses the group's conference room ID and the participant's UCI call ID.
        Enqueue(async () =>
        {
            _logger.Info($"TransferToConference CallGroupConferenceId:  {callGroupConferenceId}, CallParticipantId: {callParticipantToTransferId}");

            var callParticipant = GetCallParticipantFromId(callParticipantToTransferId);
            if (callParticipant == null)
            {
                return;
            }

            if (!callParticipant.IsTransferSourcePossible)
            {
                _logger.Info("Cannot transfer call participant " + callParticipant.CallParticipantId + " in current state");
                return;
            }

            var callGroup = GetCallGroupFromId(callGroupConferenceId);
            if (callGroup == null)
            {
                return;
            }

            var isConferenceAdmin = callGroup.IsConferenceAdmin;

            _logger.Info("TransferToConference conference room: " + callGroup.ConferenceRoomId + ", UCI call ID: " + callParticipant.UciCallId);
            await _uciConferenceService.TransferToConferenceAsync(callGroup.ConferenceRoomId, callParticipant.UciCallId);
        });
    }

    public void CallNumberToConference(string callGroupConferenceId, string phoneNumber, PhoneNumberSource phoneNumberSource)
    {
        _logger.Trace($"Enqueue callNumberToConference CallGroupConferenceId:  {callGroupConferenceId}, phoneNumber: {phoneNumber}, source: {phoneNumberSource}");
        // The group is looked up by its own ID, not by a participant. The number is cleaned like
        // any dial string before it goes to the room.
        Enqueue(async () =>
        {
            _logger.Info($"CallNumberToConference CallGroupConferenceId:  {callGroupConferenceId}, phoneNumber: {phoneNumber}, source: {phoneNumberSource}");

            var callGroup = GetCallGroupFromId(callGroupConferenceId);
            if (callGroup == null)
            {
                return;
            }

            var dialString = CleanAndFixDialString(phoneNumber, phoneNumberSource);
            if (string.IsNullOrEmpty(dialString))
                return;

            _logger.Info("CallNumberToConference conference room: " + callGroup.ConferenceRoomId + ", phoneNumber: " + phoneNumber);
            await _uciConferenceService.CallNumberToConferenceAsync(callGroup.ConferenceRoomId, dialString);
        });
    }

    public void LeaveConferenceCall(string callParticipantId)
    {
        _logger.Trace("Enqueue leaveConferenceCall CallParticipantId:  " + callParticipantId);
        // Looks up the group that owns the participant and leaves that group's room; no capability
        // flag is checked.
        Enqueue(async () =>
        {
            _logger.Info("LeaveConferenceCall CallParticipantId:  " + callParticipantId);

            var callGroup = GetCallGroupFromParticipantId(callParticipantId);

            if (callGroup == null)
            {
                return;
            }

            _logger.Info("LeaveConferenceCall conference room: " + callGroup.ConferenceRoomId);
            await _uciConferenceService.LeaveConferenceCallAsync(callGroup.ConferenceRoomId);
        });
    }

    public void JoinConference(string callParticipantId)
    {
        _logger.Trace("Enqueue joinConferenceCall CallParticipantId:  " + callParticipantId);
        // Joins the room of the participant's group; the UCI service gets an empty second
        // argument.
        Enqueue(async () =>
        {
            _logger.Info("JoinConferenceCall CallParticipantId:  " + callParticipantId);

            var callGroup = GetCallGroupFromParticipantId(callParticipantId);
            if (callGroup == null)
            {
                return;
            }

            _logger.Info("JoinConferenceCall conference room: " + callGroup.ConferenceRoomId);
            await _uciConferenceService.JoinConferenceAsync(callGroup.ConferenceRoomId, string.Empty);
        });
    }

    public void HangupConferenceCall(string callParticipantId)
    {
        _logger.Trace("Enqueue HangupConferenceCall CallParticipantId: " + callParticipantId);
        // Drops another member from the conference: the participant must not be the user's own
        // conference call, and the user must be admin of its group.
        Enqueue(async () =>
        {
            _logger.Info("HangupConferenceCall CallParticipantId: " + callParticipantId);
            
            var callParticipant = GetCallParticipantFromId(callParticipantId);
            var callGroup = GetCallGroupFromParticipantId(callParticipantId);
            if (callParticipant == null)
            {
                return;
            }
            if (callParticipant.IsOwnConferenceCall)
            {
                return;
            }
            if (callGroup == null || !callGroup.IsConferenceAdmin)
            {
                return;
            }

            _logger.Info("HangupConferenceCallAsync UCI Call ID: " + callParticipant.UciCallId);
            await _uciConferenceService.HangupConferenceCallAsync(callParticipant.UciCallId);
        });
    }

    public void QuitConferenceCall(string callParticipantId)
    {
        _logger.Trace("Enqueue QuitConferenceCall CallParticipantId: " + callParticipantId);
        // Ends the whole room: the participant must be the user's own conference call, and the
        // group must report admin rights.
        Enqueue(async () =>
        {
            _logger.Info("QuitConferenceCall CallParticipantId: " + callParticipantId);

            var callParticipant = GetCallParticipantFromId(callParticipantId);
            var callGroup = GetCallGroupFromParticipantId(callParticipantId);
            if (callParticipant == null || !callParticipant.IsOwnConferenceCall)
            {
                return;
            }
            if (callGroup == null || !callGroup.IsConferenceAdmin)
            {
                return;
            }

            _logger.Info("QuitConferenceCallAsync Room ID: " + callGroup.ConferenceRoomId);
            await _uciConferenceService.QuitConferenceCallAsync(callGroup.ConferenceRoomId);
        });
    }

    public void MuteToConference(string callParticipantId, bool mute)
    {
        _logger.Trace($"Enqueue MuteToConference CallParticipantId: {callParticipantId} -> {mute}");
        // Allowed for the user's own conference call or, for any other member, when the user is
        // admin of the group.
        Enqueue(async () =>
        {
            _logger.Info($"MuteToConference CallParticipantId: {callParticipantId} -> {mute}");

            var callParticipant = GetCallParticipantFromId(callParticipantId);
            var callGroup = GetCallGroupFromParticipantId(callParticipantId);
            if (callParticipant == null)
            {
                return;
            }
            if (callGroup == null)
            {
                return;
            }

            if (!callParticipant.IsOwnConferenceCall && !callGroup.IsConferenceAdmin)
            {
                return;
            }

            _logger.Info($"MuteToConferenceAsync UCI Call ID: {callParticipant.UciCallId} -> {mute}");
            await _uciConferenceService.MuteToConferenceAsync(callParticipant.UciCallId, mute);
        });
    }

    public void OnlyOneCanSpeakInRoom(string callParticipantId)
    {
        _logger.Trace("Enqueue OnlyOneCanSpeakInRoom CallParticipantId: " + callParticipantId);
        // Needs admin rights on the participant's group; the request names the participant's UCI
        // call.
        Enqueue(async () =>
        {
            _logger.Info("OnlyOneCanSpeakInRoom CallParticipantId: " + callParticipantId);

            var callParticipant = GetCallParticipantFromId(callParticipantId);
            var callGroup = GetCallGroupFromParticipantId(callParticipantId);
            if (callParticipant == null)
                return;

            if (callGroup == null || !callGroup.IsConferenceAdmin)
                return;

            _logger.Info("OnlyOneCanSpeakInRoomAsync UCI Call ID: " + callParticipant.UciCallId);
            await _uciConferenceService.OnlyOneCanSpeakInRoomAsync(callParticipant.UciCallId);
        });
    }

    public void AllCanSpeakInRoom(string callParticipantId)
    {
        _logger.Trace("Enqueue AllCanSpeakInRoom CallParticipantId: " + callParticipantId);
        // Unlike OnlyOneCanSpeakInRoom, the checks and the room ID come from the participant
        // itself, which must be the user's own conference call with admin rights.
        Enqueue(async () =>
        {
            _logger.Info("AllCanSpeakInRoom CallParticipantId: " + callParticipantId);

            var callParticipant = GetCallParticipantFromId(callParticipantId);
            if (callParticipant == null || !callParticipant.IsOwnConferenceCall || !callParticipant.IsConferenceAdmin)
                return;

            _logger.Info("AllCanSpeakInRoomAsync UCI Call ID: " + callParticipant.ConferenceRoomId);
            await _uciConferenceService.AllCanSpeakInRoomAsync(callParticipant.ConferenceRoomId);
        });
    }

    public void ListenToConference(string callParticipantId, bool listen)
    {
        _logger.Trace($"Enqueue ListenToConference CallParticipantId: {callParticipantId} -> {listen}");
        // Same rights as MuteToConference: the user's own conference call, or admin of the group.
        Enqueue(async () =>
        {
            _logger.Info($"ListenToConference CallParticipantId: {callParticipantId} -> {listen}");

            var callParticipant = GetCallParticipantFromId(callParticipantId);
            var callGroup = GetCallGroupFromParticipantId(callParticipantId);
            if (callParticipant == null)
            {
                return;
            }
            if (callGroup == null)
            {
                return;
            }

            if (!callParticipant.IsOwnConferenceCall && !callGroup.IsConferenceAdmin)
            {
                return;
            }

            _logger.Info($"ListenToConferenceAsync UCI Call ID: {callParticipant.UciCallId} -> {listen}");
            await _uciConferenceService.ListenToConferenceAsync(callParticipant.UciCallId, listen);
        });
    }

    public void AllHearInRoom(string callParticipantId)
    {
        _logger.Trace("Enqueue AllHearInRoom CallParticipantId: " + callParticipantId);
        // Mirrors AllCanSpeakInRoom: own conference call with admin rights, and the request takes
        // the participant's room ID.
        Enqueue(async () =>
        {
            _logger.Info("AllHearInRoom CallParticipantId: " + callParticipantId);

            var callParticipant = GetCallParticipantFromId(callParticipantId);
            if (callParticipant == null || !callParticipant.IsOwnConferenceCall || !callParticipant.IsConferenceAdmin)
                return;

            _logger.Info("AllHearInRoomAsync UCI Call ID: " + callParticipant.ConferenceRoomId);
            await _uciConferenceService.AllHearInRoomAsync(callParticipant.ConferenceRoomId);
        });
    }

    public void RaiseHandToConference(string callParticipantId)
    {
        _logger.Trace("Enqueue RaiseHandToConference CallParticipantId: " + callParticipantId);
        // Only the user's own conference call can raise a hand; no admin right is needed.
        Enqueue(async () =>
        {
            _logger.Info("RaiseHandToConference CallParticipantId: " + callParticipantId);

            var callParticipant = GetCallParticipantFromId(callParticipantId);
            if (callParticipant == null || !callParticipant.IsOwnConferenceCall)
                return;

            _logger.Info("WantToTalkToConference UCI Call ID: " + callParticipant.UciCallId);
            await _uciConferenceService.RaiseHandToConferenceAsync(callParticipant.UciCallId);
        });
    }

    public void RequestCallbackOnBusy(string callParticipantId)
    {
        _logger.Trace("Enqueue RequestCallbackOnBusy CallParticipantId: " + callParticipantId);
        // Needs a participant whose IsCallbackOnBusyPossible flag is set. RemoveCallbackOnBusy
        // sends the same CCBSAsync request for a participant already in CallStateCCBS.
        Enqueue(async () =>
        {
            _logger.Info("RequestCallbackOnBusy CallParticipantId: " + callParticipantId);

            var callParticipant = GetCallParticipantFromId(callParticipantId);
            if (callParticipant == null || !callParticipant.IsCallbackOnBusyPossible)
                return;

            _logger.Info("StartOrQuitCcBsAsync UCI Call ID: " + callParticipant.UciCallId);
            await _uciCallCompletionBusySubscriberService.CCBSAsync(callParticipant.UciCallId);
        });
    }

    public void RemoveCallbackOnBusy(string callParticipantId)
    {
        _logger.Trace("Enqueue RemoveCallbackOnBusy CallParticipantId: " + callParticipantId);
        // Two cases. A participant already in CallStateCCBS gets CCBSAsync again. Otherwise, if
        // CCBS is still only offered, the offer is withdrawn through RemoveAvailableCcbsAsync. In
        // any other case nothing is sent.
        Enqueue(async () =>
        {
            _logger.Info("RemoveCallbackOnBusy CallParticipantId: " + callParticipantId);

            var callParticipant = GetCallParticipantFromId(callParticipantId);
            if (callParticipant == null)
            {
                _logger.Warn("Call participant not found, probably already hanged up");
                return;
            }

            switch (callParticipant.UciCallState)
            {
                case UciCallState.CallStateCCBS:
                    _logger.Info("Remove running CallbackOnBusy UCI Call ID: " + callParticipant.UciCallId);
                    await _uciCallCompletionBusySubscriberService.CCBSAsync(callParticipant.UciCallId);
                    break;
                default:
                    if (callParticipant.IsCallbackOnBusyPossible)
                    {
                        _logger.Info("Remove CallbackOnBusy opton for UCI Call ID: " + callParticipant.UciCallId);
                        await _uciCallCompletionBusySubscriberService.RemoveAvailableCcbsAsync(callParticipant.UciCallId);
                    }
                    break;
            }
        });
    }

    /// <summary>
    /// Runs the checks at once on the caller's thread; only the dialing itself is enqueued, by
    /// PlaceCallWithPhone, with an empty phone ID and the user-input source.
    /// </summary>
    public void GrabCall(string functionKeyId, string jabberId, string number)
    {
        if (!IsGrabCallAllowed(jabberId, number))
        {
            return;
        }

        _logger.Info("Grab call from " + functionKeyId);

        TrackingUtils.TrackEvent(TrackedEvent.Call, "Source", "GrabCall");

        PlaceCallWithPhone(AutoAnswerKey + functionKeyId, string.Empty, PhoneNumberSource.IsUserInput);
    }

    /// <summary>
    /// Returns the converter's result unchanged and logs only when it differs from the input. Every
    /// caller treats an empty result as "do not dial".
    /// </summary>
    private string CleanAndFixDialString(string phoneNumber, PhoneNumberSource phoneNumberSource)
    {
        var dialString = _phoneNumberConverterService.CleanAndFixDialString(phoneNumber, phoneNumberSource);

        if (!string.Equals(phoneNumber, dialString))
            _logger.Info("Converted " + phoneNumber + " -> " + dialString);

        return dialString;
    }

    /// <summary>
    /// The first call fetches the user's display numbers. If the service returns null, the field
    /// stays null, the result is false, and the next call asks again. A match needs exact string
    /// equality with the raw input.
    /// </summary>
    private async Task<bool> IsOwnPhoneNumberAsync(string phoneNumber)
    {
        _ownPhoneNumbers ??= await _restUsersService.GetOwnDisplayNumbersAsync();
        var result = _ownPhoneNumbers?.Any(ownPhoneNumber => ownPhoneNumber.Number.Equals(phoneNumber));
        return result ?? false;
    }

    /// <summary>
    /// Polls until no other call group is active. Each pass scans the groups under _lock, picks at
    /// most one group to hold, hang up or leave, and collects the SIP calls in Calling or Connected
    /// state. It then sends that one command with the lock released and sleeps 100 ms. Returns true
    /// only when no active call group is left; SIP calls alone never make it false.
    /// </summary>
    private async Task<bool> HoldOrDisconnectPrimaryCall()
    {
        _logger.Trace("");
        var foundActiveCallGroup = false;
        try
        {
            var tries = 0;

            // IDs already acted on. Such a group still counts as active on later passes, so the
            // loop waits for its new state without sending the command a second time.
            var handledCallGroupIds = new HashSet<string>();
            var handledSipCalls = new HashSet<string>();

            bool foundActiveSipCall;
            do
            {
                foundActiveCallGroup = false;
                foundActiveSipCall = false;

                var callParticipantIdToHold = string.Empty;
                var callParticipantIdToHangup = string.Empty;
                var conferenceRoomId2Leave = string.Empty;

                var connectedSipCalls = new List<SipCall>();

                lock (_lock)
                {
                    // Scanned in list order; the first group that counts as active ends the scan
                    // (see the break further down), so one pass handles one group.
                    foreach (var callGroup in _callGroupSourceList.Items)
                    {
                        switch (callGroup.UciCallState)
                        {
                            // UCI Call states which mean that there is a SIP call
                            // but no hold is possible
                            case UciCallState.CallStateConnected:
                            case UciCallState.CallStateConsult:
                                // A connected group with no local SIP call belongs to another
                                // device and does not block the new call.
                                if (string.IsNullOrEmpty(callGroup.LocalSipCallId))
                                {
                                    _logger.Trace("Ignore call group " + callGroup.CallGroupId + ", no local SIP call");
                                    continue;
                                }
                                // A group whose call can still be answered is skipped; this keeps
                                // DoAnswerCall from holding the very call it is about to answer.
                                if (callGroup.IsAnswerCallPossible)
                                {
                                    continue;
                                }
                                foundActiveCallGroup = true;
                                if (handledCallGroupIds.Contains(callGroup.CallGroupId))
                                {
                                    continue;
                                }
                                // The participant that matches the group's current state is held.
                                // A null result leaves the ID empty, so nothing is held on this
                                // pass.
                                callParticipantIdToHold = callGroup.GetCallParticipantFromState(callGroup.UciCallState)?.CallParticipantId;
                                handledCallGroupIds.Add(callGroup.CallGroupId);
                                _logger.Debug("Found connected call group " + callGroup.CallGroupId + ", participant " + callParticipantIdToHold);
                                break;

                            // UCI Call state which indicate an active conference call,
                            // the conference room must be left
                            case UciCallState.CallStateConferenceActive:
                                if (string.IsNullOrEmpty(callGroup.LocalSipCallId))
                                {
                                    _logger.Trace("Ignore call group " + callGroup.CallGroupId + ", no local SIP call");
                                    continue;
                                }
                                foundActiveCallGroup = true;
                                if (handledCallGroupIds.Contains(callGroup.CallGroupId))
                                {
                                    continue;
                                }
                                // Only an admin leaves the room. For a non-admin, the whole
                                // operation stops with false at once, and the caller dials or
                                // answers nothing.
                                if (callGroup.IsConferenceAdmin)
                                {
                                    conferenceRoomId2Leave = callGroup.ConferenceRoomId;
                                }
                                else
                                {
                                    return false;
                                }
                                handledCallGroupIds.Add(callGroup.CallGroupId);
                                _logger.Debug("Found active conference call " + conferenceRoomId2Leave);
                                break;

                            // UCI Call states which indicate that no hold is possible,
                            // the call must be hanged up
                            case UciCallState.CallStateOutgoing:
                            case UciCallState.CallStateRingback:
                            case UciCallState.CallStateLoginLogout:
                            case UciCallState.CallStateVoicemailMain:
                            case UciCallState.CallStateConferenceConsult:
                                // These states can't be held, so the matching participant is hung
                                // up instead, unless the group is still ringing locally.
                                if (callGroup.IsAnswerCallPossible)
                                {
                                    _logger.Trace("Ignore call group " + callGroup.CallGroupId + ", SIP call is in state ringing");
                                    continue;
                                }
                                foundActiveCallGroup = true;
                                if (handledCallGroupIds.Contains(callGroup.CallGroupId))
                                {
                                    continue;
                                }
                                callParticipantIdToHangup = callGroup.GetCallParticipantFromState(callGroup.UciCallState)?.CallParticipantId;
                                handledCallGroupIds.Add(callGroup.CallGroupId);
                                _logger.Debug($"Found outgoing / ringback call group {callGroup}, participant {callParticipantIdToHangup}");
                                break;

                            // A busy call might happens if no free local SIP slot found
                            case UciCallState.CallStateHangup:
                                // A hung-up group counts only while it still offers the CCBS
                                // option; hanging it up through DoHangupCall clears it.
                                if (callGroup.IsCallbackOnBusyPossible)
                                {
                                    foundActiveCallGroup = true;
                                    if (handledCallGroupIds.Contains(callGroup.CallGroupId))
                                    {
                                        continue;
                                    }
                                    callParticipantIdToHangup = callGroup.GetCallParticipantFromState(callGroup.UciCallState)?.CallParticipantId;
                                    handledCallGroupIds.Add(callGroup.CallGroupId);
                                    _logger.Debug("Found busy call group " + callGroup.CallGroupId + " with CCBS option, partipant " + callParticipantIdToHangup);
                                }
                                break;

                            // CallStateIncoming - ignore incoming call because a not yet connected SIP call is missing
                        }

                        if (foundActiveCallGroup)
                        {
                            break;
                        }
                    }

                    // Every local SIP call in Calling or Connected keeps the loop running,
                    // whatever group it belongs to. These are also the candidates for the direct
                    // hangup fallback.
                    foreach (var sipCall in _sipCallDictionary.Values)
                    {
                        _logger.Trace($"SIP Call {sipCall.PjCallId}, ID: {sipCall.SipCallId}, state: {sipCall.PjCallInviteInviteState}, reason: {sipCall.SipStatusCode}");

                        switch (sipCall.CallState)
                        {
                            case SipCall.SipCallState.Calling:
                            case SipCall.SipCallState.Connected:
                                foundActiveSipCall = true;
                                connectedSipCalls.Add(sipCall);
                                break;
                            case SipCall.SipCallState.Disconnected:
                                break;
                        }
                    }
                }

                // The commands run outside the lock because C# does not allow await inside a lock
                // statement, and because incoming events need the lock to report the new states.
                if (!string.IsNullOrEmpty(callParticipantIdToHold))
                {
                    _logger.Info("-> put call with participant on hold " + callParticipantIdToHold);
                    await DoHold(callParticipantIdToHold);
                }

                if (!string.IsNullOrEmpty(callParticipantIdToHangup))
                {
                    _logger.Info("-> hang up call with particpant " + callParticipantIdToHangup);
                    await DoHangupCall(callParticipantIdToHangup);
                }

                if (!string.IsNullOrEmpty(conferenceRoomId2Leave))
                {
                    _logger.Info("-> leave conference " + conferenceRoomId2Leave);
                    await _uciConferenceService.LeaveConferenceCallAsync(conferenceRoomId2Leave);
                }

                // Counting passes at 100 ms each: from pass 21, after about 2 s, the remaining SIP
                // calls are hung up directly. At pass 41, after about 4 s of sleeping, the loop
                // gives up with whatever state it last saw.
                if (foundActiveCallGroup || foundActiveSipCall)
                {
                    tries++;
                    if (tries > 40)
                    {
                        _logger.Warn("HoldOrDisconnectPrimaryCall: After timeout there are still calls in state connected or ringback.");
                        break;
                    }
                    if (tries > 20)  // Safety fallback case
                    {
                        // Only SIP calls seen on this pass are hung up, and handledSipCalls makes
                        // sure each of them gets one direct hangup at most.
                        foreach (var connectedSipCall in connectedSipCalls)
                        {
                            if (!handledSipCalls.Contains(connectedSipCall.SipCallId))
                            {
                                handledSipCalls.Add(connectedSipCall.SipCallId);

                                _logger.Info($"Hangup SIP Call {connectedSipCall.SipCallId}, pjsua call id {connectedSipCall.PjCallId}, pjsua account id {connectedSipCall.PjAccountId}");
                                await _sipService.HangupCall(connectedSipCall.PjCallId, 0);
                            }
                        }
                    }

                    // Gives the UCI and SIP events time to change the states before the next scan.
                    Thread.Sleep(100);  // Wait for UCI call event
                }
            } while (foundActiveCallGroup || foundActiveSipCall);

            // True here only after the pass limit was hit, which then makes the method return
            // false.
            if (foundActiveCallGroup)
            {
                _logger.Warn("Still active calls -> cannot proceed");
            }
            else
            {
                _logger.Debug("No active calls -> proceed");
            }
        }
        catch (Exception)
        {
        }

        // If an exception ends the loop, the result follows whatever foundActiveCallGroup held at
        // that moment.
        return !foundActiveCallGroup;
    }

    /// <summary>
    /// Finds the first group that lists the ID and asks it for the participant; returns null when
    /// no group does. The lock makes the lookup safe against concurrent event updates.
    /// </summary>
    private CallParticipant? GetCallParticipantFromId(string callParticipantId)
    {
        lock (_lock)
        {
            return _callGroupSourceList.Items.FirstOrDefault(cg => cg.CallParticipantIds.Contains(callParticipantId))
                ?.GetCallParticipantFromId(callParticipantId);
        }
    }

    private CallGroup? GetCallGroupFromId(string callGroupId)
    {
        lock (_lock)
        {
            return _callGroupSourceList.Items.FirstOrDefault(cg => cg.CallGroupId == callGroupId);
        }
    }

    private CallGroup? GetCallGroupFromParticipantId(string callParticipantId)
    {
        lock (_lock)
        {
            return _callGroupSourceList.Items.FirstOrDefault(cg => cg.CallParticipantIds.Contains(callParticipantId));
        }
    }

    /// <summary>
    /// Runs each queued command in turn; EnsureServices runs first every time.
    /// </summary>
    protected override async Task HandleQueuedObjectAsync(Func<Task> queuedObject)
    {
        EnsureServices();
        await queuedObject.Invoke();
    }

    /// <summary>
    /// Every handler runs with _lock held, so no event update overlaps another event, a lookup or a
    /// HoldOrDisconnectPrimaryCall scan. The work is done before the completed task is returned.
    /// </summary>
    public Task OnEventReceived(EventBase eventBase)  // event notifications are received synchronously!
    {
        lock (_lock)
        {
            switch (eventBase.EventType)
            {
                case EventType.UciConnectionStateEvent:
                    OnUciConnectionStateEvent((UciConnectionStateEvent)eventBase);
                    break;
                case EventType.SipCallStateEvent:
                    OnSipCallState((SipCallStateEvent)eventBase);
                    break;
                case EventType.SipIncomingCallEvent:
                    OnSipIncomingCall((SipIncomingCallEvent)eventBase);
                    break;
                case EventType.UciCallStateEvent:
                    OnUciCallState(((UciCallStateEvent)eventBase).Call);
                    break;
                case EventType.UciConferenceCallStateEvent:
                    OnUciConferenceCallState(((UciConferenceCallStateEvent)eventBase).ConferenceCall);
                    break;
                case EventType.UciCcbsEvent:
                    OnCallbackOnBusySubscriberCall(((UciCcbsEvent)eventBase).CcbsCall);
                    break;
                case EventType.HeadsetActionEvent:
                    OnHeadsetActionEvent((HeadsetActionEvent)eventBase);
                    break;
            }
        }

        return Task.CompletedTask;
    }

    public void CleanUpData(bool userChanged)
    {
    }

    /// <summary>
    /// Runs inside the event lock. Answer, reject and end act on the event's PjSUA call ID
    /// directly, without the queue or capability checks. Reject passes reason 486 and end passes 0.
    /// Redial and dial only enqueue through PlaceCallWithPhone, so they wait for the queue and not
    /// for the lock. Exceptions are logged and not passed on.
    /// </summary>
    private void OnHeadsetActionEvent(HeadsetActionEvent headsetActionEvent)
    {
        try
        {
            _logger.Info($"{headsetActionEvent.HeadsetAction}, pjCallId (optional): {headsetActionEvent.PjCallId}, digits (optional): {headsetActionEvent.Digits}");

            switch (headsetActionEvent.HeadsetAction)
            {
                case HeadsetAction.AnswerCall:
                    _sipService?.AnswerCall(headsetActionEvent.PjCallId);
                    break;
                case HeadsetAction.RejectCall:
                    _sipService?.HangupCall(headsetActionEvent.PjCallId, 486);
                    break;
                case HeadsetAction.EndCall:
                    _sipService?.HangupCall(headsetActionEvent.PjCallId, 0);
                    break;
                case HeadsetAction.Redial:
                    // Nothing has been dialed yet, so Redial does nothing.
                    if (string.IsNullOrEmpty(_redialPhoneNumber))
                    {
                        return;
                    }
                    TrackingUtils.TrackEvent(TrackedEvent.Call, "Source", "Headset Redial");
                    PlaceCallWithPhone(_redialPhoneNumber, string.Empty, _redialPhoneNumberSource);
                    break;
                case HeadsetAction.DialNumber:
                    TrackingUtils.TrackEvent(TrackedEvent.Call, "Source", "Headset");
                    PlaceCallWithPhone(headsetActionEvent.Digits, string.Empty, PhoneNumberSource.IsFromUnknownSource);
                    break;
                case HeadsetAction.DialDtmf:
                    _sipService.DialDtmf(headsetActionEvent.PjCallId, headsetActionEvent.Digits);
                    break;
            }
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    /// <summary>
    /// Any state other than logged in drops every call group and SIP call. A login enqueues the
    /// soft-phone selection only when both soft-phone settings are on.
    /// </summary>
    private void OnUciConnectionStateEvent(UciConnectionStateEvent uciConnectionStateEvent)
    {
        if (uciConnectionStateEvent.ConnectionState != UciConnectionState.ConnectionStateLoggedIn)
        {
            CleanUp();
        }
        else if (SelectSoftPhoneOnLogin && UseSoftPhone)
        {
            Enqueue(SelectSoftPhoneAsPrimaryPhoneAsync);
        }
    }

    /// <summary>
    /// Creates the cache entry on the first event for a SIP call ID and updates it on later ones,
    /// then lets the common handling push the change into the linked group.
    /// </summary>
    internal void OnSipCallState(SipCallStateEvent sipCallStateEvent)
    {
        _logger.Info($"Call state changed SIP call {sipCallStateEvent.SipCallId} -> {sipCallStateEvent.PjCallInviteInviteState}");

        if (_sipCallDictionary.TryGetValue(sipCallStateEvent.SipCallId, out var sipCall))
        {
            _logger.Debug("Update cached SIP call");
            sipCall.Update(sipCallStateEvent: sipCallStateEvent);
        }
        else
        {
            _logger.Debug("Cache SIP call");
            sipCall = new SipCall(sipCallStateEvent);
            _sipCallDictionary.Add(sipCall.SipCallId, sipCall);
        }

        CommonSipCallEventHandling(sipCall);
    }

    /// <summary>
    /// Only updates a SIP call already cached by an earlier SipCallStateEvent. For an unknown ID,
    /// sipCall is null and only the common recalculation runs.
    /// </summary>
    internal void OnSipIncomingCall(SipIncomingCallEvent sipIncomingCallEvent)
    {
        _logger.Info("Incoming SIP call " + sipIncomingCallEvent.SipCallId);

        if (_sipCallDictionary.TryGetValue(sipIncomingCallEvent.SipCallId, out var sipCall))
        {
            _logger.Debug("Update cached SIP call");
            sipCall.Update(sipIncomingCallEvent: sipIncomingCallEvent);
        }

        CommonSipCallEventHandling(sipCall);
    }

    /// <summary>
    /// The linked group is updated before a disconnected call leaves the cache, so the group sees
    /// the final SIP state first. ValidateSipCallAssignment then removes the group's reference to
    /// the call that is gone.
    /// </summary>
    private void CommonSipCallEventHandling(SipCall updatedSipCall)
    {
        if (updatedSipCall is not null)
        {
            // Update SIP call
            if (!string.IsNullOrEmpty(updatedSipCall.CallGroupId))
            {
                _logger.Debug("Update CallGroup " + updatedSipCall.CallGroupId);
                // The SIP call may point at a group that was already removed; then the ?. skips
                // the update.
                GetCallGroupFromId(updatedSipCall.CallGroupId)?.UpdateFromSipCall(updatedSipCall);
            }

            if (updatedSipCall.IsDisconnected)
            {
                _logger.Debug("Remove disconnected SIP call from cache");
                _sipCallDictionary.Remove(updatedSipCall.SipCallId);
            }
        }

        CommonCallEventHandling();
    }

    /// <summary>
    /// A state joins an existing group either by its own UCI call ID or, for a consultation call,
    /// by the call it consults; in that case the consultation leg lands in the group of the
    /// original call. The call object is changed in place before use: own avatar for conference
    /// calls, own jabber ID removed, own country code stripped.
    /// </summary>
    internal void OnUciCallState(Call call, string requestedCallParticipantId = "")
    {
        _logger.Info($"{call.getId()} -> {call.getState()}");

        var callGroup = _callGroupSourceList.Items.FirstOrDefault(cg => cg.UciCallIds.Contains(call.getId()) ||
                                                                        call.isConsultationCall() && !string.IsNullOrEmpty(call.getReferenceOfConsultation()) &&
                                                                        cg.UciCallIds.Contains(call.getReferenceOfConsultation()));

        SetOwnAvatarForConferenceCall(call);

        RemoveOwnJabberId(call);

        StripOwnCountryCodeFromNumbersIfConfigured(call);

        if (callGroup != null)
        {
            callGroup.UpdateFromUciCall(call, "");
            // A state that leaves a group with no participants, such as the last HANGUP, removes
            // the group right away.
            RemoveCallGroupWhenObsolete(callGroup);
        }
        else
        {
            // A HANGUP for an ID that no group knows creates nothing, so a late or synthesized
            // hangup does not bring back a call that is gone.
            if (call.getState() != CallState.HANGUP)
            {
                AddCallGroup(new CallGroup(call, requestedCallParticipantId));
            }
        }

        CommonCallEventHandling();
    }

    /// <summary>
    /// Compares references and emits only on a real change, including a change to null when no call
    /// is primary anymore.
    /// </summary>
    private void SetPrimaryCallGroup(CallGroup? callGroup)
    {
        if (callGroup == _primaryCallGroup)
        {
            return;
        }

        _primaryCallGroup = callGroup;
        _primaryCallGroupChanged.OnNext(_primaryCallGroup);
    }

    /// <summary>
    /// Matches a group by room ID or by UCI call ID and never creates a group. It ends with
    /// DumpCallGroups only, so the audio state and the SIP links are not recalculated for
    /// conference events.
    /// </summary>
    internal void OnUciConferenceCallState(ConferenceCall conferenceCall)
    {
        _logger.Info($"{conferenceCall.getId()} / {conferenceCall.getRoomId()} -> {conferenceCall.getState()}");

        var callGroup = _callGroupSourceList.Items.FirstOrDefault(cg => cg.ConferenceRoomId == conferenceCall.getRoomId() ||
                                                                        cg.UciCallIds.Contains(conferenceCall.getId()));

        StripOwnCountryCodeFromNumbersIfConfigured(conferenceCall);

        if (callGroup != null)
        {
            callGroup.UpdateFromConferenceCall(conferenceCall);
            RemoveCallGroupWhenObsolete(callGroup);
        }

        DumpCallGroups();
    }

    /// <summary>
    /// A CCBS event for a call no group knows is ignored completely, with no number stripping and
    /// no recalculation.
    /// </summary>
    internal void OnCallbackOnBusySubscriberCall(CcbsCall callbackOnBusySubscriberCall)
    {
        _logger.Info(callbackOnBusySubscriberCall.getId() ?? "");

        var callGroup = _callGroupSourceList.Items.FirstOrDefault(cg => cg.UciCallIds.Contains(callbackOnBusySubscriberCall.getId()));

        if (callGroup == null)
        {
            return;
        }

        StripOwnCountryCodeFromNumbersIfConfigured(callbackOnBusySubscriberCall);

        callGroup.UpdateFromCcbsCall(callbackOnBusySubscriberCall);

        RemoveCallGroupWhenObsolete(callGroup);

        CommonCallEventHandling();
    }

    /// <summary>
    /// Groups and SIP calls are cleared before the common handling, so the audio state drops to
    /// Idle and an AudioStateEvent is sent if something was active. The own numbers are reset so
    /// they are fetched again after the next login.
    /// </summary>
    private void CleanUp()
    {
        ClearCallGroups();
        _sipCallDictionary.Clear();
        CommonCallEventHandling();
        _ownPhoneNumbers = null;
    }

    /// <summary>
    /// The SIP links are repaired first, so the audio-state calculation and the dump see the
    /// current SIP states of each group.
    /// </summary>
    private void CommonCallEventHandling()
    {
        ValidateSipCallAssignment();
        CalculateAudioState();
        DumpCallGroups();
    }

    private void RemoveCallGroupWhenObsolete(CallGroup callGroup)
    {
        if (callGroup == null)
        {
            return;
        }

        _logger.Trace($"{callGroup.CallGroupId} has participants: {callGroup.HasParticipants}");

        // A group with participants is kept, whatever its state.
        if (callGroup.HasParticipants)
        {
            return;
        }

        RemoveCallGroup(callGroup);
    }

    /// <summary>
    /// Two passes. The first drops group references to SIP calls that have left the cache or are
    /// disconnected; a disconnected call also loses its group ID. The second links every unassigned
    /// SIP call to the first group that knows its SIP call ID or its UCI call ID, in both
    /// directions.
    /// </summary>
    private void ValidateSipCallAssignment()
    {
        _logger.Trace("");

        // SIP call and call group references might change in each phase of setting up a call,
        // missing links are repaired automatically
        foreach (var callGroup in _callGroupSourceList.Items)
        {
            if (!string.IsNullOrEmpty(callGroup.LocalSipCallId))
            {
                // If there is a reference to a removed SIP call -> remove references
                if (!_sipCallDictionary.TryGetValue(callGroup.LocalSipCallId, out var sipCall))
                {
                    _logger.Debug("Remove reference to gone SIP call " + callGroup.LocalSipCallId);
                    callGroup.RemoveSipCallReference();
                    continue;
                }

                // SIP Call that is disconnected -> remove reference (it might also be that other call groups use the SIP call)
                if (sipCall.IsDisconnected)
                {
                    _logger.Debug("Remove reference to disconnected SIP call " + callGroup.LocalSipCallId);
                    callGroup.RemoveSipCallReference();
                    sipCall.CallGroupId = string.Empty;
                }
            }
        }

        foreach (var sipCall in _sipCallDictionary.Values)
        {
            if (string.IsNullOrEmpty(sipCall.CallGroupId))  // SIP call not yet assigned to UCI call
            {
                var callGroup = _callGroupSourceList.Items.FirstOrDefault(cg => cg.SipCallIds.Contains(sipCall.SipCallId) ||
                                                                                (!string.IsNullOrEmpty(sipCall.UciCallId) && cg.UciCallIds.Contains(sipCall.UciCallId)));
                if (callGroup != null)
                {
                    _logger.Debug("Link call group " + callGroup.CallGroupId + " -> SIP call " + sipCall.SipCallId);
                    callGroup.UpdateFromSipCall(sipCall);
                    sipCall.CallGroupId = callGroup.CallGroupId;
                }
            }
        }
    }

    /// <summary>
    /// The primary group is the first one IsCallConnected accepts; the ringing group is the first
    /// with a ringing SIP call. Nothing is sent unless one of them changed, by reference or by
    /// PjSUA call ID. Primary wins: with one connected group and one ringing group, the state is
    /// Connected with the connected group's number and name, and the ringing call is only
    /// remembered.
    /// </summary>
    private void CalculateAudioState()
    {
        _logger.Trace("");

        var primaryCallGroup = _callGroupSourceList.Items.FirstOrDefault(IsCallConnected);
        var ringingCallGroup = _callGroupSourceList.Items.FirstOrDefault(IsCallRinging);
        var primaryPjCallId = primaryCallGroup?.PjCallId ?? -1;
        var ringingPjCallId = ringingCallGroup?.PjCallId ?? -1;

        var primaryCallChanged =
            primaryCallGroup != _primaryCallGroup || (primaryPjCallId != _primaryPjCallId);
        var ringingCallChanged =
            ringingCallGroup != _ringingCallGroup || (ringingPjCallId != _ringingPjCallId);
        if (!(primaryCallChanged || ringingCallChanged))
        {
            return;
        }

        var isPhoneAudioRingingInternal = false;
        var pjCallId = -1;
        var number = string.Empty;
        var name = string.Empty;
        if (primaryCallGroup != null)
        {
            _logger.Info("Audio connected " + primaryCallGroup.CallGroupId);
            // A primary group whose main participant can still answer is reported as Ringing, not
            // Connected.
            _phoneAudioState = primaryCallGroup.PrimaryCallParticipant.IsAnswerCallPossible ? PhoneAudioState.Ringing : PhoneAudioState.Connected;
            pjCallId = primaryCallGroup.PjCallId;
            number = primaryCallGroup.PeerNumber;
            name = primaryCallGroup.PeerName;
        }
        else if (ringingCallGroup != null)
        {
            _logger.Info("Audio ringing " + ringingCallGroup.CallGroupId);
            _phoneAudioState = PhoneAudioState.Ringing;
            // Only a ringing-only state can mark the ring as internal; in the other branches the
            // flag stays false.
            isPhoneAudioRingingInternal = ringingCallGroup.IsInternalCall;
            pjCallId = ringingCallGroup.PjCallId;
            number = ringingCallGroup.PeerNumber;
            name = ringingCallGroup.PeerName;
        }
        else
        {
            _logger.Info("Audio idle");
            _phoneAudioState = PhoneAudioState.Idle;
        }

        // Stored for the next comparison before the event goes out, so a repeat of the same state
        // returns early next time.
        SetPrimaryCallGroup(primaryCallGroup);
        _ringingCallGroup = ringingCallGroup;
        _primaryPjCallId = primaryPjCallId;
        _ringingPjCallId = ringingPjCallId;

        _eventService?.Enqueue(new AudioStateEvent(_phoneAudioState, isPhoneAudioRingingInternal, pjCallId, number, name));
    }

    /// <summary>
    /// A group counts as connected when its SIP call is connected, or when its UCI state is one of
    /// the listed states, even without any SIP call. Incoming and hung-up groups are not listed and
    /// never become primary through their UCI state.
    /// </summary>
    private bool IsCallConnected(CallGroup callGroup)
    {
        bool result = callGroup.SipCallState == SipCall.SipCallState.Connected;
        if (!result)
        {
            switch (callGroup.UciCallState)
            {
                case UciCallState.CallStateOutgoing:
                case UciCallState.CallStateRingback:
                case UciCallState.CallStateConnected:
                case UciCallState.CallStateParked:
                case UciCallState.CallStateConferenceActive:
                case UciCallState.CallStateVoicemailMain:
                case UciCallState.CallStateConsult:
                case UciCallState.CallStateConferenceConsult:
                case UciCallState.CallStateConferenceInactive:
                case UciCallState.CallStateCCBS:

                    result = true;
                    break;
            }
        }

        return result;
    }

    private bool IsCallRinging(CallGroup callGroup)
    {
        return callGroup.SipCallState == SipCall.SipCallState.Ringing;
    }

    /// <summary>
    /// Stops at the first group whose ShouldDumpToLog is true, so later groups are not asked on
    /// that call. The full text is then built and logged only if its hash differs from the last
    /// dump.
    /// </summary>
    private void DumpCallGroups()
    {
        // To reduce the amount of log messages, the info logging only takes place if
        // at least one call group has changed.
        var shouldDumpToLog = false;
        foreach (var cg in _callGroupSourceList.Items)
        {
            shouldDumpToLog = cg.ShouldDumpToLog();
            if (shouldDumpToLog)
                break;
        }

        if (!shouldDumpToLog)  // Nothing changed -> early return
            return;

        var sb = new StringBuilder();
        // Starts the dump on a new line, so the first group does not share a line with the log
        // prefix.
        sb.AppendLine("");  // Line break by purpose
       
        foreach (var callGroup in _callGroupSourceList.Items)
        {
            callGroup.DumpToStringBuilder(sb);
        }

        var logMessage = sb.ToString();

        var messageHash = logMessage.GetHashCode();
        if (messageHash == _lastLogMessageHash)
        {
            return;
        }

        _lastLogMessageHash = messageHash;

        _logger.Info(logMessage);
    }

    /// <summary>
    /// Turns the list's changes into keyed change sets by CallGroupId for subscribers.
    /// </summary>
    public IObservable<IChangeSet<CallGroup, string>> Connect()
    {
        _logger.Trace("Connect observer to data source");
        EnsureServices();
        return _callGroupSourceList.Connect().AddKey(callGroup => callGroup.CallGroupId);
    }

    private void AddCallGroup(CallGroup callGroup)
    {
        _logger.Info(callGroup.CallGroupId ?? "");

        // One Edit makes one change set. The count is published after the edit has been applied.
        _callGroupSourceList.Edit(innerList =>
        {
            innerList.Add(callGroup);
        });

        _ongoingCallsCountChanged.OnNext(_callGroupSourceList.Count);
    }

    private void RemoveCallGroup(CallGroup callGroup)
    {
        _logger.Info(callGroup.CallGroupId ?? "");

        _callGroupSourceList.Edit(innerList =>
        {
            innerList.Remove(callGroup);
        });

        _ongoingCallsCountChanged.OnNext(_callGroupSourceList.Count);
    }

    private void ClearCallGroups()
    {
        _logger.Trace("");

        _callGroupSourceList.Edit(innerList =>
            {
                innerList.Clear();
            });

        _ongoingCallsCountChanged.OnNext(_callGroupSourceList.Count);
    }

    /// <summary>
    /// Both checks must pass; a refusal returns quietly, and GrabCall then places no call.
    /// </summary>
    private bool IsGrabCallAllowed(string jabberId, string number)
    {
        // If jabberId is the own JabberID, then it is a user key and no function key. Auto call is
        // only allowed for function keys
        if (_uciConnectionService.IsOwnJabberId(jabberId))
        {
            return false;
        }

        // If number is already used in another call, we don't want to call it again
        if (IsNumberCalled(number))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Subscribes to each group's participants and disposes the subscription at once, so only the
    /// items delivered during Subscribe reach lightweightInfos. True as soon as one participant's
    /// peer number equals the given number.
    /// </summary>
    private bool IsNumberCalled(string number)
    {
        foreach (var cg in _callGroupSourceList.Items)
        {
            cg.ConnectParticipants().Bind(out var lightweightInfos).Subscribe().Dispose();
            if (lightweightInfos.Any(callParticipant => callParticipant.PeerNumber == number))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only calls with a conference room ID get the user's own avatar hash; all other calls keep
    /// theirs.
    /// </summary>
    private void SetOwnAvatarForConferenceCall(Call call)
    {
        if (string.IsNullOrEmpty(call.getConferenceRoomId()))
        {
            return;
        }

        call.setAvatarHash(_uciUserStateService.OwnAvatarHash);
    }

    /// <summary>
    /// If the jabber ID on the call is the user's own, it is cleared; any other ID is kept.
    /// </summary>
    private void RemoveOwnJabberId(Call call)
    {
        if (!_uciConnectionService.IsOwnJabberId(call.getJabberId()))
        {
            return;
        }

        call.setJabberId(string.Empty);
    }

    /// <summary>
    /// Rewrites the called, caller and forwarder caller-ID numbers in place, before the call
    /// updates any group.
    /// </summary>
    private void StripOwnCountryCodeFromNumbersIfConfigured(Call call)
    {
        call.setCalledNumber(StripOwnCountryCodeFromNumber(call.getCalledNumber()));
        call.setCallerNumber(StripOwnCountryCodeFromNumber(call.getCallerNumber()));
        call.setForwarderCallerIdNumber(StripOwnCountryCodeFromNumber(call.getForwarderCallerIdNumber()));
    }

    private void StripOwnCountryCodeFromNumbersIfConfigured(ConferenceCall conferenceCall)
    {
        conferenceCall.setNumber(StripOwnCountryCodeFromNumber(conferenceCall.getNumber()));
    }

    private void StripOwnCountryCodeFromNumbersIfConfigured(CcbsCall ccbsCall)
    {
        ccbsCall.setCalledNumber(StripOwnCountryCodeFromNumber(ccbsCall.getCalledNumber()));
        ccbsCall.setCallerNumber(StripOwnCountryCodeFromNumber(ccbsCall.getCallerNumber()));
    }

    /// <summary>
    /// Null or empty numbers come back unchanged; all others go to the converter as UCI caller IDs,
    /// which decides whether anything is stripped.
    /// </summary>
    private string StripOwnCountryCodeFromNumber(string number)
    {
        return string.IsNullOrEmpty(number)
            ? number
            : _phoneNumberConverterService.StripOwnCountryCodeIfConfigured(number, PhoneNumberSource.IsUciCallerId);
    }
}
