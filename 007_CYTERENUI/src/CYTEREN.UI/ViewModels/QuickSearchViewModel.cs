/*
 * Turns a search text box into live suggestions and a call action. Results streamed by the search
 * service are mapped to per-result view models, dropped when they carry neither phone number nor
 * email address, moved to the UI scheduler and bound into a read-only collection. Each SearchTerm
 * change is also cleaned into a dial string exposed as PhoneNumber. GetSuggestionsAsync starts a
 * search under a fresh id and waits for the service's finished signal with that id, cancelling the
 * wait of any earlier call. Placing a call or deactivating the main window clears the term and
 * issues an empty search.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using DynamicData;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Services.Call;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Journal;
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.Domain.Services.Search;
using CYTEREN.Domain.Services.Search.Models;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Factories.Interfaces;
using CYTEREN.UI.Models;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels;

public class QuickSearchViewModel : DisposableReactiveObject, ISuggestionProvider
{
    private readonly ISearchService _searchService;
    private readonly IPhoneService _phoneService;
    private readonly Logger _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
    private readonly CompositeDisposable _cleanUp = new();
    private bool _disposed;
    /// <summary>
    /// Cancels the wait of the previous GetSuggestionsAsync call when a newer one starts; it is
    /// swapped only while holding _lockToken.
    /// </summary>
    private CancellationTokenSource? _searchRequestCancellation;
    /// <summary>
    /// Serialises the cancel, replace and subscribe steps, so concurrent GetSuggestionsAsync calls
    /// cannot interleave and leave a wait without a cancellation source.
    /// </summary>
    private readonly object _lockToken;
    private readonly ReadOnlyObservableCollection<QuickSearchEntityStatusFieldViewModel> _searchResults;

    public QuickSearchViewModel(ISearchService searchService,
        ICallListService callListService,
        IPhoneService? phoneService = null,
        IPhoneNumberConverterService? phoneNumberConverterService = null,
        IDialogService? dialogService = null,
        IScheduler? scheduler = null)
    {
        // Any service not passed in is resolved from the Splat locator.
        _searchService = searchService ?? Locator.Current.GetService<ISearchService>()!;
        _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>()!;
        phoneNumberConverterService = phoneNumberConverterService ?? Locator.Current.GetService<IPhoneNumberConverterService>();
        dialogService = dialogService.EnsureService();
        QuickSearchRedials = new QuickSearchRedialsViewModel(null, callListService, scheduler);
        _lockToken = new object();

        // The 25 given to Bind is DynamicData's reset threshold: a change batch larger than that
        // resets the collection in one step instead of applying item by item. DisposeMany disposes
        // each item view model once it leaves the set.
        _cleanUp.Add(_searchService.SearchResults()
            .Transform(searchResult =>
            {
                // Precedence is user details, then group details, then the resolved contact as
                // fallback.
                if (searchResult.UserDetails != null)
                {
                    return new QuickSearchEntityStatusFieldViewModel(this, searchResult.UserDetails);
                }
                if (searchResult.GroupDetails != null)
                {
                    return new QuickSearchEntityStatusFieldViewModel(this, searchResult.GroupDetails);
                }
                return new QuickSearchEntityStatusFieldViewModel(this, searchResult.ResolvedContact);
            })
            .Filter(vm => vm.PhoneNumbers.Any() || vm.EmailAddresses.Any())
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _searchResults, 25)
            .DisposeMany()
            .SubscribeWithErrorLogging(_logger, "Error in search results observable pipeline"));

        // PhoneNumber follows SearchTerm; without a converter service it stays null.
        _cleanUp.Add(this.WhenAnyValue(x => x.SearchTerm)
            .Select(searchTerm => phoneNumberConverterService?.CleanAndFixDialString(searchTerm, PhoneNumberSource.AddressBook))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.PhoneNumber));

        _cleanUp.Add(dialogService.MainWindowDeactivatedChanged.Subscribe(_ => ClearSuggestions()));
        
        PlaceCallCommand = ReactiveCommand.CreateFromTask(PlaceCallAsync);
        // Runs after each successful call placement, so the suggestion list and term are reset.
        _cleanUp.Add(PlaceCallCommand.Subscribe(_ => ClearSuggestions()));
    }

    public ReadOnlyObservableCollection<QuickSearchEntityStatusFieldViewModel> SearchResults => _searchResults;

    [Reactive]
    public string? SearchTerm { get; set; }

    [ObservableAsProperty]
    public string? PhoneNumber { get; }

    [Reactive]
    public QuickSearchEntityStatusFieldViewModel? SelectedStatusField { get; set; }

    [Reactive]
    public bool IsPopupOpen { get; set; }

    [Reactive]
    public bool IsRedialsPopupOpen { get; set; }

    public QuickSearchRedialsViewModel? QuickSearchRedials { get; private set; }

    public ReactiveCommand<Unit, Unit> PlaceCallCommand { get; }

    /// <summary>
    /// Accepts the empty term, which clears, or any term of two or more characters; a single
    /// character such as "a" returns false.
    /// </summary>
    public bool IsSearchTermValid(string searchTerm)
    {
        return searchTerm.Length is >= 2 or 0;
    }

    public async Task GetSuggestionsAsync(string searchTerm)
    {
        _logger.Debug($"input='{searchTerm}'");
        Task searchFinishedTask;
        string searchId;

        lock (_lockToken)
        {
            // Cancelling the older wait makes its await throw OperationCanceledException, so the
            // superseded call ends in the catch below.
            _searchRequestCancellation?.Cancel();
            _searchRequestCancellation = new CancellationTokenSource();
            searchId = Guid.NewGuid().ToString();
            // The wait subscribes before Search is called, so a finished id emitted right away is
            // still caught; only the signal with this call's own id completes it.
            searchFinishedTask = _searchService.SearchFinished.Where(x => x.Equals(searchId)).FirstAsync().ToTask(_searchRequestCancellation.Token);
        }
        _logger.Trace($"input='{searchTerm}', id='{searchId}'");
        _searchService.Search(searchTerm, searchId, true, true);
        try
        {
            _logger.Trace($"Wait for search result, input='{searchTerm}', id='{searchId}'");
            await searchFinishedTask;
            _logger.Trace($"Search finished, input='{searchTerm}', id='{searchId}'");
        }
        catch (OperationCanceledException e)
        {
            _logger.Trace($"Search cancelled, input='{searchTerm}', id='{searchId}'");
            _logger.Warn(e.Message);
        }
        finally
        {
            searchFinishedTask.Dispose();
        }
    }

    public void CancelSearch()
    {
    }

    public void ClearSuggestions()
    {
        SearchTerm = string.Empty;
        // Uses an empty id, which no pending GetSuggestionsAsync waits for.
        _searchService.Search(string.Empty, string.Empty, false, true);
    }
    
    /// <summary>
    /// Prefers the selected result's primary number, sent with source Internal; if nothing is
    /// selected or that number is empty, the dial string derived from the typed term is sent as
    /// AddressBook.
    /// </summary>
    private async Task PlaceCallAsync()
    {
        var phoneNumber = SelectedStatusField?.EntityStatusViewModel.PrimaryPhoneNumber;
        var fillInSelectedPhoneNumber = !string.IsNullOrEmpty(phoneNumber);
        SolvaRia.Utils.Utils.Tracking.TrackMetrics("PlaceCall", "QuickSearch");
        await _phoneService.PlaceCallWithPhoneAsync(fillInSelectedPhoneNumber ? phoneNumber! : PhoneNumber!, string.Empty, fillInSelectedPhoneNumber ? PhoneNumberSource.Internal : PhoneNumberSource.AddressBook);
    }

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // The pending wait is cancelled before its source is disposed. Along with the
                // subscriptions and commands, the search service is disposed too when it
                // implements IDisposable.
                _searchRequestCancellation?.Cancel();
                _searchRequestCancellation?.Dispose();
                _cleanUp.Dispose();
                PlaceCallCommand?.Dispose();
                (_searchService as IDisposable)?.Dispose();
                QuickSearchRedials?.Dispose();
                QuickSearchRedials = null;
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
