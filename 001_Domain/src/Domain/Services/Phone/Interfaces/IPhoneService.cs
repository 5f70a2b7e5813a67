using DynamicData;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;

namespace CYTEREN.Domain.Services.Phone.Interfaces;

public interface IPhoneService
{
	IObservable<CallGroup> PrimaryCallGroupChanged { get; }
	IObservable<int> OngoingCallsCountChanged { get; }

	IObservable<IChangeSet<CallGroup>> Connect();

	void PlaceCallWithPhone(string phoneNumber, string phoneId, PhoneNumberSource phoneNumberSource, string requestedCallParticipantId = "");
	void AnswerCall();
	void AnswerCall(string callParticipantId);
	void HangupCall();
	void HangupCall(string callParticipantId);
	void Hold(string callParticipantId);
	void Resume(string callParticipantId);
	void SwitchPhone(string callParticipantId);
	void Forward(string callParticipantId, string destinationNumber, PhoneNumberSource phoneNumberSource);
	void Transfer(string callParticipantIdActive, string callParticipantIdOnHold);
	void TransferToVoicemailBox(string callParticipantId, string mailboxId);
	void PlayDtmf(string callParticipantId, string dtmfString);
	void Monitor(string callParticipantId);
	void PlaceConsultationCall(string phoneNumber, string callParticipantId, PhoneNumberSource phoneNumberSource);
	void TransferConsultationCall(string callParticipantId);
	void TransferToConferenceConsultationCall(string callParticipantId);
	void Conference(List<string> callParticipantIds);
	void GrabVoicemailBoxCaller(string callParticipantId);
	void SetMute(string callParticipantId, bool muted);
	void LeaveConferenceCall(string callParticipantId);
	void JoinConference(string callParticipantId);
	void HangupConferenceCall(string callParticipantId);
	void QuitConferenceCall(string callParticipantId);
	void MuteToConference(string callParticipantId, bool mute);
	void OnlyOneCanSpeakInRoom(string callParticipantId);
	void AllCanSpeakInRoom(string callParticipantId);
	void ListenToConference(string callParticipantId, bool listen);
	void AllHearInRoom(string callParticipantId);
	void RaiseHandToConference(string callParticipantId);
	void RequestCallbackOnBusy(string callParticipantId);
	void RemoveCallbackOnBusy(string callParticipantId);
}
