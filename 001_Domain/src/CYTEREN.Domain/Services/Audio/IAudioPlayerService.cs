/*
 * Declares the audio playback contract: asynchronous play, pause, stop, resume and seek calls,
 * with status changes pushed through an observable.
 */
using CYTEREN.Domain.Services.Audio.Models;

namespace CYTEREN.Domain.Services.Audio;

public interface IAudioPlayerService
{
    IObservable<PlaybackStatus> PlaybackStatusChanged { get; }

    Task PlayAsync(string filePath, string fileId);
    Task PauseAsync();
    Task StopAsync();
    Task<bool> TryResumeAsync(string fileId);
    Task ChangePositionAsync(double seconds);
    void SetAudioDeviceSettings(string deviceName, bool preferDefaultCommunicationDevice);
}
