/*
 * Backs a forward menu for one call participant. It offers favorites from function keys and live
 * search results, each wrapped as a ForwardEntityStatusFieldViewModel tied to the participant's
 * call. Favorites come from a filtered, position-sorted function key stream. Search results merge
 * address book, ConnectOutlookResults and user results, keeping only contacts that have a number.
 * Typing into SearchTerm triggers a throttled search, while ForwardCallCommand forwards the call
 * to whatever text SearchTerm holds, and Dispose tears down the pipelines, the command and the
 * search service itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Models.Uci.AddressBook;
using CYTEREN.Domain.Models.Uci.FunctionKeys;
using CYTEREN.Domain.Services.Phone.Interfaces;
using CYTEREN.Domain.Services.Various.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.UI.Models.Proxies;
using Splat;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions
{
    public class ForwardActionMenuViewModel : Base.CallGroupActionMenuViewModel
    {
        private readonly IDisposable _favoritesSubscribe;
        private readonly IDisposable _searchResultsSubscribe;
        private readonly IDisposable _searchSubscribe;
        private readonly IPhoneService _phoneService;
        private readonly CYTEREN.Domain.Services.Uci.Interfaces.IUciConnectionService _uciConnectionService;
        private readonly ISearchService _searchService;
        private readonly CallParticipantProxy _callParticipantProxy;
        private readonly ReadOnlyObservableCollection<ForwardEntityStatusFieldViewModel> _favorites;
        private readonly ReadOnlyObservableCollection<ForwardEntityStatusFieldViewModel> _searchResults;

        private bool _disposed;

        public ReadOnlyObservableCollection<ForwardEntityStatusFieldViewModel> Favorites => _favorites;
        public ReadOnlyObservableCollection<ForwardEntityStatusFieldViewModel> SearchResults => _searchResults;
        [Reactive] public string SearchTerm { get; set; }
        public ReactiveCommand<Unit, Unit> ForwardCallCommand { get; }

        /// <summary>
        /// The fields read by FilterFavorites are assigned before the function key subscription
        /// starts, because Filter can run for existing keys as soon as Subscribe is called. Any
        /// service left null is looked up from Splat.
        /// </summary>
        public ForwardActionMenuViewModel(CallParticipantProxy callParticipantProxy, IPhoneService phoneService = null, ISearchService searchService = null, IUciConnectionService uciConnectionService = null, IUciFunctionKeyService uciFunctionKeyService = null, IScheduler scheduler = null)
        {
            _callParticipantProxy = callParticipantProxy;
            _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();
            _uciConnectionService = uciConnectionService ?? Locator.Current.GetService<CYTEREN.Domain.Services.Uci.Interfaces.IUciConnectionService>();
            _searchService = searchService ?? Locator.Current.GetService<ISearchService>();
            uciFunctionKeyService ??= Locator.Current.GetService<IUciFunctionKeyService>();

            // Transform builds one view model per key, and DisposeMany disposes each one when its
            // key leaves the list or the subscription ends. The 25 passed to Bind is the batch
            // size above which the bound collection is reset.
            _favoritesSubscribe = uciFunctionKeyService?.Connect()
                    .Filter(FilterFavorites)
                    .Sort(SortExpressionComparer<UciFunctionKey>.Ascending(x => x.Position))
                    .Transform(uciFunctionKey => new ForwardEntityStatusFieldViewModel(callParticipantProxy.CallParticipantId, uciFunctionKey, uciConnectionService))
                    .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                    .Bind(out _favorites, 25)
                    .DisposeMany()
                    .Subscribe();

            // Address book and ConnectOutlookResults contacts without a number are dropped, while
            // user results skip that filter. Everything is moved to the main thread before
            // binding, and DisposeMany releases view models as results are replaced.
            _searchResultsSubscribe = _searchService?
                .ConnectAddressBookResults().Merge(_searchService.ConnectOutlookResults())
                .Filter(x => x.HasNumber)
                .Transform(resolvedContact => new ForwardEntityStatusFieldViewModel(callParticipantProxy.CallParticipantId, resolvedContact, uciConnectionService))
                .Merge(_searchService.ConnectUserResults()
                    .Transform(uciUser => new ForwardEntityStatusFieldViewModel(callParticipantProxy.CallParticipantId, uciUser, uciConnectionService))
                    .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                    .DisposeMany())
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Bind(out _searchResults, 25)
                .DisposeMany()
                .Subscribe();

            // A term passes when it is null, empty or at least two characters long and does not
            // parse as an int. So "a" and "1234" are skipped, "ab" is searched, and a digit string
            // too long for int is also searched. Throttle then forwards only the last term after
            // 750 ms without changes.
            _searchSubscribe = this.WhenAnyValue(x => x.SearchTerm)
                .Where(searchTerm => (string.IsNullOrEmpty(searchTerm) || searchTerm.Length >= 2) && !int.TryParse(searchTerm, out _))
                .Throttle(TimeSpan.FromMilliseconds(750), scheduler ?? RxApp.TaskpoolScheduler)
                .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                .Subscribe(Search);

            ForwardCallCommand = ReactiveCommand.Create(ForwardCall);
        }

        /// <summary>
        /// Keeps only Tel and User keys, drops any key carrying the user's own Jabber id, and drops
        /// User keys for the peer already on this call. Tel keys are kept even if they match the
        /// peer.
        /// </summary>
        private bool FilterFavorites(UciFunctionKey uciFunctionKey)
        {
            var isTelKey = uciFunctionKey.KeyType == UciFunctionKeyType.Tel;
            var isUserKey = uciFunctionKey.KeyType == UciFunctionKeyType.User;

            if (!isTelKey && !isUserKey) return false;

            if (_uciConnectionService.IsOwnJabberId(uciFunctionKey.JabberId)) return false;
            if (!isTelKey && uciFunctionKey.JabberId.Equals(_callParticipantProxy.PeerJabberId)) return false;
            return true;
        }

        /// <summary>
        /// Results are consumed through the Connect streams bound in the constructor.
        /// </summary>
        private void Search(string searchTerm)
        {
            _searchService.Search(searchTerm, string.Empty, true);
        }

        /// <summary>
        /// Forwards to the raw SearchTerm text, so a typed number goes straight to the phone
        /// service with source Unknown. Null or empty terms are passed on as they are.
        /// </summary>
        private void ForwardCall()
        {
            _phoneService.Forward(_callParticipantProxy.CallParticipantId, SearchTerm, PhoneNumberSource.Unknown);
        }

        /// <summary>
        /// Besides its own subscriptions and command, this also disposes the search service,
        /// including one obtained from the locator.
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
                    ForwardCallCommand?.Dispose();

                    _searchService?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
