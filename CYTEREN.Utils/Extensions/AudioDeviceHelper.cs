// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Collections.Generic;
using System.Linq;
using NAudio.CoreAudioApi;

namespace CYTEREN.Utils.Extensions;

public static class AudioDeviceHelper
{
    /// <summary>
    /// The device to use: the configured one (by name) if present, else the Windows default communication device, else
    /// the Windows default device, else the first. <paramref name="predictableOnly"/> always takes the Windows default
    /// communication device (as far as there is one), whatever is configured. Null if there are no devices.
    /// </summary>
    public static T SelectDevice<T>(this IEnumerable<T> devices, string configuredDeviceName, Func<T, string> getName,
        Func<T, IReadOnlyList<Role>> getRoles, bool predictableOnly) where T : class
    {
        var deviceList = devices?.ToList() ?? [];
        var communicationDevice = deviceList.FirstOrDefault(device => getRoles(device)?.Contains(Role.Communications) == true);
        if (predictableOnly && communicationDevice != null)
        {
            return communicationDevice;
        }

        return deviceList.FirstOrDefault(device => !string.IsNullOrEmpty(configuredDeviceName) && getName(device) == configuredDeviceName)
               ?? communicationDevice
               ?? deviceList.FirstOrDefault(device => getRoles(device)?.Contains(Role.Console) == true)
               ?? deviceList.FirstOrDefault();
    }
}
