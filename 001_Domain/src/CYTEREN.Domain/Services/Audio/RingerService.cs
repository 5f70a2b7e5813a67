using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.UserState;
using CYTEREN.Domain.Services.Audio.Models;
using CYTEREN.Domain.Services.Events.Interfaces;
using DynamicData;
using NAudio.Wave;
using NLog;
using Splat;

namespace CYTEREN.Domain.Services.Audio;

/// <summary>
/// Rings while a call rings at the own phone (the phone service's audio state): the internal or the external
/// ringtone, on the chosen ringing device; also plays a ringtone to try it. Keeps the list of ringtones: the ones
/// that come with the program and the user's own. Where no sound device can be opened (e.g. on Linux) the ringtone
/// still counts as playing while the call rings, only nothing is heard.
/// </summary>
public class RingerService : IRingerService, IEventReceiver
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>The ringtones that come with the program, in its Sounds folder.</summary>
    private static readonly string[] ProgramRingtoneFiles = ["Ringing.wav"];

    private readonly SourceCache<Ringtone, string> _ringtones = new(ringtone => ringtone.FilePath);
    private readonly BehaviorSubject<Ringtone?> _playingRingtoneChanged = new(null);
    private readonly object _playerLock = new();
    private readonly bool _isHeadlessClient;
    private IEventService? _eventService;
    private bool _isRegistered;
    private string? _ringingDeviceName;
    private string? _ringingInternalFileName;
    private string? _ringingExternalFileName;
    private WaveOutEvent? _player;
    private WaveStream? _sound;
    private bool _isRinging;

    public List<EventTypeFilter> EventTypeFilters { get; } = [EventTypeFilter.AudioEvents, EventTypeFilter.ConnectionEvents];

    public List<EventType> EventTypes { get; } = [EventType.AudioStateEvent, EventType.UciConnectionStateEvent];

    public IObservable<Ringtone?> PlayingRingtoneChanged => _playingRingtoneChanged.AsObservable();

    public bool UseRinging { get; set; }

    public string? RingingInternalFileName
    {
        get => _ringingInternalFileName;
        set
        {
            _ringingInternalFileName = value;
            _ringtones.Items.ToList().ForEach(ringtone => ringtone.SetIsInternal(ringtone.FilePath == value));
        }
    }

    public string? RingingExternalFileName
    {
        get => _ringingExternalFileName;
        set
        {
            _ringingExternalFileName = value;
            _ringtones.Items.ToList().ForEach(ringtone => ringtone.SetIsExternal(ringtone.FilePath == value));
        }
    }

    /// <param name="eventService">The event service; taken from the resolver when it is registered later.</param>
    /// <param name="isHeadlessClient">A client without user never rings.</param>
    public RingerService(IEventService? eventService = null, bool isHeadlessClient = false)
    {
        _isHeadlessClient = isHeadlessClient;
        _eventService = eventService;
        _ringtones.AddOrUpdate(ProgramRingtoneFiles.Select(fileName => new Ringtone(fileName, false)));
        TryRegister();
    }

    public IObservable<IChangeSet<Ringtone, string>> ConnectRingtones() => _ringtones.Connect();

    public void AddRingtone(string selectedPath)
    {
        if (_ringtones.Lookup(selectedPath).HasValue)
        {
            return;
        }

        var ringtone = new Ringtone(selectedPath, true);
        ringtone.SetIsInternal(selectedPath == RingingInternalFileName);
        ringtone.SetIsExternal(selectedPath == RingingExternalFileName);
        _ringtones.AddOrUpdate(ringtone);
    }

    public void RemoveRingtone(Ringtone ringtone)
    {
        if (ringtone.IsCustom)
        {
            _ringtones.Remove(ringtone);
        }
    }

    /// <summary>The full path of a ringtone: the user's own file as it is, the program's in its Sounds folder.</summary>
    public string GetRingingFilePath(string filePath)
    {
        return Path.IsPathRooted(filePath) ? filePath : Path.Combine(AppContext.BaseDirectory, "Sounds", filePath);
    }

    /// <summary>The ringtone to try the speaker with: the internal ringtone, else the program's first.</summary>
    public Ringtone GetTestRingtone()
    {
        return FindRingtone(RingingInternalFileName);
    }

    public void SetRingingDevice(string configuredRingtoneDeviceName)
    {
        _ringingDeviceName = configuredRingtoneDeviceName;
        TryRegister();
    }

    public Task StopRingingAsync()
    {
        Stop();
        return Task.CompletedTask;
    }

    public Task TryStartTestRingingAsync(Ringtone ringtone, string filePath, string speakerDeviceName)
    {
        Play(ringtone, filePath, speakerDeviceName, false);
        return Task.CompletedTask;
    }

    public Task OnEventReceived(EventBase eventBase)
    {
        switch (eventBase)
        {
            case AudioStateEvent { PhoneAudioState: PhoneAudioState.Ringing } audioStateEvent:
                StartRinging(audioStateEvent.IsInternalCall);
                break;
            case AudioStateEvent:
                StopRinging();
                break;
            case UciConnectionStateEvent { UciConnected: false }:
                StopRinging();
                break;
        }

        return Task.CompletedTask;
    }

    public void CleanUpData(bool userChanged)
    {
        StopRinging();
    }

    /// <summary>Joins the event service once it is registered (it may come after this service).</summary>
    private void TryRegister()
    {
        if (_isRegistered || _isHeadlessClient)
        {
            return;
        }

        _eventService ??= Locator.Current.GetService<IEventService>();
        if (_eventService == null)
        {
            return;
        }

        _isRegistered = true;
        _eventService.Register(this);
    }

    private Ringtone FindRingtone(string? filePath)
    {
        var ringtone = string.IsNullOrEmpty(filePath) ? default : _ringtones.Lookup(filePath);
        return ringtone.HasValue ? ringtone.Value : _ringtones.Lookup(ProgramRingtoneFiles[0]).Value;
    }

    private void StartRinging(bool isInternalCall)
    {
        if (!UseRinging || _isRinging)
        {
            return;
        }

        var ringtone = FindRingtone(isInternalCall ? RingingInternalFileName : RingingExternalFileName);
        Play(ringtone, GetRingingFilePath(ringtone.FilePath), _ringingDeviceName, true);
    }

    private void StopRinging()
    {
        if (_isRinging)
        {
            Stop();
        }
    }

    /// <summary>Plays the ringtone's file on the device, over and over while a call rings, else once.</summary>
    private void Play(Ringtone ringtone, string filePath, string? deviceName, bool isRinging)
    {
        lock (_playerLock)
        {
            ClosePlayer();
            _isRinging = isRinging;
            _playingRingtoneChanged.OnNext(ringtone);
            try
            {
                _player = AudioDeviceHelper.OpenPlayer(filePath, deviceName, out var sound);
                _sound = sound;
                _player.PlaybackStopped += OnPlaybackStopped;
                _player.Play();
            }
            catch (Exception exception)
            {
                Logger.Warn($"Ringtone {filePath} on {deviceName} not played: {exception.Message}");
                ClosePlayer();
                if (!isRinging)
                {
                    _playingRingtoneChanged.OnNext(null);
                }
            }
        }
    }

    private void OnPlaybackStopped(object? sender, StoppedEventArgs e)
    {
        lock (_playerLock)
        {
            if (sender != _player)
            {
                return;
            }

            if (_isRinging && _sound != null)
            {
                _sound.Position = 0;
                _player!.Play();
                return;
            }

            ClosePlayer();
            _playingRingtoneChanged.OnNext(null);
        }
    }

    private void Stop()
    {
        lock (_playerLock)
        {
            _isRinging = false;
            ClosePlayer();
            _playingRingtoneChanged.OnNext(null);
        }
    }

    private void ClosePlayer()
    {
        var player = _player;
        _player = null;
        player?.Dispose();
        _sound?.Dispose();
        _sound = null;
    }
}
