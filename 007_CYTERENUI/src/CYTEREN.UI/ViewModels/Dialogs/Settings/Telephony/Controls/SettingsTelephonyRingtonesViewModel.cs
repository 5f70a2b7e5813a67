/*
 * Configures ringing: it binds output audio devices and ringtones from the services into UI
 * collections, and keeps the pending choices of speaker, internal and external ringtone file and
 * whether ringing is used. These choices stay in fields and properties until SaveAsync writes them
 * to SettingsManager.Settings. DoAfterSave then pushes the saved values into the ringer service.
 * Adding and removing ringtones go straight to the ringer service, and its ringtone stream updates
 * the bound list. Each activation reloads the stored values and re-selects the speaker.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Services.Audio;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Audio;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls
{
    public class SettingsTelephonyRingtonesViewModel : SettingsSectionViewModel
    {
        private bool _disposed;
        private readonly IRingerService _ringerService;
        private readonly IDialogService _dialogService;
        private readonly ReadOnlyObservableCollection<AudioDeviceProxy> _speakerDevices;
        private readonly ReadOnlyObservableCollection<RingtoneProxy> _ringtones;
        /// <summary>
        /// The pending internal and external ringtone paths, reloaded from settings by
        /// ResetSettings on each activation; they have no effect on ringing until a save.
        /// </summary>
        private string? _internalRingtoneFile;
        private string? _externalRingtoneFile;

        public override SettingsSection SettingsSection => SettingsSection.TelephonyRingtones;

        [Reactive]
        public AudioDeviceProxy? SelectedSpeakerDevice { get; set; }

        [Reactive]
        public bool UseRinging { get; set; }

        public ReadOnlyObservableCollection<AudioDeviceProxy> SpeakerDevices => _speakerDevices;
        public ReadOnlyObservableCollection<RingtoneProxy> Ringtones => _ringtones;

        public ReactiveCommand<Unit, Unit> AddRingtoneCommand { get; }
        public ReactiveCommand<RingtoneProxy, Unit> SetInternalRingtoneCommand { get; }
        public ReactiveCommand<RingtoneProxy, Unit> SetExternalRingtoneCommand { get; }
        public ReactiveCommand<RingtoneProxy, Unit> RemoveRingtoneCommand { get; }
        public ReactiveCommand<RingtoneProxy, Unit> PlayRingtoneCommand { get; }
        public ReactiveCommand<Unit, Unit> StopRingtoneCommand { get; }

        private readonly NLog.Logger _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
        private readonly CompositeDisposable _cleanUp = [];

        public SettingsTelephonyRingtonesViewModel(
            IRingerService? ringerService = null,
            IAudioDeviceService? audioDeviceService = null,
            IDialogService? dialogService = null,
            IScheduler? scheduler = null)
        {
            // Any service not passed in is resolved from Splat's locator; audioDeviceService is
            // needed only inside the constructor and the activation block, so it is not kept in a
            // field.
            audioDeviceService ??= Splat.Locator.Current.GetService<IAudioDeviceService>();

            _ringerService = ringerService ?? Splat.Locator.Current.GetService<IRingerService>();
            _dialogService = dialogService ?? Splat.Locator.Current.GetService<IDialogService>();

            Anchor = new AnchorViewModel(
                LocalizationResource.SettingsTelephonyRingtones,
                ImageManager.GetImageUri("ringtone.svg", ImageCategory.Settings));

            // Only render (output) devices are kept. Descending on a bool puts true first, so
            // devices with at least one role come before those with none, then by friendly name.
            // DisposeMany disposes proxies when they leave the list.
            audioDeviceService.Connect()
                .Filter(audioDevice => audioDevice.DataFlow == NAudio.CoreAudioApi.DataFlow.Render)
                .Transform(audioDevice => new AudioDeviceProxy(audioDevice))
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .SortAndBind(
                    out _speakerDevices,
                    SortExpressionComparer<AudioDeviceProxy>
                        .Descending(audioDeviceProxy => audioDeviceProxy.Roles.Count > 0)
                        .ThenByAscending(audioDeviceProxy => audioDeviceProxy.FriendlyName)
                ).DisposeMany()
                .SubscribeWithErrorLogging(_logger, "Error in audio devices observable pipeline")
                .DisposeWith(_cleanUp);

            // No sort is applied here, so ringtones keep the order the service emits them in;
            // IsChanged and SaveAsync depend on that order for the custom files.
            _ringerService.ConnectRingtones()
                .Transform(ringtone => new RingtoneProxy(ringtone))
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Bind(out _ringtones)
                .DisposeMany()
                .SubscribeWithErrorLogging(_logger, "Error in ring tones observable pipeline")
                .DisposeWith(_cleanUp);

            // Every emission first clears the playing flag on all ringtones, then sets it only on
            // the proxy whose Ringtone is the same instance as the emitted one. If no proxy
            // matches, every flag stays cleared.
            _ringerService.PlayingRingtoneChanged
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Do(_ =>
                {
                    foreach (RingtoneProxy ringtone in _ringtones)
                    {
                        ringtone.Ringtone.SetIsPlaying(false);
                    }
                })
                .Select(ringtone => _ringtones.FirstOrDefault(ringtoneProxy => ReferenceEquals(ringtoneProxy.Ringtone, ringtone)))
                .WhereNotNull()
                .Subscribe(ringtone => ringtone.Ringtone.SetIsPlaying(true))
                .DisposeWith(_cleanUp);

            this.WhenActivated(disposable =>
            {
                // Re-selects the speaker whenever the non-empty device list changes or the service
                // reports a device change. CombineLatest waits until both sources have emitted,
                // and StartWith lets the first selection happen without a device change. The 125
                // ms throttle turns a burst of changes into one selection, preferring the
                // configured device name.
                _speakerDevices.ToObservableChangeSet()
                    .Where(_ => _speakerDevices.Any())
                    .CombineLatest(audioDeviceService.DeviceChanged.StartWith(Unit.Default))
                    .Throttle(TimeSpan.FromMilliseconds(125), scheduler ?? RxApp.TaskpoolScheduler)
                    .Select(_ => AudioDeviceHelper
                        .SelectDevice(_speakerDevices, SettingsManager.Settings.ConfiguredRingtoneDeviceName,
                            audioDeviceProxy => audioDeviceProxy.Name, audioDeviceProxy => audioDeviceProxy.Roles, predictableOnly: false))
                    .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                    .Subscribe(audioDevice => SelectedSpeakerDevice = audioDevice)
                    .DisposeWith(disposable);

                // Runs on every activation, so unsaved ringtone choices and UseRinging revert to
                // the stored settings whenever the view is shown again.
                ResetSettings();
            });

            AddRingtoneCommand = ReactiveCommand.Create(AddRingtones);
            SetInternalRingtoneCommand = ReactiveCommand.Create<RingtoneProxy>(SetInternalRingtone);
            SetExternalRingtoneCommand = ReactiveCommand.Create<RingtoneProxy>(SetExternalRingtone);
            RemoveRingtoneCommand = ReactiveCommand.Create<RingtoneProxy>(RemoveRingtone);
            PlayRingtoneCommand = ReactiveCommand.CreateFromTask<RingtoneProxy>(StartRingingAsync);
            StopRingtoneCommand = ReactiveCommand.CreateFromTask(_ => _ringerService?.StopRingingAsync());
        }

        /// <summary>
        /// Returns true at the first difference. Custom ringtone paths are compared in order, so
        /// stored [a, b] against listed custom [b, a] counts as changed even though the set is the
        /// same.
        /// </summary>
        public override bool IsChanged()
        {
            if (SelectedSpeakerDevice?.Name != SettingsManager.Settings.ConfiguredRingtoneDeviceName)
            {
                return true;
            }

            if (!Ringtones.Where(ringtone => ringtone.IsCustom).Select(ringtone => ringtone.FilePath).SequenceEqual(SettingsManager.Settings.RingtoneFiles))
            {
                return true;
            }

            if (!string.Equals(_internalRingtoneFile, SettingsManager.Settings.InternalRingtoneFile))
            {
                return true;
            }

            if (!string.Equals(_externalRingtoneFile, SettingsManager.Settings.ExternalRingtoneFile))
            {
                return true;
            }

            if (!(UseRinging == SettingsManager.Settings.UseRinging))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only custom ringtones are stored as files; the built-in ones come from the ringer
        /// service itself.
        /// </summary>
        public override async Task<bool> SaveAsync()
        {
            SettingsManager.Settings.ConfiguredRingtoneDeviceName = SelectedSpeakerDevice?.Name;
            SettingsManager.Settings.InternalRingtoneFile = _internalRingtoneFile;
            SettingsManager.Settings.ExternalRingtoneFile = _externalRingtoneFile;
            SettingsManager.Settings.UseRinging = UseRinging;
            SettingsManager.Settings.RingtoneFiles = Ringtones.Where(ringtone => ringtone.IsCustom).Select(ringtone => ringtone.FilePath).ToList();

            return await base.SaveAsync();
        }

        /// <summary>
        /// Applies the values just saved to the running ringer service. The device name is read
        /// back from settings, so SaveAsync must have run first.
        /// </summary>
        protected override Task DoAfterSave()
        {
            _ringerService.SetRingingDevice(SettingsManager.Settings.ConfiguredRingtoneDeviceName);
            _ringerService.RingingInternalFileName = _internalRingtoneFile;
            _ringerService.RingingExternalFileName = _externalRingtoneFile;
            _ringerService.UseRinging = UseRinging;

            return base.DoAfterSave();
        }

        private void ResetSettings()
        {
            _internalRingtoneFile = SettingsManager.Settings.InternalRingtoneFile;
            _externalRingtoneFile = SettingsManager.Settings.ExternalRingtoneFile;
            UseRinging = SettingsManager.Settings.UseRinging;
        }

        /// <summary>
        /// A cancelled dialog, which returns null or empty, adds nothing. A new ringtone reaches
        /// Ringtones through the ConnectRingtones pipeline, not through this method.
        /// </summary>
        private void AddRingtones()
        {
            string? selectedPath = _dialogService.GetFilePathDialog(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "WAV(*.wav)|*.wav|MP3(*.mp3)|*.mp3");
            if (string.IsNullOrEmpty(selectedPath))
            {
                return;
            }

            _ringerService.AddRingtone(selectedPath);
        }

        /// <summary>
        /// Only records the path. The ringer service gets it in DoAfterSave.
        /// </summary>
        private void SetInternalRingtone(RingtoneProxy ringtone)
        {
            _internalRingtoneFile = ringtone.FilePath;
        }

        private void SetExternalRingtone(RingtoneProxy ringtone)
        {
            _externalRingtoneFile = ringtone.FilePath;
        }

        /// <summary>
        /// Removal takes effect in the service at once rather than at save, and IsChanged then sees
        /// the custom list differ from settings.
        /// </summary>
        private void RemoveRingtone(RingtoneProxy ringtone)
        {
            _ringerService.RemoveRingtone(ringtone.Ringtone);
        }

        /// <summary>
        /// With no speaker selected the test silently does nothing. Otherwise the service resolves
        /// the stored path into a playable file path and rings on the selected device by name.
        /// </summary>
        private async Task StartRingingAsync(RingtoneProxy ringtone)
        {
            if (SelectedSpeakerDevice == null)
            {
                return;
            }

            string ringtoneFilePath = _ringerService.GetRingingFilePath(ringtone.Ringtone.FilePath);
            await _ringerService.TryStartTestRingingAsync(ringtone.Ringtone, ringtoneFilePath, SelectedSpeakerDevice.Name);
        }

        /// <summary>
        /// The _disposed guard makes later calls skip this class's cleanup, but base.Dispose is
        /// still called each time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _cleanUp.Dispose();

                    AddRingtoneCommand?.Dispose();
                    SetInternalRingtoneCommand?.Dispose();
                    SetExternalRingtoneCommand?.Dispose();
                    RemoveRingtoneCommand?.Dispose();
                    PlayRingtoneCommand?.Dispose();
                    StopRingtoneCommand?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
