/*
 * Ringer features for the app: the ringtone list as a change set keyed by file path, the internal
 * and external ringtone choices, the ringing device, test playback and stopping.
 * PlayingRingtoneChanged gives null when nothing plays.
 */
using CYTEREN.Domain.Services.Audio.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Audio;

public interface IRingerService
{
    IObservable<Ringtone?> PlayingRingtoneChanged { get; }
    string? RingingExternalFileName { get; set; }
    string? RingingInternalFileName { get; set; }
    bool UseRinging { get; set; }
    void AddRingtone(string selectedPath);
    IObservable<IChangeSet<Ringtone, string>> ConnectRingtones();
    string GetRingingFilePath(string filePath);
    Ringtone GetTestRingtone();
    void RemoveRingtone(Ringtone ringtone);
    void SetRingingDevice(string configuredRingtoneDeviceName);
    Task StopRingingAsync();
    Task TryStartTestRingingAsync(Ringtone ringtone, string filePath, string speakerDeviceName);
}
