/*
 * Controls calls on the server using string call ids, plus a phone id wherever the device matters.
 * It covers placing, holding, resuming, parking, switching phones, forwarding, transferring, DTMF,
 * monitoring and hanging up, as well as consultation calls and their transfer, conference merges
 * and grabbing a voicemail caller. It also loads avatars by hash as a WPF ImageSource, a Uri or
 * raw bytes.
 */
using System.Windows.Media;

namespace CYTEREN.Domain.Services.Uci.Interfaces;

public interface IUciCallService
{
	IObservable<bool> IsConnected { get; }
	Task<string> PlaceCallWithPhoneAsync(string phoneNumber, string phoneId);
	Task HoldAsync(string uciCallId);
	Task ResumeAsync(string uciCallId, string phoneId);
	Task ParkAndOrbitAsync(string uciCallId, string parkAndOrbitNumber, string phoneId);
	Task SwitchPhoneAsync(string uciCallId);
	Task ForwardAsync(string uciCallId, string destinationNumber);
	/// <summary>
	/// Takes the active call id first and the held call id second.
	/// </summary>
	Task TransferAsync(string uciCallIdActive, string uciCallIdOnHold);
	Task TransferToVoicemailBoxAsync(string uciCallId, string mailboxId);
	Task PlayDtmfAsync(string uciCallId, string dtmfString);
	Task MonitorAsync(string uciCallId);
	Task HangupCallAsync(string uciCallId);

	Task<string> PlaceConsultationCallWithPhoneAsync(string phoneNumber, string phoneId, string uciCallId);
	Task TransferConsultationCallAsync(string uciCallId);
	Task TransferToConferenceConsultationCallAsync(string uciCallId);

	/// <summary>
	/// Merges the listed calls on the given phone.
	/// </summary>
	Task ConferenceAsync(List<string> uciCallIds, string phoneId);

	Task GrabVoicemailBoxCallerWithPhoneAsync(string uciCallId, string phoneId);

	Task GetCurrentMessageWaitingStateAsync();

	Task<ImageSource> GetImageSourceOfHashAsync(string avatarHash);
	Task<Uri> GetUriOfHashAsync(string avatarHash);
	Task<byte[]> GetImageOfHashAsync(string avatarHash);
}
