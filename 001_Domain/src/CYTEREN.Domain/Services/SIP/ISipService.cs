/*
 * Disposable softphone engine facade. It answers, hangs up, mutes, sends DTMF and plays a
 * second-call notification on calls identified by int ids. It also enumerates capture and playback
 * devices, sets device priorities and runs an audio test between two device ids. Log level, local
 * audio recording and noise filtering are configurable, and audio-setting changes are published
 * through an observable.
 */
using CYTEREN.Domain.Models.Audio;
using CYTEREN.Domain.Services.SIP.Models;

namespace CYTEREN.Domain.Services.SIP;

public interface ISipService : IDisposable
{
    /// <summary>
    /// Call actions address a call by its numeric id and return an int.
    /// </summary>
    Task<int> AnswerCall(int callId);
    Task<int> DialDtmf(int callId, string dtmfString);
    Task<int> HangupCall(int callId, int callReason);
    Task<int> SetMute(int callId, bool muted);
    List<AudioDevice> GetCaptureDevices();
    List<AudioDevice> GetPlaybackDevices();
    int SetAudioDevicePriorities(List<string> captureDevices, List<string> playbackDevices);
    Task<SipAudioTestResult> RunAudioDeviceTest(int captureDeviceId, int playbackDeviceId);
    /// <summary>
    /// Log level and local recording each have both this awaitable int-returning form and a void
    /// synchronous setter further down.
    /// </summary>
    Task<int> SetLogLevelAsync(int pjLogLevel);
    Task<int> SetRecordLocalAudioAsync(bool recordLocalAudio);
    Task<int> Play2NdCallNotification(int callId);

    IObservable<SipAudioSettings> SipAudioSettingsChanged { get; }
    string KiNoiseFilteringModel { get; set; }
    bool UseKiNoiseFiltering { get; set; }
    /// <summary>
    /// Sets the microphone, the speaker and the default-communication-device preference in one
    /// call; the three setters below change each of them on its own.
    /// </summary>
    void SetAudioDevices(string microphoneDeviceName, string speakerDeviceName, bool preferDefaultCommunicationDevice);
    void SetCaptureDevice(string microphoneDeviceName);
    void SetPlaybackDevice(string speakerDeviceName);
    void SetPreferDefaultCommunicationDevice(bool preferDefaultCommunicationDevice);
    void SetLogLevel(int logLevel);
    void SetRecordLocalAudio(bool recordLocalAudio);
}
