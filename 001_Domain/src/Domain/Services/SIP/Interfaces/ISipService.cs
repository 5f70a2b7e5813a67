using CYTEREN.Domain.Models.Audio;

namespace CYTEREN.Domain.Services.SIP.Interfaces;

public interface ISipService : IDisposable
{
    Task<int> AnswerCall(int callId);
    Task<int> DialDtmf(int callId, string dtmfString);
    Task<int> HangupCall(int callId, int callReason);
    Task<int> SetMute(int callId, bool muted);
    List<AudioDevice> GetCaptureDevices();
    List<AudioDevice> GetPlaybackDevices();
    int SetAudioDevicePriorities(List<string> captureDevices, List<string> playbackDevices);
    Task<SipAudioTestResult> RunAudioDeviceTest(int captureDeviceId, int playbackDeviceId);
    Task<int> SetLogLevelAsync(int pjLogLevel);
    Task<int> SetRecordLocalAudioAsync(bool recordLocalAudio);
    Task<int> Play2NdCallNotification(int callId);
}
