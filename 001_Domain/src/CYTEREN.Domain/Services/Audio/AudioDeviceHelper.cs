using System.Collections.ObjectModel;
using NAudio.CoreAudioApi;

namespace CYTEREN.Domain.Services.Audio;

public static class AudioDeviceHelper
{
    /// <summary>
    /// The device of the configured name; else the default communication device of the list;
    /// else, unless only a predictable choice is wanted, the first device.
    /// </summary>
    public static T? SelectDevice<T>(ReadOnlyObservableCollection<T> devices, string? deviceName, Func<T, string> nameOf,
        Func<T, IEnumerable<Role>> rolesOf, bool predictableOnly)
    {
        var device = devices.FirstOrDefault(d => !string.IsNullOrEmpty(deviceName) && nameOf(d) == deviceName);
        device ??= devices.FirstOrDefault(d => rolesOf(d).Contains(Role.Communications));
        return device is not null || predictableOnly ? device : devices.FirstOrDefault();
    }
}
