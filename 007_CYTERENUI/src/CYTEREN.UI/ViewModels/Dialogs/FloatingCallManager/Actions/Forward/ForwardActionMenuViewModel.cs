/*
 * Builds the view model behind the forward menu of a call. The menu offers contacts to forward the
 * call to and lets the user forward it to a typed phone number. SearchTerm drives three pipelines.
 * A throttled search runs on the search service. The bound list shows search results while a term
 * is typed and the filtered, name-sorted favorites while it is empty. A validity check on the term
 * enables or disables the forward command. All subscriptions are collected in _cleanUp and
 * released in Dispose.
 */
using DynamicData;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Favorite;
using CYTEREN.Domain.Services.Favorite.Models;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Search;
using CYTEREN.Domain.Utils;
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

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Forward
{
    public class ForwardActionMenuViewModel : DisposableReactiveObject
    {
        private bool _disposed;
        private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly IOneHubMeService _oneHubMeService;
        private readonly IPhoneService _phoneService;
        private readonly ISearchService _searchService;
        /// <summary>
        /// Filled by the Bind call in the constructor; it is a read-only view of the list that the
        /// list pipeline keeps up to date on the main-thread scheduler.
        /// </summary>
        private readonly ReadOnlyObservableCollection<ForwardEntityStatusFieldViewModel> _statusFieldViewModels;
        private readonly CallGroupProxy _callGroupProxy;

        public ReadOnlyObservableCollection<ForwardEntityStatusFieldViewModel> StatusFieldViewModels => _statusFieldViewModels;

        /// <summary>
        /// Every change is observed by all three pipelines in the constructor; WhenAnyValue also
        /// emits the initial null, so the favorites list is shown as soon as the view model exists.
        /// </summary>
        [Reactive]
        public string SearchTerm { get; set; }

        public ReactiveCommand<Unit, Unit> CommandForwardCall { get; }

        /// <summary>
        /// Optional services are resolved through ValidateUtils.EnsureService. A scheduler, when
        /// passed, replaces both the task-pool and the main-thread scheduler in the search and list
        /// pipelines.
        /// </summary>
        public ForwardActionMenuViewModel(
            CallGroupProxy callGroupProxy,
            IOneHubFavoriteService oneHubFavoriteService = null,
            IOneHubMeService oneHubMeService = null,
            IPhoneService phoneService = null,
            IPhoneNumberConverterService phoneNumberConverterService = null,
            ISearchService searchService = null,
            IScheduler scheduler = null)
        {
            _oneHubMeService = ValidateUtils.EnsureService(oneHubMeService);
            _phoneService = ValidateUtils.EnsureService(phoneService);
            _searchService = ValidateUtils.EnsureService(searchService);
            oneHubFavoriteService = ValidateUtils.EnsureService(oneHubFavoriteService);
            phoneNumberConverterService = ValidateUtils.EnsureService(phoneNumberConverterService);
            _callGroupProxy = callGroupProxy;

            // search pipeline
            this.WhenAnyValue(vm => vm.SearchTerm)
                .Where(SearchService.IsValidSearchTerm)
                .Throttle(TimeSpan.FromMilliseconds(250), scheduler ?? RxApp.TaskpoolScheduler)
                .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                .Subscribe(searchTerm => _searchService.Search(searchTerm, string.Empty, true, true))
                .DisposeWith(_cleanUp);

            // Each term value picks a source. A non-empty term picks the search results; null or
            // "" picks the favorites. The result is a stream of change-set streams that Switch
            // flattens below.
            this.WhenAnyValue(vm => vm.SearchTerm)
                .Select(searchTerm => !string.IsNullOrEmpty(searchTerm)
                    ? _searchService
                        .SearchResults()
                        .Transform(searchResult => ForwardEntityStatusFieldViewModel.CreateInstance(searchResult, callGroupProxy.PrimaryCallParticipantId))
                        .Filter(vm => vm.PhoneNumbers.Count > 0)
                        .Sort(SortExpressionComparer<ForwardEntityStatusFieldViewModel>.Descending(vm => vm.EntityStatusViewModel?.Group == EntityStatusGroup.User), resetThreshold: 50)
                    : oneHubFavoriteService
                        .Connect()
                        .TransformMany(favoriteGroup => favoriteGroup.Favorites, favorite => favorite.Id)
                        .Filter(FilterFavorites)
                        .Sort(SortExpressionComparer<OneHubFavorite>.Ascending(favorite => favorite.Name), resetThreshold: 50)
                        .TransformAsync(favorite => ForwardEntityStatusFieldViewModel.CreateInstanceAsync(favorite, callGroupProxy.PrimaryCallParticipantId))
                        .Filter(vm => vm is not null))
                .Switch()
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Bind(out _statusFieldViewModels, 25)
                .DisposeMany()
                .SubscribeWithErrorLogging(_logger, "Error in search results observable pipeline")
                .DisposeWith(_cleanUp);

            // Serves as the can-execute condition of CommandForwardCall. It re-checks the term as
            // a dial-in number 150 ms after it stops changing, so the command is enabled only
            // while the term parses as a valid number.
            IObservable<bool> isValidPhoneNumberObservable =
                this.WhenAnyValue(x => x.SearchTerm)
                    .Throttle(TimeSpan.FromMilliseconds(150))
                    .Select(searchTerm => phoneNumberConverterService.IsValidPhoneNumber(searchTerm, PhoneNumberSource.DialIn))
                    .ObserveOn(scheduler ?? RxApp.MainThreadScheduler);

            CommandForwardCall = ReactiveCommand.CreateFromTask(ForwardCallAsync, isValidPhoneNumberObservable);
        }

        /// <summary>
        /// Keeps only user favorites, and skips the signed-in user and the peer of the primary call
        /// participant, so the list never offers to forward the call to either side of it.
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
        /// Forwards the primary participant's call to the raw SearchTerm text, not to a selected
        /// row.
        /// </summary>
        private async Task ForwardCallAsync()
        {
            await _phoneService.ForwardAsync(_callGroupProxy.PrimaryCallParticipantProxy.CallParticipantId, SearchTerm);
        }

        /// <summary>
        /// The _disposed flag makes repeated calls release resources once; base.Dispose still runs
        /// on each call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _cleanUp?.Dispose();
                    CommandForwardCall?.Dispose();
                    _searchService?.Dispose();
                }
                _disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
