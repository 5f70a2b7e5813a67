/*
 * A live device list keyed by id, a signal after each reload, and lookup of the underlying device
 * by id.
 */
using System.Reactive;
using CYTEREN.Domain.Services.Audio.Models;
using DynamicData;
using NAudio.CoreAudioApi;

namespace CYTEREN.Domain.Services.Audio;

public interface IAudioDeviceService
{
    IObservable<Unit> DeviceChanged { get; }
    IObservable<IChangeSet<AudioDevice, string>> Connect();
    MMDevice? GetMmDevice(string mmDeviceId);
}
