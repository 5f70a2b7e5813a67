/*
 * Drives the consultation action menu for one call participant: favorite function keys and
 * directory search results appear as dialable entries, typing runs a debounced search, and
 * commands hold the call or place a consultation call to the typed number. The constructor wires
 * the same three DynamicData/Rx pipelines as the conference menu and keeps their subscriptions
 * until Dispose. Unlike that menu, the favorites filter keeps a Buddy key even when it points at
 * the call's peer, and neither command has a CanExecute condition.
 */
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Helper;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Models.Uci.FunctionKeys;
using CYTEREN.Domain.Services.Phone.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.Various.Interfaces;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions.Base;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData;
using System.Collections.ObjectModel;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions;

public class ConsultationActionMenuViewModel : CallGroupActionMenuViewModel
{
    private readonly IPhoneService? _phoneService;
    private readonly IUciConnectionService? _uciConnectionService;
    private readonly ISearchService? _searchService;

    private bool _disposed;

    private readonly IDisposable? _favoritesSubscribe;
    private readonly IDisposable? _searchResultsSubscribe;
    private readonly IDisposable? _searchSubscribe;

    /// <summary>
    /// Read by FilterFavorites and both commands, so it is assigned first, before any pipeline can
    /// filter keys.
    /// </summary>
    private readonly CallParticipantProxy _callParticipantProxy;

    [Reactive]
    public string? SearchTerm { get; set; }

    private readonly ReadOnlyObservableCollection<ConsultationEntityStatusFieldViewModel>? _favorites;
    public ReadOnlyObservableCollection<ConsultationEntityStatusFieldViewModel>? Favorites => _favorites;

    private readonly ReadOnlyObservableCollection<ConsultationEntityStatusFieldViewModel>? _searchResults;
    public ReadOnlyObservableCollection<ConsultationEntityStatusFieldViewModel>? SearchResults => _searchResults;

    public ReactiveCommand<Unit, Unit> HoldCallCommand { get; }
    public ReactiveCommand<Unit, Unit> ConsultationCallCommand { get; }

    /// <summary>
    /// Null service arguments come from the Splat locator; a null scheduler falls back to RxApp's
    /// main-thread or task-pool scheduler.
    /// </summary>
    public ConsultationActionMenuViewModel(
        CallParticipantProxy callParticipantProxy,
        IPhoneService phoneService = null,
        IUciConnectionService uciConnectionService = null,
        IUciFunctionKeyService uciFunctionKeyService = null,
        ISearchService searchService = null,
        IScheduler scheduler = null)
    {
        _callParticipantProxy = callParticipantProxy;

        _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();
        _uciConnectionService = uciConnectionService ?? Locator.Current.GetService<IUciConnectionService>();
        _searchService = searchService ?? Locator.Current.GetService<ISearchService>();
        uciFunctionKeyService ??= Locator.Current.GetService<IUciFunctionKeyService>();

        // Filters keys through FilterFavorites, orders them by Position ascending and wraps each
        // in an entry view model, switching to the UI thread before binding to Favorites, which
        // stays null without a function key service.
        _favoritesSubscribe = uciFunctionKeyService?
            .Connect()
            .Filter(FilterFavorites)
            .Sort(SortExpressionComparer<UciFunctionKey>.Ascending(x => x.Position))
            .Transform(uciFunctionKey => new ConsultationEntityStatusFieldViewModel(callParticipantProxy.CallParticipantId, uciFunctionKey, uciConnectionService))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _favorites)
            .DisposeMany()
            .Subscribe();

        // Contacts from the address book and Outlook need a number; user results join unfiltered,
        // and the Descending sort on the User test lists users before contacts.
        _searchResultsSubscribe = _searchService?
            .ConnectAddressBookResults()
            .Merge(_searchService.ConnectOutlookResults())
            .Filter(x => x.HasNumber)
            .Transform(resolvedContact => new ConsultationEntityStatusFieldViewModel(callParticipantProxy.CallParticipantId, resolvedContact, uciConnectionService))
            .Merge(
                _searchService
                    .ConnectUserResults()
                    .Transform(uciUser => new ConsultationEntityStatusFieldViewModel(callParticipantProxy.CallParticipantId, uciUser, uciConnectionService))
                    .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                    .DisposeMany()
            )
            .Sort(SortExpressionComparer<ConsultationEntityStatusFieldViewModel>.Descending(x => x.EntityStatusViewModel.Group == EntityStatusGroup.User))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _searchResults)
            .DisposeMany()
            .Subscribe();
        
        // Example: "a" (too short) and "5678" (parses as an Int32) never trigger a search, "ab"
        // does after 750 ms of no further change, and an empty box searches with an empty term.
        _searchSubscribe = this
            .WhenAnyValue(x => x.SearchTerm)
            .Where(searchTerm => 
                (string.IsNullOrEmpty(searchTerm) || searchTerm.Length >= 2) &&
                !Int32.TryParse(searchTerm, out _))
            .Throttle(TimeSpan.FromMilliseconds(750), scheduler ?? RxApp.TaskpoolScheduler)
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(Search);

        HoldCallCommand = ReactiveCommand.Create(Hold);
        
        ConsultationCallCommand = ReactiveCommand.Create(ConsultationCall);
    }

    /// <summary>
    /// Accepts only Buddy and Monitoring keys and never the user's own Jabber ID.
    /// </summary>
    private bool FilterFavorites(UciFunctionKey uciFunctionKey)
    {
        var isBuddy = uciFunctionKey.KeyType == UciFunctionKeyType.Buddy;
        var isMonitoring = uciFunctionKey.KeyType == UciFunctionKeyType.Monitoring;

        if (!isBuddy && !isMonitoring)
            return false;

        if (_uciConnectionService.IsOwnJabberId(uciFunctionKey.JabberId))
            return false;

        // Only Monitoring keys for the peer are dropped; a Buddy key with the peer's Jabber ID
        // stays in the list.
        if (!isBuddy && uciFunctionKey.JabberId.Equals(_callParticipantProxy.PeerJabberId))
            return false;

        return true;
    }

    private void Search(string searchTerm)
    {
        _searchService.Search(searchTerm, string.Empty, true);
    }

    /// <summary>
    /// Puts this participant's call on hold; the command has no CanExecute condition.
    /// </summary>
    private void Hold()
    {
        _phoneService.Hold(_callParticipantProxy.CallParticipantId);
    }

    /// <summary>
    /// Dials whatever SearchTerm currently holds, marked as typed input, as a consultation from
    /// this participant's call.
    /// </summary>
    private void ConsultationCall()
    {
        _phoneService.PlaceConsultationCall(SearchTerm, _callParticipantProxy.CallParticipantId, PhoneNumberSource.Input);
    }

    /// <summary>
    /// Releases subscriptions, then commands, then the search service once, guarded by _disposed;
    /// base.Dispose runs on every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _favoritesSubscribe?.Dispose();
                _searchResultsSubscribe?.Dispose();
                _searchSubscribe?.Dispose();
                
                HoldCallCommand?.Dispose();
                ConsultationCallCommand?.Dispose();

                _searchService?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
