/*
 * Controls conference rooms. Joining, leaving, quitting, dialling a number in and the room-wide
 * speak and hear resets take a room id. Hanging up, muting, listening, single-speaker mode and
 * raising a hand take a call id, and transferring a call in needs both.
 */
namespace CYTEREN.Domain.Services.Uci.Interfaces;

public interface IUciConferenceService
{
	IObservable<bool> IsConnected { get; }
	Task TransferToConferenceAsync(string uciRoomId, string uciCallId);
	Task CallNumberToConferenceAsync(string uciRoomId, string phoneNumber);
	Task LeaveConferenceCallAsync(string uciRoomId);
	Task JoinConferenceAsync(string uciRoomId, string phoneId);
	Task HangupConferenceCallAsync(string uciCallId);
	Task QuitConferenceCallAsync(string uciRoomId);
	Task MuteToConferenceAsync(string uciCallId, bool mute);
	Task OnlyOneCanSpeakInRoomAsync(string uciCallId);
	Task AllCanSpeakInRoomAsync(string uciRoomId);
	Task ListenToConferenceAsync(string uciCallId, bool listen);
	Task AllHearInRoomAsync(string uciRoomId);
	Task RaiseHandToConferenceAsync(string uciCallId);
}
