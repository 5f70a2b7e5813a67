/*
 * Backs the conference menu of the floating call manager: a list of consultation targets plus
 * commands to consult, start, add to, join or leave a conference. SearchTerm drives two
 * subscriptions, one that asks the search service to search and one that decides whether the list
 * shows search results or the user's favorites. Each command acts on the call group's primary
 * participant through the phone service. Its can-execute state follows either the group's call
 * state or the primary participant's conference-possible flag. Both SearchTerm subscriptions sit
 * in _cleanUp and end on dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Helpers;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Favorite;
using CYTEREN.Domain.Services.Favorite.Models;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Search;
using CYTEREN.Domain.Services.Search.Models;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using EntityStatusGroup = CYTEREN.UI.Models.EntityStatusGroup;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Conference;

public class ConferenceActionMenuViewModel : DisposableReactiveObject
{
    #region Private Fields
    /// <summary>
    /// Holds both SearchTerm subscriptions so Dispose can end them together.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = new();
    private bool _disposed;
    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
    private readonly IPhoneService _phoneService;
    private readonly IOneHubMeService _oneHubMeService;
    private readonly ISearchService _searchService;
    /// <summary>
    /// Filled by Bind on the main thread scheduler and exposed as StatusFieldViewModels. It is
    /// assigned through the out parameter inside the constructor's pipeline, which is why it has no
    /// initializer.
    /// </summary>
    private readonly ReadOnlyObservableCollection<ConsultationEntityStatusFieldViewModel> _statusFieldViewModels;
    private readonly CallGroupProxy _callGroupProxy;
    #endregion


    #region Public Properties
    public ReadOnlyObservableCollection<ConsultationEntityStatusFieldViewModel> StatusFieldViewModels => _statusFieldViewModels;
    [Reactive] public string SearchTerm { get; set; }
    public ReactiveCommand<Unit, Unit> CommandConsultationCall { get; }
    public ReactiveCommand<Unit, Unit> CommandStartConferenceWithParkedCalls { get; }
    public ReactiveCommand<Unit, Unit> CommandAddToConference { get; }
    public ReactiveCommand<Unit, Unit> CommandStartConference { get; }
    public ReactiveCommand<Unit, Unit> CommandJoinConference { get; }
    public ReactiveCommand<Unit, Unit> CommandLeaveConference { get; }
    #endregion


    #region Constructor
    public ConferenceActionMenuViewModel(CallGroupProxy callGroupProxy, IPhoneService phoneService = null, IOneHubFavoriteService oneHubFavoriteService = null, IOneHubMeService oneHubMeService = null, ISearchService searchService = null, IScheduler scheduler = null)
    {
        oneHubFavoriteService = oneHubFavoriteService.EnsureService();
        _phoneService = phoneService.EnsureService();
        _oneHubMeService = oneHubMeService.EnsureService();
        _searchService = searchService.EnsureService();

        _callGroupProxy = callGroupProxy;

        // Runs a search only for terms that pass IsValidSearchTerm, and only after 250 ms without
        // further typing, so typing "abc" quickly yields a single search for "abc". A passed
        // scheduler replaces the taskpool scheduler here.
        this.WhenAnyValue(vm => vm.SearchTerm)
            .Where(SearchService.IsValidSearchTerm)
            .Throttle(TimeSpan.FromMilliseconds(250), scheduler ?? RxApp.TaskpoolScheduler)
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(searchTerm => _searchService.Search(searchTerm))
            .DisposeWith(_cleanUp);

        // Chooses the list source for each SearchTerm value. Any non-empty term shows the search
        // results stream, even a term that IsValidSearchTerm rejects, in which case no new search
        // is issued. An empty or null term shows favorites. Switch drops the previous source when
        // the term changes, and DisposeMany disposes view models that leave the bound list.
        this
            .WhenAnyValue(vm => vm.SearchTerm)
            .Select(searchTerm =>
            {
                //If search term is provided, the search results are shown
                if (!string.IsNullOrEmpty(searchTerm))
                {
                    // Results without phone numbers are dropped, and the descending sort on a
                    // boolean puts user entries (true) ahead of all others.
                    return _searchService.SearchResults()
                        .Transform(searchResult => ConsultationEntityStatusFieldViewModel.CreateInstance(searchResult, callGroupProxy.PrimaryCallParticipantId, true))
                        .Filter(vm => vm.PhoneNumbers.Count > 0)
                        .Sort(SortExpressionComparer<ConsultationEntityStatusFieldViewModel>.Descending(vm => vm.EntityStatusViewModel?.Group == EntityStatusGroup.User));
                }
                
                // Flattens every favorite group into single favorites keyed by favorite Id and
                // keeps those FilterFavorites accepts. It orders them by name, then builds view
                // models asynchronously and drops any that come back null.
                return oneHubFavoriteService
                    .Connect()
                    .TransformMany(favoriteGroup => favoriteGroup.Favorites, favorite => favorite.Id)
                    .Filter(FilterFavorites)
                    .Sort(SortExpressionComparer<OneHubFavorite>.Ascending(favorite => favorite.Name))
                    .TransformAsync(favorite => ConsultationEntityStatusFieldViewModel.CreateInstanceAsync(favorite, callGroupProxy.PrimaryCallParticipantId, true))
                    .Filter(vm => vm != null);
            })
            .Switch()
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _statusFieldViewModels)
            .DisposeMany()
            .SubscribeWithErrorLogging(_logger, "Error in search results observable pipeline")
            .DisposeWith(_cleanUp);
        
        // IsConferencePossible is watched on the primary participant. The parked-call and
        // ongoing-conference checks below are read only when this value emits, not when those
        // phone service states change.
        var canExecuteConferenceStateChange = _callGroupProxy
            .WhenAnyValue(callGroup => callGroup.PrimaryCallParticipantProxy.IsConferencePossible);
        var callStateObservable = _callGroupProxy.WhenAnyValue(callGroup => callGroup.CallState);
        
        var canExecuteStartConferenceWithParkedCalls = canExecuteConferenceStateChange
            .Select(isConferencePossible => isConferencePossible && _phoneService.HasParkedCalls() && !_phoneService.IsConferenceOngoing());
        var canExecuteStartConference = canExecuteConferenceStateChange
            .Select(isConferencePossible => isConferencePossible && !_phoneService.IsConferenceOngoing());
        // Join is enabled only while the conference is on hold, and leave only while in the
        // conference. Add is enabled only for a basic call on hold while some conference is
        // ongoing.
        var canExecuteJoinConference = callStateObservable
            .Select(callState => callState == OneHubCallState.ConferenceOnHold);
        var canExecuteLeaveConference = callStateObservable
            .Select(callState => callState == OneHubCallState.Conference);
        var canExecuteAddToConference = callStateObservable
            .Select(callState => callState == OneHubCallState.BasicCallOnHold && _phoneService.IsConferenceOngoing());
        
        // The consultation command has no can-execute condition and passes the current SearchTerm
        // as the call target.
        CommandConsultationCall = ReactiveCommand.CreateFromTask(ConsultationCallAsync);
        CommandStartConferenceWithParkedCalls = ReactiveCommand.CreateFromTask(StartConferenceWithParkedCallsAsync, canExecuteStartConferenceWithParkedCalls);
        CommandStartConference = ReactiveCommand.CreateFromTask(StartConferenceAsync, canExecuteStartConference);
        CommandAddToConference = ReactiveCommand.CreateFromTask(AddToConferenceAsync, canExecuteAddToConference);
        CommandJoinConference = ReactiveCommand.CreateFromTask(JoinConferenceAsync, canExecuteJoinConference);
        CommandLeaveConference = ReactiveCommand.CreateFromTask(LeaveConferenceAsync, canExecuteLeaveConference);
    }
    #endregion

    #region Host Commands Methods
    /// <summary>
    /// This method determines whether a user favorite should be displayed in the consultation list.
    /// It ensures that the suggested user is neither the current user (“me”) nor the same as the peer user in the call.
    /// This is useful to prevent users from accidentally calling themselves or calling the person they are already in a
    /// call with.
    /// </summary>
    private bool FilterFavorites(OneHubFavorite favorite)
    {
        // Only user favorites pass; other content kinds are excluded before the identity checks.
        if (favorite.Content is not OneHubUserFavoriteContent userFavoriteContent)
        {
            return false;
        }
        
        if (_oneHubMeService.IsUserMe(userFavoriteContent.User.Id))
        {
            return false;
        }

        if (userFavoriteContent.User.Id == _callGroupProxy.PrimaryCallParticipantProxy.PeerUserId)
        {
            return false;
        }

        return true;
    }

    private async Task ConsultationCallAsync()
    {
        _ = await _phoneService.PlaceConsultationCallAsync(SearchTerm, _callGroupProxy.PrimaryCallParticipantId);
    }
    
    private async Task StartConferenceWithParkedCallsAsync()
    {
        // The returned id collection is extended with the primary participant, so a group with
        // parked calls A and B yields a conference of A, B and the current call.
        var parkedCallParticipantIds = await _phoneService.GetParkedCallParticipantIdsAsync();
        parkedCallParticipantIds.Add(_callGroupProxy.PrimaryCallParticipantId);
        await _phoneService.ConferenceAsync(parkedCallParticipantIds);
    }
    
    private async Task StartConferenceAsync()
    {
        await _phoneService.ConferenceAsync([_callGroupProxy.PrimaryCallParticipantId]);
    }
    
    private async Task AddToConferenceAsync()
    {
        // The conference id is looked up when the command runs; the can-execute check only tested
        // that some conference is ongoing.
        var conferenceId = _phoneService.GetRunningConferenceCallGroupId();
        await _phoneService.TransferToConferenceAsync(conferenceId, _callGroupProxy.PrimaryCallParticipantId);
    }
    
    private async Task JoinConferenceAsync()
    {
        await _phoneService.JoinConferenceAsync(_callGroupProxy.PrimaryCallParticipantId);
    }
    
    private async Task LeaveConferenceAsync()
    {
        await _phoneService.LeaveConferenceCallAsync(_callGroupProxy.PrimaryCallParticipantId);
    }
    #endregion

    #region DisposableReactiveObject
    /// <summary>
    /// Subscriptions in _cleanUp end before the commands are disposed. The search service, whether
    /// passed in or supplied by EnsureService, is disposed here as well.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp?.Dispose();
                CommandConsultationCall?.Dispose();
                CommandStartConferenceWithParkedCalls?.Dispose();
                CommandStartConference?.Dispose();
                CommandJoinConference?.Dispose();
                CommandLeaveConference?.Dispose();
                CommandAddToConference?.Dispose();
                _searchService?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
    #endregion
}
