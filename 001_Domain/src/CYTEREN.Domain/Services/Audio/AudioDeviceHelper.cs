using System.IO;
using System.Runtime.InteropServices;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace CYTEREN.Domain.Services.Audio;

public static class AudioDeviceHelper
{
    /// <summary>
    /// The device to use: the configured one (by name) if present, else the default communication device, else the default
    /// console device, else the first. <paramref name="predictableOnly"/> takes the default communication device (as far as
    /// there is one), whatever is configured. Null if there are no devices.
    /// </summary>
    public static T? SelectDevice<T>(this IEnumerable<T> devices, string? deviceName, Func<T, string> nameOf,
        Func<T, IEnumerable<Role>> rolesOf, bool predictableOnly) where T : class
    {
        var deviceList = devices.ToList();
        var communicationDevice = deviceList.FirstOrDefault(device => rolesOf(device)?.Contains(Role.Communications) == true);
        if (predictableOnly && communicationDevice is not null)
        {
            return communicationDevice;
        }

        return deviceList.FirstOrDefault(device => !string.IsNullOrEmpty(deviceName) && nameOf(device) == deviceName)
               ?? communicationDevice
               ?? deviceList.FirstOrDefault(device => rolesOf(device)?.Contains(Role.Console) == true)
               ?? deviceList.FirstOrDefault();
    }

    /// <summary>
    /// A player for the sound file on the output device of that name (the system's default device when no device
    /// of that name is plugged in). Needs the Windows sound system: throws where there is none (e.g. on Linux).
    /// </summary>
    internal static WaveOutEvent OpenPlayer(string filePath, string? deviceName, out WaveStream sound)
    {
        sound = Path.GetExtension(filePath).Equals(".mp3", StringComparison.OrdinalIgnoreCase)
            ? new Mp3FileReaderBase(filePath, waveFormat => new AcmMp3FrameDecompressor(waveFormat))
            : new WaveFileReader(filePath);
        var player = new WaveOutEvent { DeviceNumber = WaveOutDeviceNumber(deviceName) };
        player.Init(sound);
        return player;
    }

    /// <summary>The wave output device of that name (the system cuts the names to 31 characters); -1 = the default.</summary>
    private static int WaveOutDeviceNumber(string? deviceName)
    {
        for (var deviceNumber = 0; !string.IsNullOrEmpty(deviceName) && deviceNumber < WaveInterop.waveOutGetNumDevs(); deviceNumber++)
        {
            WaveInterop.waveOutGetDevCaps((IntPtr)deviceNumber, out var capabilities, Marshal.SizeOf<WaveOutCapabilities>());
            var productName = capabilities.ProductName;
            if (!string.IsNullOrEmpty(productName) && deviceName.StartsWith(productName, StringComparison.Ordinal))
            {
                return deviceNumber;
            }
        }

        return -1;
    }
}
