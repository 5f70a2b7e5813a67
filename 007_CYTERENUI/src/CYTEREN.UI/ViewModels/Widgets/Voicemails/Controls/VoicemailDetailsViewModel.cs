/*
 * Holds the voicemail entry shown in the details pane and offers commands to call the sender back,
 * move the entry to another folder, or delete it. The parent widget sets SelectedEntryViewModel,
 * and every change, including the first value at construction, stops audio playback. The
 * AudioPlayerViewModel is handed this object, whose TryGetAudioFileInfo reports the selected
 * entry's id, timestamp and folder. The phone and audio services fall back to Splat's Locator when
 * they are not passed in.
 */
using ReactiveUI.Fody.Helpers;
using ReactiveUI;
using Splat;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Voicemail;
using CYTEREN.Domain.Services.Voicemail.Models;
using CYTEREN.UI.Models;
using CYTEREN.UI.ViewModels.Controls;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CYTEREN.Domain.Services.Audio;
using System.IO;

namespace CYTEREN.UI.ViewModels.Widgets.Voicemails.Controls;

public class VoicemailDetailsViewModel : DisposableReactiveObject, IRequireAudioPlayerViewModel
{
    private readonly IVoicemailService _voicemailService;
    private readonly IPhoneService _phoneService;
    /// <summary>
    /// Guards Dispose so the cleanup runs only once.
    /// </summary>
    private bool _disposed;

    private readonly IDisposable _cleanUp;

    [Reactive] public VoicemailViewModel? SelectedEntryViewModel { get; set; }
    public AudioPlayerViewModel AudioPlayerViewModel { get; }

    public bool IsRecordedCall => false;

    public ReactiveCommand<Unit, Unit> CommandPlaceCall { get; }
    public ReactiveCommand<Unit, Unit> CommandMoveTo { get; }
    public ReactiveCommand<Unit, Unit> CommandDelete { get; }

    public VoicemailDetailsViewModel(
        IVoicemailService voicemailService,
        IPhoneService? phoneService = null,
        IAudioPlayerService? audioPlayerService = null)
    {
        _voicemailService = voicemailService;

        // Services
        _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();
        // The audio service is not stored in a field; only the selection subscription below
        // captures it.
        audioPlayerService ??= Locator.Current.GetService<IAudioPlayerService>();

        // ViewModels
        AudioPlayerViewModel = new AudioPlayerViewModel(this, voicemailService);

        // WhenAnyValue emits the current value on subscription, so playback also stops once here
        // and again on every change, including a change to null. The returned task is discarded,
        // so the subscription does not wait for playback to stop.
        var subscription = this.WhenAnyValue(x => x.SelectedEntryViewModel)
            .Subscribe(_ => audioPlayerService.StopAsync());

        CommandPlaceCall = ReactiveCommand.CreateFromTask(PlaceCallAsync);
        CommandMoveTo = ReactiveCommand.CreateFromTask(MoveToAsync);
        CommandDelete = ReactiveCommand.CreateFromTask(DeleteAsync);
        // Wrapping the subscription lets Dispose release it through _cleanUp.
        _cleanUp = Disposable.Create(subscription.Dispose);
    }

    /// <summary>
    /// Expects a selected entry and reads its id, timestamp and folder from it and its EntryProxy.
    /// Returns true only when the id is non-empty.
    /// </summary>
    public bool TryGetAudioFileInfo(out string id, out DateTime timestamp, out OneHubVoicemailFolder? voiceMailFolder)
    {
        var proxy = SelectedEntryViewModel.EntryProxy;

        id = SelectedEntryViewModel.VoicemailId;
        timestamp = proxy.Timestamp;
        voiceMailFolder = proxy.VoicemailFolder;

        return !String.IsNullOrEmpty(id);
    }

    private async Task PlaceCallAsync()
    {
        var entryProxy = SelectedEntryViewModel?.EntryProxy;
        // With nothing selected there is no number to call, so the command finishes without doing
        // anything.
        if (entryProxy == null) return;

        await _phoneService.PlaceCallWithPhoneAsync(entryProxy.PhoneNumber, string.Empty);
    }

    private async Task MoveToAsync()
    {
        var voicemailFolder = SelectedEntryViewModel?.EntryProxy.VoicemailFolder;
        var voicemailId = SelectedEntryViewModel?.VoicemailId;

        // Entries in Old go to Deleted, and entries in any other folder go to Old. For example, an
        // entry in Old moves to Deleted. With no selection the folder is null, so the Old branch
        // is taken.
        if (voicemailFolder == OneHubVoicemailFolder.Old)
        {
            await _voicemailService.MoveEntryAsync(voicemailId, OneHubVoicemailFolder.Deleted);
        }
        else
        {
            await _voicemailService.MoveEntryAsync(voicemailId, OneHubVoicemailFolder.Old);
        }

        // After the move, the local cached copy is removed by id.
        _voicemailService.DeleteCachedEntry(voicemailId);
    }

    private async Task DeleteAsync()
    {
        await _voicemailService.DeleteEntryAsync(SelectedEntryViewModel?.VoicemailId);
    }

    #region IDisposable Support
    /// <summary>
    /// Releases the subscription, the player view model and the three commands, then calls the base
    /// class.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp?.Dispose();
                AudioPlayerViewModel?.Dispose();

                CommandPlaceCall?.Dispose();
                CommandMoveTo?.Dispose();
                CommandDelete?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
    #endregion
}
