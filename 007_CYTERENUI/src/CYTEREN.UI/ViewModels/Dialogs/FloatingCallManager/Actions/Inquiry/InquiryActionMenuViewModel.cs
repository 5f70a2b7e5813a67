/*
 * Builds the view model behind the inquiry menu of a call. From this menu the user can hold the
 * primary participant, forward the call, place a consultation call to a typed number, or transfer
 * the call to a participant who is on hold. Like the forward menu, SearchTerm drives a throttled
 * search, a list that switches between search results and filtered favorites, and a phone-number
 * check that enables forwarding. A further pipeline keeps ParkedParticipants in sync with every
 * on-hold participant across all call groups of the phone service. Every subscription lives in
 * _cleanUp until Dispose.
 */
using DynamicData;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Favorite;
using CYTEREN.Domain.Services.Favorite.Models;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Search;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using SolvaRia.Utils.Utils;
using CYTEREN.Utils.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Inquiry
{
    public class InquiryActionMenuViewModel : DisposableReactiveObject
    {
        private bool _disposed;
        private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly IPhoneService _phoneService;
        private readonly IOneHubMeService _oneHubMeService;
        private readonly ISearchService _searchService;
        /// <summary>
        /// Filled by the on-hold pipeline; it supplies the targets whose ids CommandTransferCall
        /// takes.
        /// </summary>
        private readonly ReadOnlyObservableCollection<CallParticipant> _parkedParticipants;
        /// <summary>
        /// Bound by the list pipeline; unlike the forward menu, its rows are created with false as
        /// the third argument.
        /// </summary>
        private readonly ReadOnlyObservableCollection<ConsultationEntityStatusFieldViewModel> _statusFieldViewModels;
        private readonly CallGroupProxy _callGroupProxy;

        public ReadOnlyObservableCollection<CallParticipant> ParkedParticipants => _parkedParticipants;

        public ReadOnlyObservableCollection<ConsultationEntityStatusFieldViewModel> StatusFieldViewModels => _statusFieldViewModels;

        /// <summary>
        /// Drives the search, list and phone-number pipelines; its current text is also the target
        /// number for forwarding and for consultation calls.
        /// </summary>
        [Reactive]
        public string SearchTerm { get; set; }

        public ReactiveCommand<Unit, Unit> CommandHoldCall { get; }

        public ReactiveCommand<Unit, Unit> CommandForwardCall { get; }

        public ReactiveCommand<Unit, Unit> CommandPlaceConsultationCall { get; }

        /// <summary>
        /// Takes the id of the on-hold participant to transfer the primary participant to.
        /// </summary>
        public ReactiveCommand<string, Unit> CommandTransferCall { get; }

        /// <summary>
        /// Services default to null and are resolved through ValidateUtils.EnsureService. A passed
        /// scheduler is used in place of both the task-pool and the main-thread scheduler.
        /// </summary>
        public InquiryActionMenuViewModel(
            CallGroupProxy callGroupProxy,
            IPhoneService phoneService = null,
            IPhoneNumberConverterService phoneNumberConverterService = null,
            IOneHubFavoriteService oneHubFavoriteService = null,
            IOneHubMeService oneHubMeService = null,
            ISearchService searchService = null,
            IScheduler scheduler = null)
        {
            _phoneService = ValidateUtils.EnsureService(phoneService);
            _oneHubMeService = ValidateUtils.EnsureService(oneHubMeService);
            _searchService = ValidateUtils.EnsureService(searchService);
            phoneNumberConverterService = ValidateUtils.EnsureService(phoneNumberConverterService);
            oneHubFavoriteService = ValidateUtils.EnsureService(oneHubFavoriteService);
            _callGroupProxy = callGroupProxy;
            
            // call on hold

            _phoneService.Connect()
                .TransformMany(callGroup => callGroup.CallParticipants, callParticipant => callParticipant.CallParticipantId)
                .AutoRefreshOnObservable(callParticipant => callParticipant.CallStateChanged, TimeSpan.FromMilliseconds(150))
                .Filter(callParticipant => callParticipant.CallState == OneHubCallState.OnHold)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Bind(out _parkedParticipants, 25)
                .Subscribe()
                .DisposeWith(_cleanUp);

            // search pipeline

            this.WhenAnyValue(vm => vm.SearchTerm)
                .Where(SearchService.IsValidSearchTerm)
                .Throttle(TimeSpan.FromMilliseconds(250), scheduler ?? RxApp.TaskpoolScheduler)
                .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                .Subscribe(searchTerm => _searchService.Search(searchTerm, string.Empty, true, true))
                .DisposeWith(_cleanUp);

            // A non-empty term shows search results that have at least one phone number, with User
            // entries first (true sorts before false). A null or empty term shows user favorites
            // sorted by Name. Switch drops the previous source when the term flips between those
            // cases, and DisposeMany disposes rows as they leave the list.
            this.WhenAnyValue(vm => vm.SearchTerm)
                .Select(searchTerm => !string.IsNullOrEmpty(searchTerm)
                    ? _searchService
                        .SearchResults()
                        .Transform(searchResult => ConsultationEntityStatusFieldViewModel.CreateInstance(searchResult, callGroupProxy.PrimaryCallParticipantId, false))
                        .Filter(vm => vm.PhoneNumbers.Count > 0)
                        .Sort(SortExpressionComparer<ConsultationEntityStatusFieldViewModel>.Descending(vm => vm.EntityStatusViewModel?.Group == EntityStatusGroup.User), resetThreshold: 50)
                    : oneHubFavoriteService
                        .Connect()
                        .TransformMany(favoriteGroup => favoriteGroup.Favorites, favorite => favorite.Id)
                        .Filter(FilterFavorites)
                        .Sort(SortExpressionComparer<OneHubFavorite>.Ascending(favorite => favorite.Name), resetThreshold: 50)
                        .TransformAsync(favorite => ConsultationEntityStatusFieldViewModel.CreateInstanceAsync(favorite, callGroupProxy.PrimaryCallParticipantId, false))
                        .Filter(vm => vm is not null))
                .Switch()
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Bind(out _statusFieldViewModels, 25)
                .DisposeMany()
                .SubscribeWithErrorLogging(_logger, "Error in search results observable pipeline")
                .DisposeWith(_cleanUp);

            // Acts as the can-execute condition of CommandForwardCall only. It re-checks the term
            // as a dial-in number 150 ms after it stops changing.
            IObservable<bool> isValidPhoneNumberObservable =
                this.WhenAnyValue(x => x.SearchTerm)
                    .Throttle(TimeSpan.FromMilliseconds(150))
                    .Select(searchTerm => phoneNumberConverterService.IsValidPhoneNumber(searchTerm, PhoneNumberSource.DialIn))
                    .ObserveOn(scheduler ?? RxApp.MainThreadScheduler);

            CommandHoldCall = ReactiveCommand.CreateFromTask(HoldCall);
            CommandForwardCall = ReactiveCommand.CreateFromTask(ForwardCallAsync, isValidPhoneNumberObservable);
            // Has no can-execute condition, so it can run with any SearchTerm, including null or
            // empty.
            CommandPlaceConsultationCall = ReactiveCommand.CreateFromTask(PlaceConsultationCallAsync);
            CommandTransferCall = ReactiveCommand.CreateFromTask<string>(TransferCallAsync);
        }

        private async Task HoldCall()
        {
            // Holds the primary participant of the call group this menu was created for.
            await _phoneService.HoldAsync(_callGroupProxy.PrimaryCallParticipantId);
        }

        private async Task ForwardCallAsync()
        {
            await _phoneService.ForwardAsync(_callGroupProxy.PrimaryCallParticipantId, SearchTerm);
        }

        private async Task PlaceConsultationCallAsync()
        {
            // Starts a consultation call to the raw SearchTerm text, tied to the primary
            // participant.
            await _phoneService.PlaceConsultationCallAsync(SearchTerm, _callGroupProxy.PrimaryCallParticipantId);
        }

        private async Task TransferCallAsync(string callParticipantOnHoldId)
        {
            // Joins the primary participant with the chosen on-hold participant via the phone
            // service's transfer.
            await _phoneService.TransferAsync(_callGroupProxy.PrimaryCallParticipantId, callParticipantOnHoldId);
        }

        /// <summary>
        /// Same rule as the forward menu: only user favorites, and neither the signed-in user nor
        /// the primary participant's peer.
        /// </summary>
        private bool FilterFavorites(OneHubFavorite favorite)
        {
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

        /// <summary>
        /// _disposed limits the release of subscriptions, commands and the search service to the
        /// first call; base.Dispose runs on each call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _cleanUp?.Dispose();
                    CommandHoldCall?.Dispose();
                    CommandForwardCall?.Dispose();
                    CommandPlaceConsultationCall?.Dispose();
                    CommandTransferCall?.Dispose();
                    _searchService?.Dispose();
                }
                _disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
