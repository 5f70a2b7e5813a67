/*
 * Contract of the phone layer that the call and login services use. It offers an observable, keyed
 * set of call groups, streams for soft phone use and ongoing calls, and commands addressed mostly
 * by call participant id. Nine commands come in both forms: a synchronous one that queues and an
 * asynchronous one that can be awaited.
 */
using CYTEREN.Domain.Services.Call.Phone.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Call.Phone.Interfaces;

/// <summary>
/// The calls of the own user: the call groups and the actions on them. The asynchronous members complete when the action
/// has been handed to the PBX; the synchronous ones only queue it.
/// </summary>
public interface IPhoneService
{
    IObservable<string> CallOnChosenPhoneFailedChanged { get; }
    IObservable<bool> IsCallActiveChanged { get; }
    IObservable<int> OngoingCallsCountChanged { get; }
    IObservable<CallGroup> PrimaryCallGroupChanged { get; }
    bool SelectSoftPhoneOnAcceptingCall { get; set; }
    bool SelectSoftPhoneOnLogin { get; set; }
    /// <summary>
    /// AuthenticationService.LoginAsync reads this and copies it into the login's connection
    /// settings.
    /// </summary>
    bool UseSoftPhone { get; }
    IObservable<bool> UseSoftPhoneChanged { get; }

    /// <summary>The call groups, keyed by their <see cref="CallGroup.CallGroupId"/>.</summary>
    IObservable<IChangeSet<CallGroup, string>> Connect();

    /// <summary>
    /// requestedCallParticipantId defaults to an empty string, not null.
    /// </summary>
    void PlaceCallWithPhone(string phoneNumber, string phoneId, PhoneNumberSource phoneNumberSource, string requestedCallParticipantId = "");
    void AnswerCall(string callParticipantId);
    void HangupCall(string callParticipantId);
    void Hold(string callParticipantId);
    void Resume(string callParticipantId);
    void Forward(string callParticipantId, string destinationNumber, PhoneNumberSource phoneNumberSource);
    /// <summary>
    /// The active participant comes first, then the one on hold.
    /// </summary>
    void Transfer(string callParticipantIdActive, string callParticipantIdOnHold);
    void PlayDtmf(string callParticipantId, string dtmfString);
    void PlaceConsultationCall(string phoneNumber, string callParticipantId, PhoneNumberSource phoneNumberSource);

    Task AllCanSpeakInRoomAsync(string callParticipantId);
    Task AllHearInRoomAsync(string callParticipantId);
    Task AnswerCallAsync(string callParticipantId);
    Task ConferenceAsync(List<string> callParticipantIds);
    /// <summary>
    /// Only the participant and destination are required; the source and name have defaults.
    /// </summary>
    Task ForwardAsync(string callParticipantId, string destinationNumber, PhoneNumberSource phoneNumberSource = default, string? destinationName = default);
    Task<List<string>> GetParkedCallParticipantIdsAsync();
    string? GetRunningConferenceCallGroupId();
    Task GrabCallByGroupAsync(string groupId);
    Task GrabCallByUserAsync(string userId, string phoneNumber);
    Task GrabVoicemailBoxCallerAsync(string callParticipantId);
    Task HangupCallAsync(string callParticipantId);
    Task HangupConferenceCallAsync(string callParticipantId);
    bool HasParkedCalls();
    Task HoldAsync(string callParticipantId);
    bool IsConferenceOngoing();
    Task JoinConferenceAsync(string callParticipantId);
    Task LeaveConferenceCallAsync(string callParticipantId);
    Task ListenToConferenceAsync(string callParticipantId, bool listen);
    Task MonitorAsync(string callParticipantId);
    Task MuteToConferenceAsync(string callParticipantId, bool mute);
    Task OnlyOneCanSpeakInRoomAsync(string callParticipantId);
    /// <summary>
    /// Only the number is required; phoneId may be left out, unlike the synchronous form, where it
    /// is required.
    /// </summary>
    Task PlaceCallWithPhoneAsync(string phoneNumber, string? phoneId = default, PhoneNumberSource phoneNumberSource = default, string? eventRoutingKey = default);
    /// <summary>
    /// Unlike the other commands, this one yields a bool result.
    /// </summary>
    Task<bool> PlaceConsultationCallAsync(string phoneNumber, string callParticipantId, PhoneNumberSource phoneNumberSource = default);
    Task PlayDtmfAsync(string callParticipantId, string dtmfString);
    Task QuitConferenceCallAsync(string callParticipantId);
    Task RaiseHandToConferenceAsync(string callParticipantId);
    Task RemoveCallbackOnBusyAsync(string callParticipantId);
    Task RequestCallbackOnBusyAsync(string callParticipantId);
    Task ResumeAsync(string callParticipantId);
    Task SetMuteAsync(string callParticipantId, bool muted);
    Task SetUseSoftPhoneAsync(bool useSoftPhone);
    Task SwitchPhoneAsync(string callParticipantId);
    /// <summary>
    /// Same parameter order as Transfer: active first, then on hold.
    /// </summary>
    Task TransferAsync(string callParticipantIdActive, string callParticipantIdOnHold);
    Task TransferConsultationCallAsync(string callParticipantId);
    /// <summary>
    /// conferenceId may be null.
    /// </summary>
    Task TransferToConferenceAsync(string? conferenceId, string callParticipantId);
    Task TransferToConferenceConsultationCallAsync(string callParticipantId);
    Task TransferToVoicemailBoxAsync(string callParticipantId, string mailboxId);
}
