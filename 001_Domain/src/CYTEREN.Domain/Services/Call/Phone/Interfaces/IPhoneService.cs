using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Call.Phone.Interfaces;

public interface IPhoneService
{
    IObservable<string> CallOnChosenPhoneFailedChanged { get; }
    IObservable<bool> IsCallActiveChanged { get; }
    IObservable<int> OngoingCallsCountChanged { get; }
    IObservable<CallGroup> PrimaryCallGroupChanged { get; }
    bool SelectSoftPhoneOnAcceptingCall { get; set; }
    bool SelectSoftPhoneOnLogin { get; set; }
    bool UseSoftPhone { get; }
    IObservable<bool> UseSoftPhoneChanged { get; }
    Task AllCanSpeakInRoomAsync(string value);
    Task AllHearInRoomAsync(string value);
    Task AnswerCallAsync(string value);
    Task ConferenceAsync(List<string> callParticipantIds);
    IObservable<IChangeSet<CallGroup, string>> Connect();
    Task ForwardAsync(string callParticipantId, string value, PhoneNumberSource phoneNumberSource = default, string? value2 = default);
    Task<List<string>> GetParkedCallParticipantIdsAsync();
    string? GetRunningConferenceCallGroupId();
    Task GrabCallByGroupAsync(string value);
    Task GrabCallByUserAsync(string value, string value2);
    Task GrabVoicemailBoxCallerAsync(string value);
    Task HangupCallAsync(string callParticipantId);
    Task HangupConferenceCallAsync(string callParticipantId);
    bool HasParkedCalls();
    Task HoldAsync(string primaryCallParticipantId);
    bool IsConferenceOngoing();
    Task JoinConferenceAsync(string primaryCallParticipantId);
    Task LeaveConferenceCallAsync(string callParticipantId);
    Task ListenToConferenceAsync(string value, bool isConferenceListening);
    Task MonitorAsync(string primaryCallParticipantId);
    Task MuteToConferenceAsync(string callParticipantId, bool isParticipantMuted);
    Task OnlyOneCanSpeakInRoomAsync(string value);
    Task PlaceCallWithPhoneAsync(string phoneNumber, string? phoneId = default, PhoneNumberSource phoneNumberSource = default, string? value = default);
    Task<bool> PlaceConsultationCallAsync(string value, string primaryCallParticipantId, PhoneNumberSource phoneNumberSource = default);
    Task PlayDtmfAsync(string primaryCallParticipantId, string dtmfKey);
    Task QuitConferenceCallAsync(string callParticipantId);
    Task RaiseHandToConferenceAsync(string value);
    Task RemoveCallbackOnBusyAsync(string callParticipantId);
    Task RequestCallbackOnBusyAsync(string primaryCallParticipantId);
    Task ResumeAsync(string callParticipantId);
    Task SetMuteAsync(string callGroupId, bool isConferenceMuted);
    Task SetUseSoftPhoneAsync(bool enabled);
    Task SwitchPhoneAsync(string primaryCallParticipantId);
    Task TransferAsync(string primaryCallParticipantId, string callParticipantOnHoldId);
    Task TransferConsultationCallAsync(string value);
    Task TransferToConferenceAsync(string? conferenceId, string callParticipantId);
    Task TransferToConferenceConsultationCallAsync(string primaryCallParticipantId);
    Task TransferToVoicemailBoxAsync(string primaryCallParticipantId, string mailboxId);
}
