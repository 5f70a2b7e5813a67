/*
 * Keeps the soft phone's audio device choice and hands it on as device priority lists. The current
 * choice lives in a BehaviorSubject that starts with an empty SipAudioSettings (null names,
 * false). Each single-field setter copies the current value with one field replaced and goes
 * through SetAudioDevices, so every change creates a new settings object. ApplyAudioSettings
 * publishes the object first and then passes one priority list for capture and one for playback to
 * SetAudioDevicePriorities. SetLogLevel and SetRecordLocalAudio hand their async variants to
 * Await.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CYTEREN.Domain.Services.SIP.Models;
using CYTEREN.Utils;

namespace CYTEREN.Domain.Services.SIP;

public partial class SipService
{
    /// <summary>The name under which the SIP stack offers the system's default communication device.</summary>
    private const string DefaultCommunicationDeviceName = "Wave mapper communication";

    /// <summary>
    /// Value always holds the latest settings, which the single-field setters read.
    /// </summary>
    private readonly BehaviorSubject<SipAudioSettings> _sipAudioSettingsChanged = new(new SipAudioSettings());

    /// <summary>The microphone, speaker and default device choice the soft phone uses, each time they change.</summary>
    public IObservable<SipAudioSettings> SipAudioSettingsChanged => _sipAudioSettingsChanged.AsObservable();

    public string KiNoiseFilteringModel { get; set; }

    public bool UseKiNoiseFiltering { get; set; }

    public void SetAudioDevices(string microphoneDeviceName, string speakerDeviceName, bool preferDefaultCommunicationDevice)
    {
        ApplyAudioSettings(new SipAudioSettings
        {
            MicrophoneDeviceName = microphoneDeviceName,
            SpeakerDeviceName = speakerDeviceName,
            PreferDefaultCommunicationDevice = preferDefaultCommunicationDevice
        });
    }

    public void SetCaptureDevice(string microphoneDeviceName)
    {
        // Reads and replaces without a lock, so two setters running at the same time can each
        // overwrite the other's field.
        var settings = _sipAudioSettingsChanged.Value;
        SetAudioDevices(microphoneDeviceName, settings.SpeakerDeviceName, settings.PreferDefaultCommunicationDevice);
    }

    public void SetPlaybackDevice(string speakerDeviceName)
    {
        var settings = _sipAudioSettingsChanged.Value;
        SetAudioDevices(settings.MicrophoneDeviceName, speakerDeviceName, settings.PreferDefaultCommunicationDevice);
    }

    public void SetPreferDefaultCommunicationDevice(bool preferDefaultCommunicationDevice)
    {
        var settings = _sipAudioSettingsChanged.Value;
        SetAudioDevices(settings.MicrophoneDeviceName, settings.SpeakerDeviceName, preferDefaultCommunicationDevice);
    }

    public void SetLogLevel(int logLevel)
    {
        SetLogLevelAsync(logLevel).Await();
    }

    public void SetRecordLocalAudio(bool recordLocalAudio)
    {
        SetRecordLocalAudioAsync(recordLocalAudio).Await();
    }

    /// <summary>
    /// The configured devices first; the default communication device before them when it is preferred.
    /// </summary>
    private void ApplyAudioSettings(SipAudioSettings settings)
    {
        // Subscribers see the new settings before the priorities are applied.
        _sipAudioSettingsChanged.OnNext(settings);
        SetAudioDevicePriorities(DevicePriorities(settings.MicrophoneDeviceName, settings.PreferDefaultCommunicationDevice),
            DevicePriorities(settings.SpeakerDeviceName, settings.PreferDefaultCommunicationDevice));
    }

    /// <summary>
    /// With "Headset" and the preference set, the list is the default communication device name and
    /// then "Headset". With a null or empty name and no preference, the list is empty.
    /// </summary>
    private static List<string> DevicePriorities(string deviceName, bool preferDefaultCommunicationDevice)
    {
        var priorities = new List<string>();
        if (preferDefaultCommunicationDevice)
        {
            priorities.Add(DefaultCommunicationDeviceName);
        }

        if (!string.IsNullOrEmpty(deviceName))
        {
            priorities.Add(deviceName);
        }

        return priorities;
    }
}
