/*
 * Builds the list of selectable audio devices by pairing configured device names with the devices
 * the SIP audio layer currently reports. A device counts as plugged in only when it has a WMME id.
 * A configured name with no matching device becomes a placeholder with an empty id. The merge
 * keeps configured names first, in their order, and then appends the remaining plugged-in devices.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DynamicData;
using CYTEREN.Localization;

namespace CYTEREN.Domain.Models.Audio;

public class AudioDevice
{
    public string Name { get; set; }

    public string FriendlyName { get; }

    public string PjSuaDeviceId { get; set; }

    public string WmmeDeviceId { get; set; }

    public bool HasMicrophone { get; }
    public bool HasSpeaker { get; }

    /// <summary>
    /// Placeholders created with string.Empty report false here.
    /// </summary>
    public bool IsPluggedIn => !string.IsNullOrEmpty(WmmeDeviceId);

    /// <summary>
    ///     Currently used to create dummy configured (but not plugged in) audio devices.
    /// </summary>
    public AudioDevice(string name, string wmmeDeviceId)
    {
        Name = name;
        FriendlyName = GetFriendlyName(name);
        WmmeDeviceId = wmmeDeviceId;
    }

    public AudioDevice(SipAudioDevice sipAudioDevice)
    {
        Name = sipAudioDevice.Name;
        FriendlyName = GetFriendlyName(sipAudioDevice.Name);
        PjSuaDeviceId = sipAudioDevice.PjSuaDeviceId.ToString();
        WmmeDeviceId = sipAudioDevice.WmmeDeviceId.ToString();
        HasMicrophone = sipAudioDevice.HasMicrophone;
        HasSpeaker = sipAudioDevice.HasSpeaker;
    }

    /// <summary>
    /// Example: configured [A, B] and plugged in [B, C] give [A placeholder, B, C]. Names match by
    /// exact, case-sensitive equality. If a configured name is listed twice, the first entry gets
    /// the real device and the second gets a placeholder, because the match is removed after its
    /// first use. Null inputs are treated as empty.
    /// </summary>
    public static ObservableCollection<AudioDevice> MergeConfiguredAndAvailableDevices(
        List<string> configuredDeviceNames,
        IEnumerable<AudioDevice> pluggedInDevices)
    {
        var configuredDeviceNamesCopy =
            new ObservableCollection<string>(configuredDeviceNames ?? new List<string>());
        var pluggedInDevicesCopy =
            new ObservableCollection<AudioDevice>(pluggedInDevices ?? new ObservableCollection<AudioDevice>());
        var mergedDevices = new ObservableCollection<AudioDevice>();

        foreach (var configuredDeviceName in configuredDeviceNamesCopy ?? new ObservableCollection<string>())
        {
            var configuredAudioDevice = pluggedInDevicesCopy.FirstOrDefault(device => device.Name.Equals(configuredDeviceName), new AudioDevice(configuredDeviceName, string.Empty));
            mergedDevices.Add(configuredAudioDevice);
            if (configuredAudioDevice.IsPluggedIn)
            {
                // Removing the matched device keeps it from being appended a second time below.
                pluggedInDevicesCopy.Remove(configuredAudioDevice);
            }
        }

        mergedDevices.AddRange(pluggedInDevicesCopy);

        return mergedDevices;
    }

    /// <summary>
    /// Maps the two wave-mapper names to localized labels; every other name is returned unchanged.
    /// </summary>
    private string GetFriendlyName(string name)
    {
        var returnValue = name;

        switch (name)
        {
            case "Wave mapper communication":
                returnValue = LocalizationResource.SoundDeviceWindowsDefaultCommunicationDevice;
                break;
            case "Wave mapper":
                returnValue = LocalizationResource.SoundDeviceWindowsDefault;
                break;
        }

        return returnValue;
    }
}
