/*
 * Shows one connected call to an operator and runs the operator's actions on it. The constructor
 * takes services that were passed in or looks them up in the Splat locator, wraps the participant
 * in a proxy, and builds DynamicData pipelines that keep three bound lists current: held
 * consultation calls from all phone calls, favorites that can be consulted, and search results
 * that have phone numbers. A timer and the proxy's call state feed the call duration and two
 * connection flags, and those flags gate the hold and transfer-consultation commands. Changes to
 * the search term both start searches and enable forwarding when the term is a valid number. Each
 * command passes the participant id captured at construction to the phone or call service, and
 * Dispose tears down the subscriptions, the proxy and the commands.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Services.Call;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Favorite;
using CYTEREN.Domain.Services.Favorite.Models;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Search;
using CYTEREN.Domain.Services.Search.Models;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using ObservableExtensions = CYTEREN.Utils.Extensions.ObservableExtensions;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;

namespace CYTEREN.UI.ViewModels.Widgets.Operator.Controls;

public class OperatorConnectedCallViewModel : DisposableReactiveObject
{
    private readonly Logger _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
    /// <summary>
    /// Collects every subscription and ToPropertyEx helper built in the constructor, so one Dispose
    /// stops all the pipelines together.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = new();
    private bool _disposed;

    private readonly IOneHubCallService _oneHubCallService;
    private readonly IOneHubMeService _oneHubMeService;
    private readonly IPhoneService _phoneService;
    private readonly ISearchService _searchService;

    /// <summary>
    /// Captured once; every phone-service command and every consultation entity view model is keyed
    /// by this id.
    /// </summary>
    private readonly string _callParticipantId;

    private readonly ReadOnlyObservableCollection<CallParticipant> _heldCalls;
    public ReadOnlyObservableCollection<CallParticipant> HeldCalls => _heldCalls;

    private readonly ReadOnlyObservableCollection<ConsultationEntityStatusFieldViewModel> _favorites;
    public ReadOnlyObservableCollection<ConsultationEntityStatusFieldViewModel> Favorites => _favorites;

    private readonly ReadOnlyObservableCollection<ConsultationEntityStatusFieldViewModel> _searchResults;
    public ReadOnlyObservableCollection<ConsultationEntityStatusFieldViewModel> SearchResults => _searchResults;

    /// <summary>
    /// Nullable because Dispose clears it; Name, Number, FilterFavorites and SaveNoteAsync read it
    /// and expect the view model to still be live.
    /// </summary>
    private CallParticipantProxy? _callParticipantProxy;

    [Reactive] public string? SearchTerm { get; set; }
    [Reactive] public string? Note { get; set; }

    [ObservableAsProperty] public bool IsConnected { get; }
    [ObservableAsProperty] public bool IsConsultationCallConnected { get; }
    [ObservableAsProperty] public TimeSpan CallDuration { get; }

    public string Name => _callParticipantProxy.PeerName;

    public string Number => _callParticipantProxy.PeerNumber;

    public ReactiveCommand<Unit, Unit>? CommandHangupCall
    {
        get;
    }
    public ReactiveCommand<Unit, Unit>? CommandHoldCall
    {
        get;
    }
    public ReactiveCommand<Unit, Unit>? CommandForwardCall
    {
        get;
    }
    public ReactiveCommand<string, Unit>? CommandTransferCall
    {
        get;
    }
    public ReactiveCommand<string, Unit>? CommandConsultationCall
    {
        get;
    }
    public ReactiveCommand<Unit, Unit>? CommandTransferConsultationCall
    {
        get;
    }
    public ReactiveCommand<Unit, Unit>? CommandSaveNote
    {
        get;
    }

    /// <summary>
    /// A null argument for any service falls back to the Splat locator; a scheduler that is passed
    /// in takes the place of both the main-thread and taskpool schedulers in every pipeline below
    /// except the canForwardCall throttle.
    /// </summary>
    public OperatorConnectedCallViewModel(CallParticipant callParticipant, IOneHubFavoriteService? oneHubFavoriteService = null, IOneHubCallService? oneHubCallService = null, IOneHubMeService? oneHubMeService = null, IPhoneService? phoneService = null, IPhoneNumberConverterService? phoneNumberConverterService = null, ISearchService? searchService = null, IScheduler? scheduler = null)
    {
        _oneHubCallService = oneHubCallService ?? Locator.Current.GetService<IOneHubCallService>();
        _oneHubMeService = oneHubMeService ?? Locator.Current.GetService<IOneHubMeService>();
        _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();
        _searchService = searchService ?? Locator.Current.GetService<ISearchService>();
        oneHubFavoriteService ??= Locator.Current.GetService<IOneHubFavoriteService>();
        phoneNumberConverterService = phoneNumberConverterService.EnsureService();

        _callParticipantId = callParticipant.CallParticipantId;
        _callParticipantProxy = new CallParticipantProxy(callParticipant);
        Note = callParticipant.Note;

        // Flattens the participants of every call, keyed by participant id.
        // AutoRefreshOnObservable runs the filter again when a participant raises
        // CallStateChanged, batching refreshes over 150 ms, so a participant joins or leaves
        // HeldCalls as its state moves to or from UserHoldConsultation. With the Bind threshold of
        // 25, a change set larger than that resets the collection instead of applying item
        // changes.
        _phoneService.Connect()
            .TransformMany(x => x.CallParticipants, callParticipant => callParticipant.CallParticipantId)
            .AutoRefreshOnObservable(x => x.CallStateChanged, TimeSpan.FromMilliseconds(150))
            .Filter(x => x.CallState == OneHubCallState.UserHoldConsultation)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _heldCalls, 25)
            .Subscribe()
            .DisposeWith(_cleanUp);

        // Favorites are keyed by Id, filtered, sorted by ascending Position and then turned into
        // view models asynchronously; DisposeMany disposes each view model when it is removed or
        // when the pipeline ends.
        oneHubFavoriteService.Connect()
            .TransformMany(x => x.Favorites, favorite => favorite.Id)
            .Filter(FilterFavorites)
            .Sort(SortExpressionComparer<OneHubFavorite>.Ascending(favorite => favorite.Position))
            .TransformAsync(favorite => ConsultationEntityStatusFieldViewModel.CreateInstanceAsync(favorite, _callParticipantId, isConference: false))
            .WhereNotNull()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _favorites, 25)
            .DisposeMany()
            .SubscribeWithErrorLogging(_logger, "Error in favorites observable pipeline")
            .DisposeWith(_cleanUp);


        // The transform runs before the filter so that PhoneNumbers exists to test; results with
        // no number are dropped. Sorting a boolean in descending order puts entries in the User
        // group (true) ahead of all others.
        _searchService.SearchResults()
            .Transform(searchResult => ConsultationEntityStatusFieldViewModel.CreateInstance(searchResult, _callParticipantId, isConference: false))
            .Filter(x => x.PhoneNumbers.Any())
            .Sort(SortExpressionComparer<ConsultationEntityStatusFieldViewModel>.Descending(vm => vm.EntityStatusViewModel?.Group == EntityStatusGroup.User))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _searchResults, 25)
            .DisposeMany()
            .SubscribeWithErrorLogging(_logger, "Error in search results observable pipeline")
            .DisposeWith(_cleanUp);

        // Each second, recomputes the elapsed time from the participant's ConnectedTimestamp
        // against local time. For example, connected at 10:00:00 and ticking at 10:02:05 gives
        // 00:02:05. CallDuration stays zero until the first tick.
        Observable.Interval(TimeSpan.FromSeconds(1), scheduler ?? RxApp.TaskpoolScheduler)
            .Select(_ => DateTime.Now - callParticipant.ConnectedTimestamp)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.CallDuration)
            .DisposeWith(_cleanUp);

        // IsConnected is true only while the proxy's state equals UserApproveConsultation, and
        // that state alone enables CommandHoldCall.
        _callParticipantProxy.WhenAnyValue(x => x.CallState)
            .Select(callState => callState == OneHubCallState.UserApproveConsultation)
            .ToPropertyEx(this, x => x.IsConnected)
            .DisposeWith(_cleanUp);

        // IsConsultationCallConnected is true only in UserTransferConsultation and gates
        // CommandTransferConsultationCall.
        _callParticipantProxy.WhenAnyValue(x => x.CallState)
            .Select(callState => callState == OneHubCallState.UserTransferConsultation)
            .ToPropertyEx(this, x => x.IsConsultationCallConnected)
            .DisposeWith(_cleanUp);

        // Only valid terms are searched. A 250 ms throttle means that typing "Mül" and then
        // "Müller" within that window sends a single search, for "Müller", which runs on the
        // taskpool.
        this.WhenAnyValue(x => x.SearchTerm)
            .Where(SearchService.IsValidSearchTerm)
            .Throttle(TimeSpan.FromMilliseconds(250), scheduler ?? RxApp.TaskpoolScheduler)
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(Search)
            .DisposeWith(_cleanUp);

        var isConnectedObservable = this.WhenAnyValue(x => x.IsConnected);
        var isConsultationCallConnectedObservable = this.WhenAnyValue(x => x.IsConsultationCallConnected);
        // Forwarding is allowed only while SearchTerm parses as a phone number from the
        // address-book-search source. This throttle has no scheduler argument, so it uses Rx's
        // default scheduler even when one was passed in.
        var canForwardCall = this.WhenAnyValue(x => x.SearchTerm)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .Select(searchTerm => phoneNumberConverterService.IsValidPhoneNumber(searchTerm, PhoneNumberSource.AddressBookSearch))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler);

        // Commands created without a canExecute observable can always run; CommandTransferCall
        // takes a held participant id and CommandConsultationCall takes a phone number.
        CommandHangupCall = ReactiveCommand.CreateFromTask(HangupCallAsync);
        CommandHoldCall = ReactiveCommand.CreateFromTask(HoldAsync, isConnectedObservable);
        CommandForwardCall = ReactiveCommand.CreateFromTask(ForwardCallAsync, canForwardCall);
        CommandTransferCall = ReactiveCommand.CreateFromTask<string>(TransferCallAsync);
        CommandConsultationCall = ReactiveCommand.CreateFromTask<string>(ConsultationCallAsync);
        CommandTransferConsultationCall = ReactiveCommand.CreateFromTask(TransferConsultationCallAsync, isConsultationCallConnectedObservable);
        CommandSaveNote = ReactiveCommand.CreateFromTask(SaveNoteAsync);
    }

    /// <summary>
    /// Keeps a favorite only if it holds user content whose user is neither the signed-in user nor
    /// the peer of this call. Other content types are rejected.
    /// </summary>
    private bool FilterFavorites(OneHubFavorite favorite)
    {
        if (favorite.Content is not OneHubUserFavoriteContent favoriteContent)
        {
            return false;
        }

        if (_oneHubMeService.IsUserMe(favoriteContent.User.Id))
        {
            return false;
        }

        if (favoriteContent.User.Id == _callParticipantProxy.PeerUserId)
        {
            return false;
        }

        return true;
    }

    private void Search(string searchTerm)
    {
        _searchService.Search(searchTerm, string.Empty, false, true);
    }

    private async Task HangupCallAsync()
    {
        await _phoneService.HangupCallAsync(_callParticipantId);
    }

    private async Task HoldAsync()
    {
        await _phoneService.HoldAsync(_callParticipantId);
    }

    private async Task ForwardCallAsync()
    {
        // Forwards to the typed search term; canForwardCall enables the command only while that
        // term is a valid number.
        await _phoneService.ForwardAsync(_callParticipantId, SearchTerm!, PhoneNumberSource.AddressBookSearch, null);
    }

    private async Task TransferCallAsync(string callParticipantIdOnHold)
    {
        await _phoneService.TransferAsync(_callParticipantId, callParticipantIdOnHold);
    }

    private async Task ConsultationCallAsync(string phoneNumber)
    {
        // Dials the given number as a consultation tied to this participant, tagged as a direct
        // dial.
        await _phoneService.PlaceConsultationCallAsync(phoneNumber, _callParticipantId, PhoneNumberSource.OneHubDirectDial);
    }

    private async Task TransferConsultationCallAsync()
    {
        await _phoneService.TransferConsultationCallAsync(_callParticipantId);
    }

    private async Task SaveNoteAsync()
    {
        // Stores the note under the call-data key "Note" using the proxy's UciCallId rather than
        // the participant id.
        await _oneHubCallService.SetCallDataAsync(_callParticipantProxy!.UciCallId, "Note", Note!);
    }

    /// <summary>
    /// The _disposed guard makes repeat calls only reach base. Subscriptions are disposed first, so
    /// the pipelines stop before the proxy they observe is disposed and cleared.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp?.Dispose();

                _callParticipantProxy?.Dispose();
                _callParticipantProxy = null;

                CommandHangupCall?.Dispose();
                CommandHoldCall?.Dispose();
                CommandTransferCall?.Dispose();
                CommandConsultationCall?.Dispose();
                CommandSaveNote?.Dispose();
                CommandForwardCall?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
