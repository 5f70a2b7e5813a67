/*
 * Shows one folder of the call list for a queue, limited to today. Entries from the call-list
 * service are wrapped in JournalEntryProxy objects and bound on the scheduler into
 * CallListEntries. Each proxy is disposed when its entry leaves the list. The constructor loads
 * with reload set to true, and CommandLoadEntries loads again with reload set to false. Further
 * commands place a call to a number, open a comment dialog for an entry, and toggle an entry's
 * called-back flag, asking for confirmation only when unmarking.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;

using DynamicData;
using DynamicData.Binding;

using NLog;

using ReactiveUI;

using SolvaRia.Utils.Utils;

using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Journal;
using CYTEREN.Domain.Services.Journal.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.ViewModels.Widgets.Queue.Dialogs;
using CYTEREN.Utils.Extensions;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.Queue.Controls;

public class QueueCallsListTabViewModel : QueueCallsTabViewModel
{
    #region Private Fields

    private readonly NLog.Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
    private readonly ICallListService _callListService;
    private readonly IOneHubJournalService _oneHubJournalService;
    private readonly IPhoneService _phoneService;
    private readonly IDialogService _dialogService;
    private bool _disposed;

    private readonly IDisposable _callListEntriesSubscribe;

    private readonly CallFolder _callFolder;
    private readonly ReadOnlyObservableCollection<JournalEntryProxy> _callListEntries;

    #endregion

    #region Public Properties

    /// <summary>
    /// The tab label is the folder value converted to text through its TypeDescriptor converter, so
    /// whatever converter CallFolder has decides the text.
    /// </summary>
    public override string Title => TypeDescriptor.GetConverter(_callFolder).ConvertToString(_callFolder);

    public ReadOnlyObservableCollection<JournalEntryProxy> CallListEntries => _callListEntries;
    public ReactiveCommand<string, Unit> PlaceCallCommand { get; }
    public ReactiveCommand<JournalEntryProxy, Unit> EditCommentCommand { get; }
    public ReactiveCommand<JournalEntryProxy, Unit> ToggleCalledBackCommand { get; }
    public ReactiveCommand<Unit, Unit> CommandLoadEntries { get; }

    #endregion

    #region Constructors

    public QueueCallsListTabViewModel(
        string queueId,
        CallFolder callFolder,
        ICallListService callListService = null,
        IOneHubJournalService oneHubJournalService = null,
        IPhoneService phoneService = null,
        IDialogService dialogService = null,
        IScheduler scheduler = null)
    {
        _callFolder = callFolder;
        _callListService = callListService ?? Splat.Locator.Current.GetService<ICallListService>();
        _oneHubJournalService = oneHubJournalService ?? Splat.Locator.Current.GetService<IOneHubJournalService>();
        _phoneService = phoneService ?? Splat.Locator.Current.GetService<IPhoneService>();
        _dialogService = dialogService ?? Splat.Locator.Current.GetService<IDialogService>();

        // Bind comes after ObserveOn, so the bound collection is only changed on the scheduler;
        // DisposeMany disposes proxies when they are removed and when the subscription ends.
        _callListEntriesSubscribe = _callListService.Connect()
            .Transform(journalEntry => new JournalEntryProxy(journalEntry))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _callListEntries)
            .DisposeMany()
            .SubscribeWithErrorLogging(_logger, "Error in queue call list observable pipeline");

        LoadCallList(queueId, callFolder, reload: true);

        PlaceCallCommand = ReactiveCommand.CreateFromTask<string>(PlaceCallAsync);
        EditCommentCommand = ReactiveCommand.Create<JournalEntryProxy>(EditComment);
        ToggleCalledBackCommand = ReactiveCommand.Create<JournalEntryProxy>(ToggleCalledBack);
        CommandLoadEntries = ReactiveCommand.Create(() => { LoadCallList(queueId, callFolder, reload: false); });
    }

    #endregion

    #region Private Methods

    private void LoadCallList(string queueId, CallFolder callFolder, bool reload)
    {
        // Every load uses the Today time filter plus a group filter on the queue id, so only
        // today's entries for this queue are requested.
        var callListFilter = new CallListFilter(callFolder, Domain.Services.Common.TimeFilter.Today, new Domain.Services.Group.Models.GroupFilter(queueId));
        _callListService.Load(callListFilter, reload);
    }

    private async Task PlaceCallAsync(string phoneNumber)
    {
        // The metric is recorded before dialing, so it is counted even if placing the call then
        // fails.
        Tracking.TrackMetrics("PlaceCall", "iQueue");
        await _phoneService.PlaceCallWithPhoneAsync(phoneNumber);
    }

    private void EditComment(JournalEntryProxy journalEntry)
    {
        var dialogModel = new EditQueueListEntryCommentDialogModel(journalEntry.Id, journalEntry.Comment);
        // Only the entry id and current comment are passed to the dialog; this method neither
        // waits for nor reads a result.
        _dialogService.Show(dialogModel, nameof(EditQueueListEntryCommentDialogModel));
    }

    private void ToggleCalledBack(JournalEntryProxy journalEntry)
    {
        var currentState = journalEntry.IsCalledBack;
        // Marking an entry as called back needs no confirmation; unmarking first asks a yes/no
        // question.
        if (currentState)
        {
            var msgResult = _dialogService.ShowMessage(Localization.LocalizationResource.CallListEntryUnmarkHeader,
                Localization.LocalizationResource.CallListEntryUnmarkMessage,
                owner: null,
                Localization.LocalizationResource.CommonYes,
                Localization.LocalizationResource.CommonNo);

            // A null or false result cancels the unmark, and only true goes on.
            if (msgResult is null or false)
            {
                return;
            }
        }

        // The new value is the inverse of the state read above, for example true becomes false;
        // the task is started without being awaited, so the command completes at once.
        _ = _oneHubJournalService.ToggleJournalEntryCalledBackAsync(journalEntry.Id, !currentState);
    }

    #endregion Private Methods

    #region Dispose

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _callListEntriesSubscribe?.Dispose();
                PlaceCallCommand?.Dispose();
                EditCommentCommand?.Dispose();
                ToggleCalledBackCommand?.Dispose();
                CommandLoadEntries?.Dispose();
                // Besides its subscription and commands, the tab disposes the call-list service it
                // received.
                _callListService?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }

    #endregion
}
