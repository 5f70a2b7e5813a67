/*
 * Keeps a cache of the system's active playback and capture endpoints, keyed by device id. It
 * reloads the whole cache whenever the Windows audio API reports a device added, removed, changed
 * in state or made a default. The constructor registers for those notifications and loads once.
 * Each reload keeps the existing AudioDevice for a known id, so subscribers to its change streams
 * stay attached. DeviceChanged fires after each reload.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CYTEREN.Domain.Services.Audio.Models;
using DynamicData;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using NLog;

namespace CYTEREN.Domain.Services.Audio;

/// <summary>
/// The system's active audio devices (speakers and microphones) with their default roles, kept up to date while
/// devices come and go. Without the Windows audio API (e.g. on Linux) the list stays empty.
/// </summary>
public class AudioDeviceService : IAudioDeviceService, IMMNotificationClient
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Keyed by endpoint id, so an id has one entry and AddOrUpdate replaces it rather than adding
    /// a duplicate.
    /// </summary>
    private readonly SourceCache<AudioDevice, string> _devices = new(audioDevice => audioDevice.MmDeviceId);
    private readonly ISubject<Unit> _deviceChanged = new Subject<Unit>();
    private readonly MMDeviceEnumerator? _deviceEnumerator;

    public IObservable<Unit> DeviceChanged => _deviceChanged.AsObservable();

    public AudioDeviceService()
    {
        try
        {
            _deviceEnumerator = new MMDeviceEnumerator();
            _deviceEnumerator.RegisterEndpointNotificationCallback(this);
            LoadDevices();
        }
        catch (Exception exception)
        {
            Logger.Warn($"No audio device list: {exception.Message}");
            // From here on, LoadDevices returns at once and GetMmDevice returns null.
            _deviceEnumerator = null;
        }
    }

    public IObservable<IChangeSet<AudioDevice, string>> Connect() => _devices.Connect();

    public MMDevice? GetMmDevice(string mmDeviceId)
    {
        try
        {
            // Any exception from the lookup is logged below and gives null instead.
            return _deviceEnumerator?.GetDevice(mmDeviceId);
        }
        catch (Exception exception)
        {
            Logger.Warn($"Audio device {mmDeviceId}: {exception.Message}");
            return null;
        }
    }

    private void LoadDevices()
    {
        if (_deviceEnumerator == null)
        {
            return;
        }

        // Takes only active endpoints of both directions, playback and capture. Disabled or
        // unplugged ones drop out of the cache in the next step.
        var mmDevices = _deviceEnumerator.EnumerateAudioEndPoints(DataFlow.All, DeviceState.Active).ToList();
        _devices.Edit(cache =>
        {
            // Removes ids the system no longer lists. For example, with cache {A,B} and system
            // {B,C}: A is removed, B is updated and C is added.
            cache.RemoveKeys(cache.Keys.Except(mmDevices.Select(mmDevice => mmDevice.ID)).ToList());
            foreach (var mmDevice in mmDevices)
            {
                var lookup = cache.Lookup(mmDevice.ID);
                // A known entry is reused, so its streams keep their subscribers. Id, data flow
                // and meter are set only when the entry is first created.
                var audioDevice = lookup.HasValue ? lookup.Value : new AudioDevice
                {
                    MmDeviceId = mmDevice.ID,
                    DataFlow = mmDevice.DataFlow,
                    AudioMeterInformation = mmDevice.AudioMeterInformation
                };
                audioDevice.Name = mmDevice.FriendlyName;
                audioDevice.FriendlyName = mmDevice.DeviceFriendlyName;
                audioDevice.Roles = DefaultRoles(mmDevice);
                cache.AddOrUpdate(audioDevice);
            }
        });
    }

    /// <summary>The roles (console, multimedia, communications) for which the device is the system's default.</summary>
    private IReadOnlyList<Role> DefaultRoles(MMDevice mmDevice)
    {
        // Tests each Role value and keeps a role only if a default endpoint exists for that
        // direction and role and has this device's id. For example, a headset that is default only
        // for communications gets [Communications].
        return Enum.GetValues<Role>()
            .Where(role => _deviceEnumerator!.HasDefaultAudioEndpoint(mmDevice.DataFlow, role)
                           && _deviceEnumerator.GetDefaultAudioEndpoint(mmDevice.DataFlow, role).ID == mmDevice.ID)
            .ToList();
    }

    /// <summary>
    /// Logs exceptions here, so none escapes to the caller of the notification interface.
    /// </summary>
    private void OnDevicesChanged()
    {
        try
        {
            LoadDevices();
            _deviceChanged.OnNext(Unit.Default);
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
        }
    }

    /// <summary>
    /// The state, added, removed and default-changed notifications all lead to a full reload rather
    /// than an update of the one device named.
    /// </summary>
    void IMMNotificationClient.OnDeviceStateChanged(string deviceId, DeviceState newState) => OnDevicesChanged();

    void IMMNotificationClient.OnDeviceAdded(string pwstrDeviceId) => OnDevicesChanged();

    void IMMNotificationClient.OnDeviceRemoved(string deviceId) => OnDevicesChanged();

    void IMMNotificationClient.OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId) => OnDevicesChanged();

    /// <summary>
    /// Property changes do not reload, so names and roles are refreshed only on the other
    /// notifications.
    /// </summary>
    void IMMNotificationClient.OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
    {
    }
}
