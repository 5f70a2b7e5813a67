/*
 * Backs a quick audio popup: it lists speaker and microphone devices from the audio device service
 * and pushes the user's choices to the saved settings, the audio player and the SIP service.
 * Changes coming back from the SIP service are mirrored into the selections, with a guard flag so
 * they are not sent back again. While the popup is open, a WASAPI capture on the selected
 * microphone drives a level meter. A command plays or stops a test ringtone through the ringer
 * service, and the ringer's playing state feeds back into the IsPlayingTestTone property.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Alias;
using DynamicData.Binding;
using NAudio.CoreAudioApi;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.Domain.Services.Audio;
using CYTEREN.Domain.Services.Audio.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.SIP;
using CYTEREN.Domain.Services.SIP.Models;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Audio;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs;
using CYTEREN.UI.ViewModels.Dialogs.Settings;
using CYTEREN.UI.Views.Dialogs.Settings;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels;

public class QuickAudioViewModel : DisposableReactiveObject
{
    private bool _disposed;
    /// <summary>
    /// Set once by the static constructor and shared by all instances; when true, the microphone
    /// counts as enabled even without the soft phone.
    /// </summary>
    private static readonly bool IsRunningLocally;
    private readonly IRingerService _ringerService;
    private readonly IAudioDeviceService _audioDeviceService;
    private readonly IDialogService _dialogService;
    private readonly IPhoneService _phoneService;
    private readonly ReadOnlyObservableCollection<AudioDeviceProxy> _speakerDevices;
    private readonly ReadOnlyObservableCollection<AudioDeviceProxy> _microphoneDevices;
    /// <summary>
    /// True only while ApplySipAudioSettings runs, so the selection subscriptions skip values that
    /// came from the SIP service instead of writing them back to it.
    /// </summary>
    private bool _isApplyingSipAudioSettings;

    [Reactive]
    private WasapiCapture? WasapiCapture { get; set; }

    [Reactive]
    private RingtoneProxy? TestRingtoneProxy { get; set; }

    [Reactive]
    public bool IsPopupOpen { get; set; }

    [Reactive]
    public AudioDeviceProxy? SelectedSpeakerDevice { get; set; }

    [Reactive]
    public AudioDeviceProxy? SelectedMicrophoneDevice { get; set; }

    [Reactive]
    public bool PreferDefaultCommunicationDevice { get; set; }

    /// <summary>
    /// Peak level scaled to percent, e.g. a MasterPeakValue of 0.42 becomes 42; 0 when no capture
    /// runs or reading the meter fails.
    /// </summary>
    [ObservableAsProperty]
    public float MicrophoneMeterLevel { get; } = 0f;

    [ObservableAsProperty]
    public bool IsPlayingTestTone { get; }

    [ObservableAsProperty]
    public bool IsMicrophoneEnabled { get; }

    public ReadOnlyObservableCollection<AudioDeviceProxy> SpeakerDevices => _speakerDevices;
    public ReadOnlyObservableCollection<AudioDeviceProxy> MicrophoneDevices => _microphoneDevices;

    public ReactiveCommand<Unit, Unit> CommandOpenSettingsDialog { get; }
    public ReactiveCommand<Unit, Unit> CommandTestSound { get; }

    static QuickAudioViewModel()
    {
        IsRunningLocally = RdpUtils.IsRunningLocally();
    }

    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
    private readonly CompositeDisposable _cleanUp = new();

    public QuickAudioViewModel(
        ISipService? sipService = null,
        IRingerService? ringerService = null,
        IAudioPlayerService? audioPlayerService = null,
        IAudioDeviceService? audioDeviceService = null,
        IDialogService? dialogService = null,
        IPhoneService? phoneService = null,
        IScheduler? scheduler = null)
    {
        sipService = ValidateUtils.EnsureService(sipService);
        audioPlayerService = ValidateUtils.EnsureService(audioPlayerService);
        _ringerService = ValidateUtils.EnsureService(ringerService);
        _audioDeviceService = ValidateUtils.EnsureService(audioDeviceService);
        _dialogService = ValidateUtils.EnsureService(dialogService);
        // Unlike the other services, this one falls back to the Splat locator directly.
        _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();

        SetTestRingtoneProxy();

        // The microphone is enabled when running locally or when the soft phone is in use; the
        // result is set on the UI thread.
        _phoneService.UseSoftPhoneChanged
            .Select(useSoftPhone => IsRunningLocally || useSoftPhone)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.IsMicrophoneEnabled)
            .DisposeWith(_cleanUp);

        // The guard check comes before ObserveOn, so it runs synchronously when the property is
        // set and still sees the flag raised by ApplySipAudioSettings.
        this.WhenAnyValue(x => x.SelectedSpeakerDevice)
            .WhereNotNull()
            .Where(_ => !_isApplyingSipAudioSettings)
            .Select(audioDevice => audioDevice.Name)
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(deviceName =>
            {
                SettingsManager.Settings.ConfiguredSpeakerDeviceName = deviceName;
                audioPlayerService.SetAudioDeviceSettings(deviceName, PreferDefaultCommunicationDevice);
                sipService.SetPlaybackDevice(deviceName);
            })
            .DisposeWith(_cleanUp);

        this.WhenAnyValue(x => x.SelectedMicrophoneDevice)
            .WhereNotNull()
            .Where(_ => !_isApplyingSipAudioSettings)
            .Select(audioDevice => audioDevice.Name)
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(deviceName =>
            {
                SettingsManager.Settings.ConfiguredMicrophoneDeviceName = deviceName;
                sipService.SetCaptureDevice(deviceName);
            })
            .DisposeWith(_cleanUp);

        // Swaps the meter's capture device only while the popup is open; when it is closed,
        // ToggleRecording starts capture on the next open.
        this.WhenAnyValue(x => x.SelectedMicrophoneDevice)
            .WhereNotNull()
            .Where(audioDevice => IsPopupOpen)
            .Select(audioDevice => audioDevice.MmDeviceId)
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(RestartCapture)
            .DisposeWith(_cleanUp);

        // WhenAnyValue emits the current value on subscribe; Skip(1) keeps that initial value from
        // being written to settings and services.
        this.WhenAnyValue(x => x.PreferDefaultCommunicationDevice)
            .Skip(1) // skip first value, first is set from sip service
            .Where(_ => !_isApplyingSipAudioSettings)
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(preferDefaultCommunicationDevice =>
            {
                SettingsManager.Settings.PreferDefaultCommunicationDevice = preferDefaultCommunicationDevice;
                audioPlayerService.SetAudioDeviceSettings(string.Empty, preferDefaultCommunicationDevice);
                sipService.SetPreferDefaultCommunicationDevice(preferDefaultCommunicationDevice);
            })
            .DisposeWith(_cleanUp);

        // Switch follows IsPlaying of whichever proxy is current, and yields false when no test
        // ringtone exists.
        this.WhenAnyValue(x => x.TestRingtoneProxy)
            .Select(ringtoneProxy => ringtoneProxy is null
                ? Observable.Return(false)
                : ringtoneProxy.WhenAnyValue(x => x.IsPlaying))
            .Switch()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.IsPlayingTestTone)
            .DisposeWith(_cleanUp);

        // Each captured buffer only triggers a read of the selected device's meter; the buffer
        // data itself is not used. On an error the inner stream emits 0 and ends, so the meter
        // stays at 0 until the capture changes.
        this.WhenAnyValue(x => x.WasapiCapture)
            .Select(waveIn => waveIn is null
                ? Observable.Return(0f)
                : Observable.FromEventPattern(WasapiCapture, nameof(WasapiCapture.DataAvailable))
                    .Select(_ => SelectedMicrophoneDevice?.AudioMeterInformation?.MasterPeakValue * 100 ??
                                 0)
                    .Catch(Observable.Return(0f)))
            .Switch()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.MicrophoneMeterLevel)
            .DisposeWith(_cleanUp);

        // Opening the popup starts capture and closing it stops capture.
        this.WhenAnyValue(w => w.IsPopupOpen)
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(ToggleRecording);

        // Marks the test ringtone as playing exactly when it is the one the ringer service
        // reports, which drives IsPlayingTestTone through the pipeline above.
        _ringerService.PlayingRingtoneChanged
            .Select(ringtone => ringtone == TestRingtoneProxy?.Ringtone)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(isPlaying => TestRingtoneProxy?.Ringtone.SetIsPlaying(isPlaying))
            .DisposeWith(_cleanUp);

        // Replay(1).RefCount lets the speaker and microphone pipelines share one upstream
        // connection, with the latest change set replayed to the second subscriber.
        IObservable<IChangeSet<AudioDevice, string>> devices = _audioDeviceService.Connect()
            .Replay(1)
            .RefCount();

        // Render devices become speakers. Devices with any role sort first, then by friendly name,
        // so a device with a role comes before an unassigned one named "A Speaker". DisposeMany
        // disposes proxies that are removed.
        devices
            .Filter(audioDevice => audioDevice.DataFlow == DataFlow.Render)
            .Transform(audioDevice => new AudioDeviceProxy(audioDevice))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .SortAndBind(out _speakerDevices,
                SortExpressionComparer<AudioDeviceProxy>
                    .Descending(audioDeviceProxy => audioDeviceProxy.Roles.Count > 0)
                    .ThenByAscending(audioDeviceProxy => audioDeviceProxy.FriendlyName))
            .DisposeMany()
            .SubscribeWithErrorLogging(_logger, "Error in audio devices observable pipeline")
            .DisposeWith(_cleanUp);

        // Same pipeline for capture devices, which become the microphone list.
        devices
            .Filter(audioDevice => audioDevice.DataFlow == DataFlow.Capture)
            .Transform(audioDevice => new AudioDeviceProxy(audioDevice))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .SortAndBind(out _microphoneDevices,
                SortExpressionComparer<AudioDeviceProxy>
                    .Descending(audioDeviceProxy => audioDeviceProxy.Roles.Count > 0)
                    .ThenByAscending(audioDeviceProxy => audioDeviceProxy.FriendlyName))
            .DisposeMany()
            .SubscribeWithErrorLogging(_logger, "Error in audio devices observable pipeline")
            .DisposeWith(_cleanUp);

        // A burst of settings changes collapses into the last one once 125 ms pass without a new
        // change, and it is then applied on the UI thread.
        sipService.SipAudioSettingsChanged
            .Throttle(TimeSpan.FromMilliseconds(125), scheduler ?? RxApp.TaskpoolScheduler)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(ApplySipAudioSettings)
            .DisposeWith(_cleanUp);

        CommandOpenSettingsDialog = ReactiveCommand.Create(OpenSettingsDialog);
        CommandTestSound = ReactiveCommand.CreateFromTask(TestSoundAsync);

        // Closes the popup after the settings dialog is shown.
        CommandOpenSettingsDialog.Subscribe(_ => { IsPopupOpen = false; })
            .DisposeWith(_cleanUp);
    }

    /// <summary>
    /// If the ringer service has no test ringtone, the proxy stays null, which makes TestSoundAsync
    /// do nothing and keeps IsPlayingTestTone false.
    /// </summary>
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
    /// Capture runs only while the popup is open and the same local-or-soft-phone condition as
    /// IsMicrophoneEnabled holds; errors are logged rather than thrown into the subscription.
    /// </summary>
    private void ToggleRecording(bool isPopupOpen)
    {
        try
        {
            if (!isPopupOpen || (!IsRunningLocally && !_phoneService.UseSoftPhone))
            {
                DisposeCapture();
            }
            else
            {
                RestartCapture(SelectedMicrophoneDevice?.MmDeviceId);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to toggle recording");
        }
    }

    /// <summary>
    /// Always disposes the previous capture first, so at most one capture exists. An empty id or an
    /// unknown device leaves the capture null and the meter at 0.
    /// </summary>
    private void RestartCapture(string? mmDeviceId)
    {
        DisposeCapture();

        if (string.IsNullOrEmpty(mmDeviceId))
        {
            return;
        }

        var mDevice = _audioDeviceService.GetMmDevice(mmDeviceId);
        if (mDevice is null)
        {
            return;
        }

        try
        {
            WasapiCapture = new WasapiCapture(mDevice);
            WasapiCapture.StartRecording();
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            // A capture that failed to start is disposed and cleared, so the meter does not attach
            // to it.
            DisposeCapture();
        }
    }

    /// <summary>
    /// Dispose errors are only logged; the property is cleared in every case, which switches the
    /// meter back to 0.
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
    /// Selects matching proxies from the bound lists and assigns them only when they differ, so
    /// unchanged values raise no notifications. The flag is reset in finally even if selection
    /// throws.
    /// </summary>
    private void ApplySipAudioSettings(SipAudioSettings sipAudioSettings)
    {
        _isApplyingSipAudioSettings = true;
        try
        {
            var speakerDevice = AudioDeviceHelper.SelectDevice(_speakerDevices,
                sipAudioSettings.SpeakerDeviceName,
                audioDeviceProxy => audioDeviceProxy.Name,
                audioDeviceProxy => audioDeviceProxy.Roles, false);

            // A null result keeps the current selection instead of clearing it.
            if (speakerDevice is not null && speakerDevice != SelectedSpeakerDevice)
            {
                SelectedSpeakerDevice = speakerDevice;
            }

            var microphoneDevice = AudioDeviceHelper.SelectDevice(_microphoneDevices,
                sipAudioSettings.MicrophoneDeviceName,
                audioDeviceProxy => audioDeviceProxy.Name,
                audioDeviceProxy => audioDeviceProxy.Roles, false);

            if (microphoneDevice is not null && microphoneDevice != SelectedMicrophoneDevice)
            {
                SelectedMicrophoneDevice = microphoneDevice;
            }

            // change this properties last, changing of devices triggers events which set this property again
            if (sipAudioSettings.PreferDefaultCommunicationDevice != PreferDefaultCommunicationDevice)
            {
                PreferDefaultCommunicationDevice = sipAudioSettings.PreferDefaultCommunicationDevice;
            }
        }
        finally
        {
            _isApplyingSipAudioSettings = false;
        }
    }

    /// <summary>
    /// Opens the settings dialog directly on the telephony audio section.
    /// </summary>
    private void OpenSettingsDialog()
    {
        var settingsDialogViewModel = new SettingsViewModel(SettingsCategory.Telephony, SettingsSection.TelephonyAudio);
        _dialogService.Show(settingsDialogViewModel, nameof(SettingsViewModel));
    }

    /// <summary>
    /// Works as a toggle: a second press while the tone plays stops ringing. Otherwise it needs a
    /// selected speaker name and a resolvable file path, and returns silently when either is
    /// missing.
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
            return;
        }

        var speakerDeviceName = SelectedSpeakerDevice?.Name;
        if (string.IsNullOrEmpty(speakerDeviceName))
        {
            return;
        }

        // The proxy was non-null when the ringtone was read above.
        var filePath = _ringerService.GetRingingFilePath(TestRingtoneProxy!.FilePath);
        if (string.IsNullOrEmpty(filePath))
        {
            return;
        }

        await _ringerService.TryStartTestRingingAsync(ringtone, filePath, speakerDeviceName);
    }

    /// <summary>
    /// Subscriptions are disposed before the ringtone proxy and capture, so no pipeline reacts to
    /// them during teardown; _disposed makes repeated calls skip the cleanup.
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
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
