/*
 * Drives playback of one voicemail or recorded call for a view, loads the audio on demand and
 * copies the player's status into bindable properties. When play has to start a fresh load, the
 * owning object supplies the file id and folder through TryGetAudioFileInfo. The stored id is the
 * key passed to the shared player and the filter on its status stream, so only updates for that
 * file reach the properties. Play first tries to resume, then resolves the file, downloads it
 * through the record or voicemail service, moves an unarchived voicemail to Active and starts
 * playback. Pause and seek go straight to the player service.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.UI.Models;
using CYTEREN.Domain.Services.Audio;
using CYTEREN.Domain.Services.AudioRecord;
using CYTEREN.Domain.Services.Voicemail;
using CYTEREN.Domain.Services.Voicemail.Models;
using SolvaRia.Utils.Utils;
namespace CYTEREN.UI.ViewModels.Controls;

public class AudioPlayerViewModel : DisposableReactiveObject
{
    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();

    private readonly IRequireAudioPlayerViewModel _requireAudioPlayerViewModel;
    private readonly IVoicemailService? _voicemailService;
    private readonly IOneHubVoicemailService _oneHubVoicemailService;
    private readonly IOneHubAudioRecordService _oneHubAudioRecordService;
    private readonly IAudioPlayerService _audioPlayerService;

    private bool _disposed;
    private readonly IDisposable _audioStreamSubscribe;

    /// <summary>
    /// Fixed at construction from the owner; it selects the record download path and turns off
    /// every folder move.
    /// </summary>
    private readonly bool _isRecordedCall;

    /// <summary>
    /// Stays unset until TryUpdateAudioFileInfoAsync succeeds.
    /// </summary>
    private string? _audioFileId;
    private OneHubVoicemailFolder? _currentVoicemailFolder;

    [Reactive] public bool IsLoadingAudioFile { get; set; }
    [Reactive] public bool IsPlaying { get; set;}
    [Reactive] public double TotalTime { get; set; }
    [Reactive] public double CurrentTime { get; set; }
    [Reactive] public TimeSpan RemainingTime { get; set; }

    public ReactiveCommand<Unit, Unit> CommandPlay { get; }
    public ReactiveCommand<Unit, Unit> CommandPause { get; }
    public ReactiveCommand<double, Unit> CommandChangeVoiceTimePosition { get; }

    public AudioPlayerViewModel(IRequireAudioPlayerViewModel requireAudioPlayerViewModel, IVoicemailService? voicemailService = null,
        IOneHubVoicemailService? oneHubVoicemailService = null, IOneHubAudioRecordService? oneHubAudioRecordService = null,
        IAudioPlayerService? audioPlayerService = null, IScheduler? scheduler = null)
    {
        _voicemailService = voicemailService;
        _oneHubVoicemailService = oneHubVoicemailService ?? Locator.Current.GetService<IOneHubVoicemailService>()!;
        _oneHubAudioRecordService = oneHubAudioRecordService ?? Locator.Current.GetService<IOneHubAudioRecordService>()!;
        _audioPlayerService = audioPlayerService ?? Locator.Current.GetService<IAudioPlayerService>()!;
        _requireAudioPlayerViewModel = requireAudioPlayerViewModel;

        _isRecordedCall = requireAudioPlayerViewModel.IsRecordedCall;

        // Until the first matching status arrives, the total length reads as the largest TimeSpan
        // in seconds rather than zero.
        TotalTime = TimeSpan.MaxValue.TotalSeconds;

        // Only statuses whose FileId equals the current _audioFileId pass; they are moved to the
        // given scheduler, the UI thread by default, before the bindable properties are set.
        _audioStreamSubscribe = _audioPlayerService.PlaybackStatusChanged
            .Where(playbackStatus => playbackStatus.FileId == _audioFileId)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(playbackStatus =>
            {
                TotalTime = playbackStatus.TotalTime.TotalSeconds;
                CurrentTime = playbackStatus.CurrentTime.TotalSeconds;
                RemainingTime = playbackStatus.RemainingTime;
                IsPlaying = playbackStatus.IsPlaying;
            });

        CommandPlay = ReactiveCommand.CreateFromTask(PlayAsync);
        CommandPause = ReactiveCommand.CreateFromTask(PauseAsync);
        CommandChangeVoiceTimePosition = ReactiveCommand.CreateFromTask<double>(ChangePlayerTimePositionAsync);
    }

    private async Task PlayAsync()
    {
        // When the player reports that it resumed the current id, nothing is fetched again.
        if (await _audioPlayerService.TryResumeAsync(_audioFileId!)) return;

        IsLoadingAudioFile = true;

        try
        {
            // If the owner cannot supply file info, the method returns here and the finally block
            // still clears the loading flag.
            if (!await TryUpdateAudioFileInfoAsync()) return;

            string? filePath;

            if (_isRecordedCall)
            {
                filePath = await _oneHubAudioRecordService.DownloadAudioRecordFileAsync(_audioFileId!);
            }
            else
            {
                filePath = await _oneHubVoicemailService.DownloadVoiceMailFileAsync(_audioFileId!);
            }

            IsLoadingAudioFile = false;

            // A null or empty path from either download ends the call without moving or playing
            // anything.
            if (string.IsNullOrEmpty(filePath)) return;

            // The move runs before playback starts; a null target maps to the Active folder,
            // subject to the guards in MoveVoicemailAsync.
            await MoveVoicemailAsync(null);
            await _audioPlayerService.PlayAsync(filePath, _audioFileId!);
        }
        catch (Exception exception)
        {
            // Failures in download, move or play are logged and not rethrown, so the command does
            // not see them.
            _logger.Error(exception);
        }
        finally
        {
            IsLoadingAudioFile = false;
        }
    }

    private async Task PauseAsync()
    {
        await _audioPlayerService.PauseAsync();
    }
    private async Task ChangePlayerTimePositionAsync(double position)
    {
        await _audioPlayerService.ChangePositionAsync(position);
    }

    /// <summary>
    /// Maps the requested folder to a hub folder: null gives Active, VoicemailFolder.Archive gives
    /// Archive, and any other value gives Inbox. Recorded calls, a missing id, an unknown current
    /// folder or a voicemail already in Archive are left where they are.
    /// </summary>
    private async Task MoveVoicemailAsync(VoicemailFolder? voicemailFolder)
    {
        if (_isRecordedCall) return;

        if (string.IsNullOrEmpty(_audioFileId)) return;
        if (!_currentVoicemailFolder.HasValue) return;
        if (_currentVoicemailFolder.HasValue && _currentVoicemailFolder.Value == OneHubVoicemailFolder.Archive) return;

        var moveToFolder = voicemailFolder.HasValue
            ? voicemailFolder is VoicemailFolder.Archive
                ? OneHubVoicemailFolder.Archive
                : OneHubVoicemailFolder.Inbox
            : OneHubVoicemailFolder.Active;

        // When a local voicemail service was injected, it does the move; otherwise the hub service
        // is called directly.
        if (_voicemailService == null)
        {
            await _oneHubVoicemailService.MoveVoiceMailAsync(_audioFileId, moveToFolder);
            return;
        }

        await _voicemailService.MoveEntryAsync(_audioFileId, moveToFolder);
    }

    /// <summary>
    /// Asks the owner for the id and folder. A missing folder is looked up first in the local
    /// voicemail service, and then in the hub if that gives null or there is no local service. The
    /// fields change only on success, so a failed call keeps the previous id and folder.
    /// </summary>
    private async Task<bool> TryUpdateAudioFileInfoAsync()
    {
        if (_requireAudioPlayerViewModel.TryGetAudioFileInfo(out var audioFileId, out _, out var folder))
        {
            if (!folder.HasValue)
            {
                folder = _voicemailService?.GetVoiceMailFolder(audioFileId) ??
                         await _oneHubVoicemailService.GetVoiceMailFolderAsync(audioFileId);
            }
            _audioFileId = audioFileId;
            _currentVoicemailFolder = folder;
            return true;
        }

        return false;
    }

    /// <summary>
    /// The _disposed flag makes repeated calls release the subscription and commands only once,
    /// while base.Dispose still runs on every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _audioStreamSubscribe?.Dispose();
                CommandPlay?.Dispose();
                CommandPause?.Dispose();
                CommandChangeVoiceTimePosition?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
