/*
 * Exposes the older synchronous call actions as tasks for the newer layer. Each public async
 * method goes through QueuedAsync, which works in one of two ways. It either runs an enqueueing
 * action at once and then queues a marker that completes the task, or it queues the action itself
 * and passes the action's result or exception into the task. EnsureServices resolves the older
 * services from the Splat resolver when they are first needed, and registers for their events
 * once. The soft phone setting is kept here as well; turning it on queues the step that makes the
 * soft phone the primary phone at the PBX.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Splat;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.SIP;
using CYTEREN.Domain.Services.Uci.Interfaces;

namespace CYTEREN.Domain.Services.Call.Phone;

/// <summary>
/// The asynchronous call actions of the newer layer: each queues the older action and completes once the queue has
/// handled it (the queue handles its items one after the other).
/// </summary>
public partial class PhoneService
{
    /// <summary>
    /// A plain subject, so only observers subscribed at the moment of a failure see it, and late
    /// subscribers get no earlier value.
    /// </summary>
    private readonly ISubject<string> _callOnChosenPhoneFailedChanged = new Subject<string>();
    /// <summary>
    /// Replays the last setting to new subscribers, and stays empty until SetUseSoftPhoneAsync is
    /// first called.
    /// </summary>
    private readonly ISubject<bool> _useSoftPhoneChanged = new ReplaySubject<bool>(1);
    private IUciPhoneService? _uciPhoneService;
    /// <summary>
    /// Makes sure EnsureServices registers this service with the event service no more than once.
    /// </summary>
    private bool _isRegisteredForEvents;

    public IObservable<string> CallOnChosenPhoneFailedChanged => _callOnChosenPhoneFailedChanged.AsObservable();

    /// <summary>
    /// Turns the count of ongoing calls into whether any call is active, and emits only when that
    /// answer changes. For example, counts 0, 1, 2, 0 give false, true, false.
    /// </summary>
    public IObservable<bool> IsCallActiveChanged => _ongoingCallsCountChanged.Select(count => count > 0).DistinctUntilChanged();

    public bool SelectSoftPhoneOnAcceptingCall { get; set; }

    public bool SelectSoftPhoneOnLogin { get; set; }

    public bool UseSoftPhone { get; private set; }

    public IObservable<bool> UseSoftPhoneChanged => _useSoftPhoneChanged.AsObservable();

    /// <summary>
    /// Takes the older services that were not handed in from the resolver once they are there (the program registers them
    /// after it created this service), and registers for their events.
    /// </summary>
    private void EnsureServices()
    {
        // The ??= operator keeps each service that is already set and resolves only those still
        // null. Calling this repeatedly therefore picks up services registered after this one was
        // created.
        _eventService ??= Locator.Current.GetService<IEventService>();
        _uciConnectionService ??= Locator.Current.GetService<IUciConnectionService>();
        _uciCallService ??= Locator.Current.GetService<IUciCallService>();
        _uciConferenceService ??= Locator.Current.GetService<IUciConferenceService>();
        _uciCallCompletionBusySubscriberService ??= Locator.Current.GetService<IUciCallCompletionBusySubscriberService>();
        _uciFunctionKeyService ??= Locator.Current.GetService<IUciFunctionKeyService>();
        _uciUserStateService ??= Locator.Current.GetService<IUciUserStateService>();
        _uciPhoneService ??= Locator.Current.GetService<IUciPhoneService>();
        _sipService ??= Locator.Current.GetService<ISipService>();
        _phoneNumberConverterService ??= Locator.Current.GetService<IPhoneNumberConverterService>();
        _restUsersService ??= Locator.Current.GetService<IRestUsersService>();

        // Registration waits until the event service can be resolved, and a later call tries
        // again.
        if (_isRegisteredForEvents || _eventService == null)
            return;

        _isRegisteredForEvents = true;
        _eventService.Register(this);
    }

    /// <summary>Queues the action and completes when the queue has handled it.</summary>
    private Task QueuedAsync(Action enqueueAction)
    {
        // The action runs at once on the caller's thread. The marker queued after it completes the
        // task only when the queue reaches it, so anything the action queued comes before the
        // marker. If the action throws, the exception leaves this method before anything is
        // queued.
        enqueueAction();
        // With RunContinuationsAsynchronously, code awaiting the task does not run inline inside
        // SetResult on the queue's thread.
        var handled = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Enqueue(() =>
        {
            handled.SetResult();
            return Task.CompletedTask;
        });
        return handled.Task;
    }

    /// <summary>
    /// Runs the whole action inside the queue and copies its result or exception into the task, so
    /// the caller sees a failure on the returned task.
    /// </summary>
    private Task<T> QueuedAsync<T>(Func<Task<T>> action)
    {
        var handled = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Enqueue(async () =>
        {
            try
            {
                handled.SetResult(await action());
            }
            catch (Exception exception)
            {
                handled.SetException(exception);
            }
        });
        return handled.Task;
    }

    /// <summary>
    /// The routing key is only logged, and a null phone id is passed on as an empty string.
    /// </summary>
    public Task PlaceCallWithPhoneAsync(string phoneNumber, string? phoneId = default, PhoneNumberSource phoneNumberSource = default, string? eventRoutingKey = default)
    {
        _logger.Trace($"Place call to {phoneNumber}, routing key {eventRoutingKey}");
        return QueuedAsync(() => PlaceCallWithPhone(phoneNumber, phoneId ?? string.Empty, phoneNumberSource));
    }

    public Task AnswerCallAsync(string callParticipantId)
    {
        // The soft phone selection is queued ahead of the answer, so the queue handles it first.
        if (SelectSoftPhoneOnAcceptingCall && UseSoftPhone)
            Enqueue(SelectSoftPhoneAsPrimaryPhoneAsync);

        return QueuedAsync(() => AnswerCall(callParticipantId));
    }

    public Task HangupCallAsync(string callParticipantId) => QueuedAsync(() => HangupCall(callParticipantId));

    public Task HoldAsync(string callParticipantId) => QueuedAsync(() => Hold(callParticipantId));

    public Task ResumeAsync(string callParticipantId) => QueuedAsync(() => Resume(callParticipantId));

    public Task SwitchPhoneAsync(string callParticipantId) => QueuedAsync(() => SwitchPhone(callParticipantId));

    public Task ForwardAsync(string callParticipantId, string destinationNumber, PhoneNumberSource phoneNumberSource = default, string? destinationName = default)
    {
        _logger.Trace($"Forward to {destinationName} {destinationNumber}");
        return QueuedAsync(() => Forward(callParticipantId, destinationNumber, phoneNumberSource));
    }

    public Task TransferAsync(string callParticipantIdActive, string callParticipantIdOnHold) =>
        QueuedAsync(() => Transfer(callParticipantIdActive, callParticipantIdOnHold));

    public Task TransferToVoicemailBoxAsync(string callParticipantId, string mailboxId) =>
        QueuedAsync(() => TransferToVoicemailBox(callParticipantId, mailboxId));

    public Task PlayDtmfAsync(string callParticipantId, string dtmfString) => QueuedAsync(() => PlayDtmf(callParticipantId, dtmfString));

    public Task MonitorAsync(string callParticipantId) => QueuedAsync(() => Monitor(callParticipantId));

    public Task<bool> PlaceConsultationCallAsync(string phoneNumber, string callParticipantId, PhoneNumberSource phoneNumberSource = default) =>
        QueuedAsync(() => DoPlaceConsultationCall(phoneNumber, callParticipantId, phoneNumberSource));

    public Task TransferConsultationCallAsync(string callParticipantId) => QueuedAsync(() => TransferConsultationCall(callParticipantId));

    public Task TransferToConferenceConsultationCallAsync(string callParticipantId) =>
        QueuedAsync(() => TransferToConferenceConsultationCall(callParticipantId));

    public Task ConferenceAsync(List<string> callParticipantIds) => QueuedAsync(() => Conference(callParticipantIds));

    public Task GrabVoicemailBoxCallerAsync(string callParticipantId) => QueuedAsync(() => GrabVoicemailBoxCaller(callParticipantId));

    /// <summary>Mutes the own side of the call group's primary call.</summary>
    public Task SetMuteAsync(string callGroupId, bool muted)
    {
        // If the group or its primary participant is not found, nothing is queued and an already
        // completed task is returned.
        var callParticipantId = GetCallGroupFromId(callGroupId)?.PrimaryCallParticipant?.CallParticipantId;
        return callParticipantId == null ? Task.CompletedTask : QueuedAsync(() => SetMute(callParticipantId, muted));
    }

    /// <summary>Transfers the call into the conference; without a conference the running one of the own conferences.</summary>
    public Task TransferToConferenceAsync(string? conferenceId, string callParticipantId)
    {
        // With no conference id given and no running own conference, nothing is queued.
        var callGroupConferenceId = conferenceId ?? GetRunningConferenceCallGroupId();
        return callGroupConferenceId == null ? Task.CompletedTask : QueuedAsync(() => TransferToConference(callGroupConferenceId, callParticipantId));
    }

    public Task LeaveConferenceCallAsync(string callParticipantId) => QueuedAsync(() => LeaveConferenceCall(callParticipantId));

    public Task JoinConferenceAsync(string callParticipantId) => QueuedAsync(() => JoinConference(callParticipantId));

    public Task HangupConferenceCallAsync(string callParticipantId) => QueuedAsync(() => HangupConferenceCall(callParticipantId));

    public Task QuitConferenceCallAsync(string callParticipantId) => QueuedAsync(() => QuitConferenceCall(callParticipantId));

    public Task MuteToConferenceAsync(string callParticipantId, bool mute) => QueuedAsync(() => MuteToConference(callParticipantId, mute));

    public Task OnlyOneCanSpeakInRoomAsync(string callParticipantId) => QueuedAsync(() => OnlyOneCanSpeakInRoom(callParticipantId));

    public Task AllCanSpeakInRoomAsync(string callParticipantId) => QueuedAsync(() => AllCanSpeakInRoom(callParticipantId));

    public Task ListenToConferenceAsync(string callParticipantId, bool listen) => QueuedAsync(() => ListenToConference(callParticipantId, listen));

    public Task AllHearInRoomAsync(string callParticipantId) => QueuedAsync(() => AllHearInRoom(callParticipantId));

    public Task RaiseHandToConferenceAsync(string callParticipantId) => QueuedAsync(() => RaiseHandToConference(callParticipantId));

    public Task RequestCallbackOnBusyAsync(string callParticipantId) => QueuedAsync(() => RequestCallbackOnBusy(callParticipantId));

    public Task RemoveCallbackOnBusyAsync(string callParticipantId) => QueuedAsync(() => RemoveCallbackOnBusy(callParticipantId));

    /// <summary>Picks up a call ringing at the user, unless the user is oneself or the number is in a call already.</summary>
    public Task GrabCallByUserAsync(string userId, string phoneNumber)
    {
        EnsureServices();
        // A pickup is placed as an ordinary call to AutoAnswerKey followed by the number, marked
        // as user input, so it goes through PlaceCallWithPhoneAsync and the queue. When
        // IsGrabCallAllowed says no, nothing is dialled.
        return IsGrabCallAllowed(userId, phoneNumber)
            ? PlaceCallWithPhoneAsync(AutoAnswerKey + phoneNumber, string.Empty, PhoneNumberSource.IsUserInput)
            : Task.CompletedTask;
    }

    /// <summary>Picks up a call ringing in the group.</summary>
    public Task GrabCallByGroupAsync(string groupId) =>
        IsNumberCalled(groupId) ? Task.CompletedTask : PlaceCallWithPhoneAsync(AutoAnswerKey + groupId, string.Empty, PhoneNumberSource.IsUserInput);

    /// <summary>
    /// Computed at once, so the returned task is already complete.
    /// </summary>
    public Task<List<string>> GetParkedCallParticipantIdsAsync() => Task.FromResult(GetParkedCallParticipantIds());

    public bool HasParkedCalls() => GetParkedCallParticipantIds().Count > 0;

    public bool IsConferenceOngoing() => GetRunningConferenceCallGroupId() != null;

    /// <summary>The call group of the conference that the own user runs (is admin of), if any.</summary>
    public string? GetRunningConferenceCallGroupId()
    {
        // The lock keeps the group list from changing while it is read. The first group the user
        // is admin of that is in an active or inactive conference state is the one chosen.
        lock (_lock)
        {
            return _callGroupSourceList.Items.FirstOrDefault(callGroup => callGroup.IsConferenceAdmin
                && callGroup.UciCallState is UciCallState.CallStateConferenceActive or UciCallState.CallStateConferenceInactive)?.CallGroupId;
        }
    }

    /// <summary>Whether the soft phone is the phone to call with; choosing it makes it the primary phone at the PBX.</summary>
    public async Task SetUseSoftPhoneAsync(bool useSoftPhone)
    {
        // The property and its stream change at once. Only turning the soft phone on also queues
        // the PBX change, through an enqueueing action, so the task completes after the queue
        // reaches its marker, which is queued behind the selection.
        UseSoftPhone = useSoftPhone;
        _useSoftPhoneChanged.OnNext(useSoftPhone);
        if (useSoftPhone)
            await QueuedAsync(() => Enqueue(SelectSoftPhoneAsPrimaryPhoneAsync));
    }

    private async Task SelectSoftPhoneAsPrimaryPhoneAsync()
    {
        // Without the phone service or an own soft phone id, nothing is selected.
        var ownSoftPhoneId = _uciPhoneService?.OwnSoftPhoneId;
        if (string.IsNullOrEmpty(ownSoftPhoneId))
            return;

        _logger.Info("Select soft phone " + ownSoftPhoneId + " as primary phone");
        // The null-forgiving operator holds here because a null service gives a null id, and a
        // null id has already returned above.
        await _uciPhoneService!.SetPrimaryPhoneIdAsync(ownSoftPhoneId);
    }

    private List<string> GetParkedCallParticipantIds()
    {
        lock (_lock)
        {
            // Walks every participant id of every group and resolves it through its group. An id
            // that resolves to null fails the parked-state check and is dropped.
            return _callGroupSourceList.Items
                .SelectMany(callGroup => callGroup.CallParticipantIds.Select(callGroup.GetCallParticipantFromId))
                .Where(callParticipant => callParticipant?.UciCallState == UciCallState.CallStateParked)
                .Select(callParticipant => callParticipant!.CallParticipantId)
                .ToList();
        }
    }
}
