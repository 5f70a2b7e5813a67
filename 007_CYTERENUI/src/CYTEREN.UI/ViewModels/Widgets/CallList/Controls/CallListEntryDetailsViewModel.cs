/*
 * Drives the details pane for the selected call list entry. A change of selection resets comment
 * visibility and stops audio playback. A change of the entry's transcription id reloads the
 * summary tasks on a worker thread and rebuilds the task list on the chosen scheduler. Commands
 * and TryGetAudioFileInfo each read the selected entry's proxy at the moment they run and do
 * nothing when there is none. Journal, phone, dialog and summary task services carry out the work.
 * Disposal tears down the subscriptions, then the audio player view model and the commands.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Audio;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Capability;
using CYTEREN.Domain.Services.Capability.Models;
using CYTEREN.Domain.Services.Journal;
using CYTEREN.Domain.Services.Transcription;
using CYTEREN.Domain.Services.Transcription.Models;
using CYTEREN.Domain.Services.Voicemail.Models;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs;

#endregion

namespace CYTEREN.UI.ViewModels.Widgets.CallList.Controls;

public class CallListEntryDetailsViewModel : DisposableReactiveObject, IRequireAudioPlayerViewModel
{
    /// <summary>
    /// Guards Dispose so the cleanup body runs only on the first call.
    /// </summary>
    private bool _disposed;
    private readonly IOneHubJournalService _oneHubJournalService;
    private readonly IOneHubSummaryTaskService _oneHubSummaryTaskService;
    private readonly IPhoneService _phoneService;
    private readonly IAudioPlayerService _audioPlayerService;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// Holds the three constructor subscriptions so that Dispose can end them together.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = [];

    [Reactive] public CallListEntryViewModel SelectedEntryViewModel { get; set; }

    [Reactive] public bool ShowComment { get; set; }
        
    [Reactive] public bool AreSummaryTasksExpanded { get; set; }
        
    [ObservableAsProperty] public bool HasTranscription { get; }
        
    [Reactive] public bool HasSummaryTasks { get; private set; }

    public AudioPlayerViewModel AudioPlayerViewModel { get; }
    public bool HasTranscriptionCapability { get; }
    public bool IsRecordedCall => false;
    public ReactiveCommand<Unit, Unit> CommandPlaceCall { get; }
    public ReactiveCommand<Unit, Unit> CommandMarkCalledBack { get; }
    public ReactiveCommand<Unit, Unit> CommandUnmarkCalledBack { get; }
    public ReactiveCommand<Unit, Unit> CommandShowComment { get; }
    public ReactiveCommand<Unit, Unit> CommandSaveComment { get; }
    public ReactiveCommand<Unit, Unit> CommandDeleteComment { get; }
    public ReactiveCommand<Unit, Unit> CommandShowTranscription { get; }


    /// <summary>
    /// Cleared and refilled in full on every transcription id change, never edited item by item.
    /// </summary>
    public ObservableCollection<SummaryTaskItemViewModel> SummaryTasks { get; } = [];

    /// <summary>
    /// Every service passes through EnsureService before use. A null scheduler falls back to
    /// RxApp.MainThreadScheduler in each pipeline.
    /// </summary>
    public CallListEntryDetailsViewModel(
        IOneHubJournalService oneHubJournalService = null,
        IOneHubCapabilityService oneHubCapabilityService = null,
        IOneHubSummaryTaskService oneHubSummaryTaskService = null,
        IPhoneService phoneService = null,
        IAudioPlayerService audioPlayerService = null,
        IDialogService dialogService = null,
        IScheduler scheduler = null
    )
    {
        _oneHubJournalService = oneHubJournalService.EnsureService();
        _oneHubSummaryTaskService = oneHubSummaryTaskService.EnsureService();
        _phoneService = phoneService.EnsureService();
        _audioPlayerService = audioPlayerService.EnsureService();
        _dialogService = dialogService.EnsureService();
        // Needed only to compute HasTranscriptionCapability below, so it is not kept in a field.
        oneHubCapabilityService = oneHubCapabilityService.EnsureService();
        
        // Receives this instance, which implements IRequireAudioPlayerViewModel and exposes
        // TryGetAudioFileInfo.
        AudioPlayerViewModel = new AudioPlayerViewModel(this);

        HasTranscriptionCapability =
            oneHubCapabilityService.HasServiceCapability(OneHubServiceCapability.OneHubTranscription);

        // Each new selection, including null, runs OnSelectedEntryChangedAsync on the scheduler.
        this.WhenAnyValue(x => x.SelectedEntryViewModel)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(OnSelectedEntryChangedAsync)
            .DisposeWith(_cleanUp);
        
        this.WhenAnyValue(x => x.SelectedEntryViewModel.EntryProxy.TranscriptionId)
            .Select(transcriptionId => !string.IsNullOrEmpty(transcriptionId))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.HasTranscription)
            .DisposeWith(_cleanUp);
        
        // DistinctUntilChanged skips a reload when the same id arrives again. Switch keeps only
        // the newest request, so if id A is followed quickly by id B, A's late result is dropped
        // instead of overwriting B's tasks. An empty or null id yields an empty list, which clears
        // the collection.
        this.WhenAnyValue(x => x.SelectedEntryViewModel.EntryProxy.TranscriptionId)
            .DistinctUntilChanged()
            .Select(transcriptionId => !string.IsNullOrEmpty(transcriptionId)
                ? Observable.FromAsync(() => Task.Run(() => _oneHubSummaryTaskService.GetSummaryTasks(transcriptionId)))
                : Observable.Return(new List<OneHubSummaryTask>()))
            .Switch()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(async summaryTasks =>
            {
                SummaryTasks.Clear();
                
                foreach (var summaryTask in summaryTasks)
                {
                    SummaryTasks.Add(new SummaryTaskItemViewModel(
                        summaryTask.Id, 
                        summaryTask.Description, 
                        summaryTask.IsCompleted,
                        isCompleted => 
                            UpdateSummaryTaskAsync(summaryTask.Id, isCompleted)));
                }

                // With three loaded tasks both flags become true. With none, both become false and
                // the section collapses.
                AreSummaryTasksExpanded = SummaryTasks.Count > 0;
                HasSummaryTasks = SummaryTasks.Count > 0;
            })
            .DisposeWith(_cleanUp);

        // Mark is enabled only while the entry is not called back, and unmark only while it is, so
        // neither command repeats the current state.
        var canMarkAsCalledBack = this
            .WhenAnyValue(x => x.SelectedEntryViewModel.EntryProxy.IsCalledBack)
            .Select(isCalledBack => !isCalledBack);
        
        var canUnmarkAsCalledBack = this
            .WhenAnyValue(x => x.SelectedEntryViewModel.EntryProxy.IsCalledBack);
        
        // The show command is disabled while the comment is already visible.
        var canShowComment = this
            .WhenAnyValue(x => x.ShowComment)
            .Select(showComment => !showComment);
        
        CommandPlaceCall = ReactiveCommand.CreateFromTask(PlaceCallAsync);
        CommandMarkCalledBack = ReactiveCommand.CreateFromTask(MarkCalledBack, canMarkAsCalledBack);
        CommandUnmarkCalledBack = ReactiveCommand.CreateFromTask(UnmarkCalledBackAsync, canUnmarkAsCalledBack);
        // Only reveals the comment area. Persisting the text is left to CommandSaveComment.
        CommandShowComment = ReactiveCommand.Create<Unit>(_ => { ShowComment = true; }, canShowComment);
        CommandSaveComment = ReactiveCommand.CreateFromTask(SaveCommentAsync);
        CommandDeleteComment = ReactiveCommand.CreateFromTask(DeleteCommentAsync);
        CommandShowTranscription = ReactiveCommand.Create(ShowTranscription);
    }

    /// <summary>
    /// Returns true only when an entry is selected and its VoicemailId is non-empty. Without a
    /// selection, the outputs stay at an empty id and DateTime.Now. The folder output is always
    /// null here.
    /// </summary>
    public bool TryGetAudioFileInfo(out string id, out DateTime timestamp, out OneHubVoicemailFolder? voiceMailFolder)
    {
        id = string.Empty;
        timestamp = DateTime.Now;
        voiceMailFolder = null;
        
        var proxy = SelectedEntryViewModel?.EntryProxy;
        if (proxy is null)
        {
            return false;
        }

        id = proxy.VoicemailId;
        timestamp = proxy.Timestamp;
        return !string.IsNullOrEmpty(id);
    }

    /// <summary>
    /// Entries that already have a comment open with it visible. Any other entry, or a null
    /// selection, hides it. Playback is then stopped so audio from the previous entry does not keep
    /// running.
    /// </summary>
    private async void OnSelectedEntryChangedAsync(CallListEntryViewModel callListEntry)
    {
        ShowComment = callListEntry?.EntryProxy.HasComment ?? false;

        await _audioPlayerService.StopAsync();
    }

    /// <summary>
    /// Dials the entry's number with an empty string as the second argument and tags the call as
    /// coming from the journal.
    /// </summary>
    private async Task PlaceCallAsync()
    {
        var proxy = SelectedEntryViewModel?.EntryProxy;
        if (proxy is null)
        {
            return;
        }

        await _phoneService.PlaceCallWithPhoneAsync(proxy.PhoneNumber, string.Empty, PhoneNumberSource.Journal);
    }

    private async Task MarkCalledBack()
    {
        var proxy = SelectedEntryViewModel?.EntryProxy;
        if (proxy is null)
        {
            return;
        }

        // Passes true explicitly rather than flipping the state, so the result does not depend on
        // what the service currently holds.
        await _oneHubJournalService.ToggleJournalEntryCalledBackAsync(proxy.Id, true);
    }

    private async Task UnmarkCalledBackAsync()
    {
        var proxy = SelectedEntryViewModel?.EntryProxy;
        if (proxy is null)
        {
            return;
        }

        // Passes false explicitly, mirroring MarkCalledBack.
        await _oneHubJournalService.ToggleJournalEntryCalledBackAsync(proxy.Id, false);
    }

    private async Task SaveCommentAsync()
    {
        var proxy = SelectedEntryViewModel?.EntryProxy;
        if (proxy is null)
        {
            return;
        }

        // Sends whatever text the proxy's Comment holds at this moment.
        await _oneHubJournalService.EditJournalEntryCommentAsync(proxy.Id, proxy.Comment);
    }

    private async Task DeleteCommentAsync()
    {
        var proxy = SelectedEntryViewModel?.EntryProxy;
        if (proxy is null)
        {
            return;
        }

        // Clears the comment on the service side only. ShowComment is left as it is.
        await _oneHubJournalService.ClearJournalEntryCommentAsync(proxy.Id);
    }

    private void ShowTranscription()
    {
        var proxy = SelectedEntryViewModel?.EntryProxy;
        if (proxy is null)
        {
            return;
        }

        // The transcription id is both the popup's argument and its dialog cache key. A cached
        // view means the popup is already known, so no second one is shown.
        if (_dialogService.IsViewCached(proxy.TranscriptionId))
        {
            return;
        }

        var viewModel = new TranscriptionPopupViewModel(proxy.TranscriptionId);
        _dialogService.Show(viewModel, proxy.TranscriptionId);
    }
    
    private async Task UpdateSummaryTaskAsync(string taskId, bool isCompleted)
    {
        // Reads the transcription id of the entry selected when the toggle happens, not the one
        // that was selected when the item was built.
        var transcriptionId = SelectedEntryViewModel?.EntryProxy.TranscriptionId;
        if (string.IsNullOrEmpty(transcriptionId))
        {
            return;
        }

        // Does nothing here when the id is missing, so a task item with no transcription behind it
        // changes nothing on the service.
        await _oneHubSummaryTaskService.UpdateSummaryTask(transcriptionId, taskId, isCompleted);
    }
    
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                //dispose composite subscriptions
                _cleanUp.Dispose();

                AudioPlayerViewModel?.Dispose();

                CommandPlaceCall?.Dispose();
                CommandMarkCalledBack?.Dispose();
                CommandUnmarkCalledBack?.Dispose();
                CommandShowComment?.Dispose();
                CommandSaveComment?.Dispose();
                CommandDeleteComment?.Dispose();
                CommandShowTranscription?.Dispose();
            }

            _disposed = true;
        }

        // Runs on every call, including repeated ones, after the local cleanup.
        base.Dispose(disposing);
    }
}
