/*
 * Shows one incoming call to an operator: the caller's name, number, note and any returned
 * blind-transfer destination. It offers commands to reject, accept or forward the call. Typing in
 * SearchTerm triggers throttled searches, and the search service's results become forward targets
 * listed in SearchResults. Accept is enabled only while the proxy says answering is possible.
 * Forward sends the call to the text in SearchTerm as a manual number.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Search;
using CYTEREN.Domain.Services.Search.Models;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions;
using CYTEREN.Utils.Extensions;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using SolvaRia.Utils.Utils;

namespace CYTEREN.UI.ViewModels.Widgets.Operator.Controls;

public class OperatorIncomingCallViewModel : DisposableReactiveObject
{
    private          bool                           _disposed;
    private readonly Logger                         _logger      = NLogConfigurator.GetLogger4CurrentClass()!;
    private readonly CompositeDisposable            _cleanUp     = new CompositeDisposable();
    private readonly IPhoneService                  _phoneService;
    private readonly ISearchService                 _searchService;
    private readonly CallParticipantProxy           _callParticipantProxy;
    /// <summary>
    /// Captured once from the proxy. Every phone command and every search result view model uses
    /// this id.
    /// </summary>
    private readonly string                         _callParticipantId;
    private          readonly ReadOnlyObservableCollection<ForwardEntityStatusFieldViewModel> _searchResults;
    /// <summary>
    /// Used both as the search query and as the destination for CommandForwardCall.
    /// </summary>
    [Reactive]       public   string                SearchTerm      { get; set; }
                     public   ReadOnlyObservableCollection<ForwardEntityStatusFieldViewModel> SearchResults => _searchResults;
                     public   string                Name                            => _callParticipantProxy.PeerName;
                     public   string                Number                          => _callParticipantProxy.PeerNumber;
                     public   string                ReturnedBlindTransferDestination => _callParticipantProxy.ReturnedBlindTransferDestination;
                     public   string                Note                            => _callParticipantProxy.Note;
                     /// <summary>
                     /// Any non-empty destination counts. Null and empty both mean the call was not
                     /// returned from a blind transfer.
                     /// </summary>
                     public   bool                  IsReturnedBlindTransfer         => !string.IsNullOrEmpty(ReturnedBlindTransferDestination);
                     public   ReactiveCommand<Unit, Unit> CommandRejectCall          { get; }
                     public   ReactiveCommand<Unit, Unit> CommandAcceptCall          { get; }
                     public   ReactiveCommand<Unit, Unit> CommandForwardCall         { get; }

    /// <summary>
    /// The participant id must be set before the search pipeline is built, because each result view
    /// model is created with it. Results without phone numbers are dropped. The bool sort puts user
    /// entries first, since true sorts before false in descending order. Batches of more than 25
    /// changes reset SearchResults. Each result view model is disposed when it is removed.
    /// </summary>
    public OperatorIncomingCallViewModel(CallParticipant callParticipant, IPhoneService? phoneService = null, ISearchService? searchService = null, IScheduler? scheduler = null)
    {
        _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>()!;
        _searchService = searchService ?? Locator.Current.GetService<ISearchService>()!;
        _callParticipantProxy = new CallParticipantProxy(callParticipant);
        _callParticipantId    = _callParticipantProxy.CallParticipantId;

        // SearchResults — transform SearchResult into ForwardEntityStatusFieldViewModel
        _searchService.SearchResults()
            .Transform(searchResult => ForwardEntityStatusFieldViewModel.CreateInstance(searchResult, _callParticipantId), false)
            .Filter(x => x.PhoneNumbers.Count != 0)
            .Sort(SortExpressionComparer<ForwardEntityStatusFieldViewModel>.Descending(vm => vm.EntityStatusViewModel?.Group == EntityStatusGroup.User))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _searchResults, 25)
            .DisposeMany()
            .SubscribeWithErrorLogging(_logger, "Error in search results observable pipeline")
            .DisposeWith(_cleanUp);

        // SearchTerm -> manual search (throttled)
        this.WhenAnyValue(x => x.SearchTerm)
            .Where(SearchService.IsValidSearchTerm)
            .Throttle(TimeSpan.FromMilliseconds(250), scheduler ?? RxApp.TaskpoolScheduler)
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(Search)
            .DisposeWith(_cleanUp);

        // WhenAnyValue supplies the current IsAnswerCallPossible value at once, so Accept starts
        // in the correct enabled state.
        IObservable<bool> isAcceptCallPossible = this.WhenAnyValue(x => x._callParticipantProxy.IsAnswerCallPossible);

        CommandRejectCall  = ReactiveCommand.CreateFromTask(RejectCallAsync);
        CommandAcceptCall  = ReactiveCommand.CreateFromTask(AcceptCallAsync, isAcceptCallPossible);
        // Forward has no can-execute condition, so it can run whatever SearchTerm holds.
        CommandForwardCall = ReactiveCommand.CreateFromTask(ForwardCallAsync);
    }

    /// <summary>
    /// The SearchTerm pipeline calls this. Only terms that pass SearchService.IsValidSearchTerm get
    /// through, and the 250 ms throttle means typing "anna" quickly sends one search 250 ms after
    /// the last key. The call runs on the task pool. Users are excluded from the search and phone
    /// calls are included.
    /// </summary>
    private void Search(string searchTerm)
    {
        _searchService.Search(searchTerm, string.Empty, includeUsers: false, includePhoneCalls: true);
    }

    private async Task RejectCallAsync()
    {
        // Rejecting the call means hanging up this participant.
        await _phoneService.HangupCallAsync(_callParticipantId);
    }

    private async Task AcceptCallAsync()
    {
        await _phoneService.AnswerCallAsync(_callParticipantId);
    }

    private async Task ForwardCallAsync()
    {
        await _phoneService.ForwardAsync(_callParticipantId, SearchTerm, PhoneNumberSource.Manual);
    }

    /// <summary>
    /// _cleanUp ends both the search result binding and the SearchTerm subscription. Result view
    /// models still in the list are disposed with it.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp?.Dispose();
                _callParticipantProxy?.Dispose();
                CommandRejectCall?.Dispose();
                CommandAcceptCall?.Dispose();
            }

            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
