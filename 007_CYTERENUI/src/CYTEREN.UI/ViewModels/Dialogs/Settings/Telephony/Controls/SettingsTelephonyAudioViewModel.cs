/*
 * This settings section lets the user pick a speaker and a microphone, choose whether to prefer
 * the default communications device, play a test ringtone and watch a live microphone level. Both
 * device lists come from one shared device change stream, which is split by data flow into two
 * sorted, bound collections. On activation, each list is combined with device-change notifications
 * to pick a selection from the saved settings. Choosing a microphone restarts a WASAPI capture,
 * and its DataAvailable events drive the level meter. Saving writes the three values to settings
 * and then pushes them to the SIP and audio player services.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using NAudio.CoreAudioApi;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Services.Audio;
using CYTEREN.Domain.Services.Audio.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.SIP;
using CYTEREN.Domain.Utils;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Audio;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.Utils.Extensions;
using SolvaRia.Utils.Utils;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls;

public class SettingsTelephonyAudioViewModel : SettingsSectionViewModel
{
    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
    /// <summary>
    /// Holds the subscriptions made in the constructor for the whole life of the view model;
    /// Dispose releases them, while activation-scoped subscriptions go to the activation disposable
    /// instead.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = new();

    /// <summary>
    /// Makes the body of Dispose run once even if Dispose is called again.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Evaluated once per process and shared by every instance; when true, the microphone counts as
    /// enabled and capture may start whatever the soft phone setting is.
    /// </summary>
    private static readonly bool IsRunningLocally = RdpUtils.IsRunningLocally();

    private readonly ISipService _sipService;
    private readonly IRingerService _ringerService;
    private readonly IAudioPlayerService _audioPlayerService;
    private readonly IAudioDeviceService _audioDeviceService;
    private readonly IPhoneService _phoneService;
    private readonly ReadOnlyObservableCollection<AudioDeviceProxy> _speakerDevices;
    private readonly ReadOnlyObservableCollection<AudioDeviceProxy> _microphoneDevices;

    /// <summary>
    /// Reactive so that the meter pipeline switches to the events of each new capture, and falls
    /// back to 0 when this is set to null.
    /// </summary>
    [Reactive]
    private WasapiCapture? WasapiCapture { get; set; }

    /// <summary>
    /// Set only in the constructor, and only when the ringer service returns a test ringtone; while
    /// null, the test command does nothing and IsPlayingTestTone stays false.
    /// </summary>
    [Reactive]
    private RingtoneProxy? TestRingtoneProxy { get; set; }

    [Reactive]
    public AudioDeviceProxy? SelectedSpeakerDevice { get; set; }

    [Reactive]
    public AudioDeviceProxy? SelectedMicrophoneDevice { get; set; }

    [Reactive]
    public bool PreferDefaultCommunicationDevice { get; set; }

    [ObservableAsProperty]
    public bool IsPlayingTestTone { get; }

    /// <summary>
    /// The selected device's peak value scaled by 100, so a peak of 0.42 shows as 42; it is 0
    /// whenever no capture exists or sampling throws.
    /// </summary>
    [ObservableAsProperty]
    public float MicrophoneMeterLevel { get; }

    [ObservableAsProperty]
    public bool IsMicrophoneEnabled { get; }

    public ReadOnlyObservableCollection<AudioDeviceProxy> SpeakerDevices => _speakerDevices;

    public ReadOnlyObservableCollection<AudioDeviceProxy> MicrophoneDevices => _microphoneDevices;

    public override SettingsSection SettingsSection => SettingsSection.TelephonyAudio;

    public ReactiveCommand<Unit, Unit> CommandTestSound { get; }

    /// <summary>
    /// Any service left null is resolved through the Splat locator; a supplied scheduler replaces
    /// both the main-thread and task-pool schedulers, so a single test scheduler can drive every
    /// pipeline.
    /// </summary>
    public SettingsTelephonyAudioViewModel(
        ISipService? sipService = null,
        IRingerService? ringerService = null,
        IAudioPlayerService? audioPlayerService = null,
        IAudioDeviceService? audioDeviceService = null,
        IPhoneService? phoneService = null,
        IScheduler? scheduler = null
    )
    {
        _sipService = sipService ?? Locator.Current.GetService<ISipService>()!;
        _ringerService = ringerService ?? Locator.Current.GetService<IRingerService>()!;
        _audioPlayerService = audioPlayerService.EnsureService<IAudioPlayerService>();
        _audioDeviceService = audioDeviceService.EnsureService<IAudioDeviceService>();
        _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>()!;
        Anchor = new AnchorViewModel(
            LocalizationResource.SettingsTelephonyAudio,
            ImageManager.GetImageUri("audio.svg", ImageCategory.Common)
        );

        // Create a proxy for the TestSound ringtone which we can play.
        SetTestRingtoneProxy();

        // Running locally forces the microphone on; otherwise the soft phone flag decides, e.g. a
        // remote session with soft phone off gives false.
        _phoneService
            .UseSoftPhoneChanged.Select(useSoftPhone => IsRunningLocally || useSoftPhone)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.IsMicrophoneEnabled)
            .DisposeWith(_cleanUp);

        // Only a change to true acts; switching back to false keeps the current selections. If no
        // device holds the Communications role, FirstOrDefault returns null and clears that
        // selection.
        this.WhenAnyValue(x => x.PreferDefaultCommunicationDevice)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Where(preferDefaultCommunicationDevice => preferDefaultCommunicationDevice)
            .Subscribe(preferDefaultCommunicationDevice =>
            {
                SelectedSpeakerDevice = _speakerDevices?.FirstOrDefault(device =>
                    device.Roles.Contains(Role.Communications)
                );
                SelectedMicrophoneDevice = _microphoneDevices?.FirstOrDefault(device =>
                    device.Roles.Contains(Role.Communications)
                );
            })
            .DisposeWith(_cleanUp);

        // Null selections are skipped, so clearing the microphone starts no restart; the restart
        // runs on the task-pool scheduler, which keeps device opening off the UI thread.
        this.WhenAnyValue(x => x.SelectedMicrophoneDevice)
            .WhereNotNull()
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(audioDevice => RestartCapture(audioDevice.MmDeviceId))
            .DisposeWith(_cleanUp);

        // Switch drops the IsPlaying subscription of the previous proxy whenever the proxy is
        // replaced, so only the current test ringtone drives IsPlayingTestTone.
        this.WhenAnyValue(x => x.TestRingtoneProxy)
            .Select(ringtoneProxy =>
                ringtoneProxy is null ? Observable.Return(false) : ringtoneProxy.WhenAnyValue(x => x.IsPlaying)
            )
            .Switch()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.IsPlayingTestTone)
            .DisposeWith(_cleanUp);

        // Each DataAvailable event samples the selected device's meter; Catch turns a sampling
        // error into a final 0 for that capture instead of ending the whole property stream.
        this.WhenAnyValue(x => x.WasapiCapture)
            .Select(waveIn =>
                waveIn is null
                    ? Observable.Return(0f)
                    : Observable
                        .FromEventPattern(WasapiCapture!, nameof(WasapiCapture.DataAvailable))
                        .Select(_ => (SelectedMicrophoneDevice?.AudioMeterInformation?.MasterPeakValue * 100) ?? 0)
                        .Catch((Exception _) => Observable.Return(0f))
            )
            .Switch()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.MicrophoneMeterLevel)
            .DisposeWith(_cleanUp);

        // Sets the proxy's playing flag from whichever ringtone the ringer reports, and the
        // IsPlaying pipeline above turns that into IsPlayingTestTone; any other ringtone, or none,
        // yields false.
        _ringerService
            .PlayingRingtoneChanged.Select(ringtone => ringtone == TestRingtoneProxy?.Ringtone)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(isPlaying => TestRingtoneProxy?.Ringtone.SetIsPlaying(isPlaying))
            .DisposeWith(_cleanUp);

        // Replay(1) with RefCount shares one subscription to the device service between the two
        // list pipelines, and the second subscriber still receives the latest change set.
        var audioDevicesObservable = _audioDeviceService.Connect().Replay(1).RefCount();
        // Render devices make up the speaker list. Devices holding any role sort first, then by
        // friendly name, so a role-bearing "Speakers" comes before a role-less "Headset".
        // AutoRefresh re-sorts when Roles changes, and DisposeMany disposes proxies removed from
        // the list.
        audioDevicesObservable
            .Filter(audioDevice => audioDevice.DataFlow == DataFlow.Render)
            .Transform(audioDevice => new AudioDeviceProxy(audioDevice))
            .AutoRefresh(audioDeviceProxy => audioDeviceProxy.Roles)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .SortAndBind(
                out _speakerDevices,
                SortExpressionComparer<AudioDeviceProxy>
                    .Descending(audioDeviceProxy => audioDeviceProxy.Roles.Count > 0)
                    .ThenByAscending(audioDeviceProxy => audioDeviceProxy.FriendlyName)
            )
            .DisposeMany()
            .SubscribeWithErrorLogging(_logger, "Error in audio devices observable pipeline")
            .DisposeWith(_cleanUp);

        // Capture devices make up the microphone list, using the same ordering, refresh and
        // disposal rules as the speaker list.
        audioDevicesObservable
            .Filter(audioDevice => audioDevice.DataFlow == DataFlow.Capture)
            .Transform(audioDevice => new AudioDeviceProxy(audioDevice))
            .AutoRefresh(audioDeviceProxy => audioDeviceProxy.Roles)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .SortAndBind(
                out _microphoneDevices,
                SortExpressionComparer<AudioDeviceProxy>
                    .Descending(audioDeviceProxy => audioDeviceProxy.Roles.Count > 0)
                    .ThenByAscending(audioDeviceProxy => audioDeviceProxy.FriendlyName)
            )
            .DisposeMany()
            .SubscribeWithErrorLogging(_logger, "Error in audio devices observable pipeline")
            .DisposeWith(_cleanUp);

        this.WhenActivated(disposable =>
        {
            // Changes that leave the list empty are skipped. StartWith lets the first selection
            // happen without waiting for a device event, and the 125 ms throttle collapses bursts
            // into one selection based on the saved speaker name, the name and role selectors and
            // the preference flag.
            _speakerDevices
                .ToObservableChangeSet()
                .Where(_ => _speakerDevices.Any())
                .CombineLatest(_audioDeviceService.DeviceChanged.StartWith(Unit.Default))
                .Throttle(
                    TimeSpan.FromMilliseconds(125),
                    scheduler ?? RxApp.TaskpoolScheduler
                ) // Use Throttle to prevent multiple updates in short time possibly caused by multiple events
                .Select(_ =>
                    _speakerDevices.SelectDevice(
                        SettingsManager.Settings.ConfiguredSpeakerDeviceName,
                        audioDeviceProxy => audioDeviceProxy.Name,
                        audioDeviceProxy => audioDeviceProxy.Roles,
                        PreferDefaultCommunicationDevice
                    )
                )
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Subscribe(audioDevice => SelectedSpeakerDevice = audioDevice)
                .DisposeWith(disposable);

            // Mirrors the speaker selection using the saved microphone name; each new selection
            // also restarts capture through the SelectedMicrophoneDevice subscription.
            _microphoneDevices
                .ToObservableChangeSet()
                .Where(_ => _microphoneDevices.Any())
                .CombineLatest(_audioDeviceService.DeviceChanged.StartWith(Unit.Default))
                .Throttle(
                    TimeSpan.FromMilliseconds(125),
                    scheduler ?? RxApp.TaskpoolScheduler
                ) // Use Throttle to prevent multiple updates in short time possibly caused by multiple events
                .Select(_ =>
                    _microphoneDevices.SelectDevice(
                        SettingsManager.Settings.ConfiguredMicrophoneDeviceName,
                        audioDeviceProxy => audioDeviceProxy.Name,
                        audioDeviceProxy => audioDeviceProxy.Roles,
                        PreferDefaultCommunicationDevice
                    )
                )
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Subscribe(audioDevice => SelectedMicrophoneDevice = audioDevice)
                .DisposeWith(disposable);

            // Reloads the preference flag on each activation, discarding unsaved edits; a true
            // value also triggers the communications-role selection above.
            ResetSettings();

            // Opens capture for whichever microphone is selected at this point and ties its
            // disposal to deactivation.
            ActivateCapture(disposable);
        });

        CommandTestSound = ReactiveCommand.CreateFromTask(TestSoundAsync);
    }

    /// <summary>
    /// Compares names rather than proxy instances, so a reselected proxy of the same device counts
    /// as unchanged; a null selection against a null saved name also matches.
    /// </summary>
    public override bool IsChanged()
    {
        if (
            SelectedSpeakerDevice?.Name != SettingsManager.Settings.ConfiguredSpeakerDeviceName
            || SelectedMicrophoneDevice?.Name != SettingsManager.Settings.ConfiguredMicrophoneDeviceName
            || PreferDefaultCommunicationDevice != SettingsManager.Settings.PreferDefaultCommunicationDevice
        )
        {
            return true;
        }

        return base.IsChanged();
    }

    /// <summary>
    /// The three values are written into settings before the base save runs.
    /// </summary>
    public override async Task<bool> SaveAsync()
    {
        SettingsManager.Settings.PreferDefaultCommunicationDevice = PreferDefaultCommunicationDevice;
        SettingsManager.Settings.ConfiguredMicrophoneDeviceName = SelectedMicrophoneDevice?.Name;
        SettingsManager.Settings.ConfiguredSpeakerDeviceName = SelectedSpeakerDevice?.Name;

        return await base.SaveAsync();
    }

    /// <summary>
    /// Reads the values back from settings rather than from the properties, so both services
    /// receive exactly what was stored.
    /// </summary>
    protected override Task DoAfterSave()
    {
        _sipService.SetAudioDevices(
            SettingsManager.Settings.ConfiguredMicrophoneDeviceName,
            SettingsManager.Settings.ConfiguredSpeakerDeviceName,
            SettingsManager.Settings.PreferDefaultCommunicationDevice
        );

        _audioPlayerService.SetAudioDeviceSettings(
            SettingsManager.Settings.ConfiguredSpeakerDeviceName,
            SettingsManager.Settings.PreferDefaultCommunicationDevice
        );

        return base.DoAfterSave();
    }

    private void SetTestRingtoneProxy()
    {
        var ringtone = _ringerService.GetTestRingtone();
        if (ringtone is null)
        {
            return;
        }

        TestRingtoneProxy = new RingtoneProxy(ringtone);
    }

    /// <summary>
    /// Only the flag is restored here; device selections are re-derived by the activation
    /// pipelines.
    /// </summary>
    private void ResetSettings()
    {
        PreferDefaultCommunicationDevice = SettingsManager.Settings.PreferDefaultCommunicationDevice;
    }

    private void ActivateCapture(CompositeDisposable disposable)
    {
        RestartCapture(SelectedMicrophoneDevice?.MmDeviceId);

        Disposable.Create(DisposeCapture).DisposeWith(disposable);
    }

    /// <summary>
    /// The old capture is always disposed first, so the meter drops to 0 even when no new capture
    /// starts. No capture is opened remotely without the soft phone, for an empty id, or for an
    /// unknown device; if starting fails, the error is logged and the partly built capture is
    /// released.
    /// </summary>
    private void RestartCapture(string? mmDeviceId)
    {
        DisposeCapture();

        if (!IsRunningLocally && !_phoneService.UseSoftPhone)
        {
            return;
        }

        if (string.IsNullOrEmpty(mmDeviceId))
        {
            return;
        }

        var mmDevice = _audioDeviceService.GetMmDevice(mmDeviceId);
        if (mmDevice is null)
        {
            return;
        }

        try
        {
            WasapiCapture = new WasapiCapture(mmDevice);
            WasapiCapture.StartRecording();
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            DisposeCapture();
        }
    }

    /// <summary>
    /// Disposal errors are logged and swallowed, and the property is nulled regardless, which
    /// switches the meter stream to 0.
    /// </summary>
    private void DisposeCapture()
    {
        try
        {
            WasapiCapture?.Dispose();
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }

        WasapiCapture = null;
    }

    /// <summary>
    /// Works as a toggle: while the test tone plays, this stops ringing; otherwise it needs a
    /// speaker name and resolves the ringtone's file path through the ringer service before
    /// starting test ringing on that device.
    /// </summary>
    private async Task TestSoundAsync()
    {
        var ringtone = TestRingtoneProxy?.Ringtone;
        if (ringtone is null)
        {
            return;
        }

        if (IsPlayingTestTone)
        {
            await _ringerService.StopRingingAsync();
        }
        else
        {
            var audioDeviceName = SelectedSpeakerDevice?.Name;
            if (string.IsNullOrEmpty(audioDeviceName))
            {
                return;
            }

            var ringingFilePath = _ringerService.GetRingingFilePath(ringtone.FilePath);
            await _ringerService.TryStartTestRingingAsync(ringtone, ringingFilePath, audioDeviceName);
        }
    }

    /// <summary>
    /// Constructor subscriptions are disposed before the proxy and capture, so no pipeline reacts
    /// to their teardown; the base Dispose is called on every invocation.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp.Dispose();
                TestRingtoneProxy?.Dispose();
                DisposeCapture();
                CommandTestSound?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
