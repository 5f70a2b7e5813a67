// Replaces the maker's SolvaRia.Utils library (not served): written from its callers in this repository only.
using System;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace SolvaRia.Utils.Utils;

/// <summary>Calls back when an audio device is added, removed or changes its state (Windows; never elsewhere).</summary>
public sealed class DeviceChangedDetector : IDisposable, IMMNotificationClient
{
    private readonly Action _callback;
    private readonly MMDeviceEnumerator _enumerator;

    private DeviceChangedDetector(Action callback)
    {
        _callback = callback;
        if (!OperatingSystem.IsWindows())
        {
            return;
        }

        _enumerator = new MMDeviceEnumerator();
        _enumerator.RegisterEndpointNotificationCallback(this);
    }

    public static DeviceChangedDetector RegisterCallback(Action callback)
    {
        return new DeviceChangedDetector(callback);
    }

    public void OnDeviceStateChanged(string deviceId, DeviceState newState) => _callback();

    public void OnDeviceAdded(string pwstrDeviceId) => _callback();

    public void OnDeviceRemoved(string deviceId) => _callback();

    public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
    {
    }

    public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
    {
    }

    public void Dispose()
    {
        if (_enumerator == null)
        {
            return;
        }

        _enumerator.UnregisterEndpointNotificationCallback(this);
        _enumerator.Dispose();
    }
}
