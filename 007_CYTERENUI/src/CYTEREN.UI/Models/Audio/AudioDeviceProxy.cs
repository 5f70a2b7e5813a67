/*
 * Mirrors an audio device's name, friendly name and roles into change-notifying properties for
 * binding. The constructor copies the current values, then subscribes to the device's change
 * streams through Track, giving each subscription's cleanup to one composite. The device id and
 * meter information are read live from the wrapped device on each access.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using DynamicData.Binding;
using NAudio.CoreAudioApi;
using CYTEREN.Domain.Services.Audio.Models;
using CYTEREN.UI.Helper.Extensions;

namespace CYTEREN.UI.Models.Audio
{
    public class AudioDeviceProxy : AbstractNotifyPropertyChanged, IDisposable
    {
        private bool _disposed;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly AudioDevice _audioDevice;
        private string _name;
        private string _friendlyName;
        private IReadOnlyList<Role> _roles;

        public string Name
        {
            get => _name;
            set => SetAndRaise(ref _name, value);
        }

        public string FriendlyName
        {
            get => _friendlyName;
            set => SetAndRaise(ref _friendlyName, value);
        }

        public IReadOnlyList<Role> Roles
        {
            get => _roles;
            set => SetAndRaise(ref _roles, value);
        }

        public string MmDeviceId => _audioDevice.MmDeviceId;

        public AudioMeterInformation AudioMeterInformation => _audioDevice.AudioMeterInformation;

        public AudioDeviceProxy(AudioDevice audioDevice)
        {
            _audioDevice = audioDevice;
            Name = audioDevice.Name;
            FriendlyName = audioDevice.FriendlyName;
            Roles = audioDevice.Roles;

            // These handlers go through SetAndRaise, which raises PropertyChanged only when the
            // incoming value differs from the stored one.
            audioDevice.NameChanged.Track(name => Name = name, _cleanUp);
            audioDevice.FriendlyNameChanged.Track(friendlyName => FriendlyName = friendlyName, _cleanUp);
            audioDevice.RolesChanged.Track(roles => Roles = roles, _cleanUp);
        }

        /// <summary>
        /// A second call returns at once. The first call disposes the composite, which ends the
        /// tracked updates.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _cleanUp.Dispose();
            _disposed = true;
        }
    }
}
