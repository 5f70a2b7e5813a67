/*
 * Runs contact searches one at a time on a queue. Each new request cancels the token of the
 * request before it, so a queued older search stops at its next cancellation check. A search first
 * clears the previous results. It then runs the user, group, address-book and Outlook lookups at
 * the same time. Each lookup fills its own source list and also the shared keyed cache that
 * SearchResults exposes. SearchFinished then publishes the request's id, even when the search was
 * cancelled or failed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Models.Uci;
using CYTEREN.Domain.Models.Uci.Account;
using CYTEREN.Domain.Models.Uci.UserState;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.Common;
using ResolvedContact = CYTEREN.Domain.Models.Uci.AddressBook.ResolvedContact;
using CYTEREN.Domain.Services.Group;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Search.Models;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.WCF.Model;
using CYTEREN.Domain.WCF.Services.Interfaces;
using NLog;
using Splat;

namespace CYTEREN.Domain.Services.Search
{
    public class SearchService : AsyncQueue<Func<Task>>, ISearchService, Various.Interfaces.ISearchService
    {
        private const int ResultLimit = 10;
        private const int PageSize = 10;

        private readonly Logger _logger;
        private readonly object _lock = new();

        private readonly IUciAccountService _uciAccountService;
        private readonly IUciUserStateService _uciUserStateService;
        private readonly IRestContactsService _restContactsService;
        private readonly IWcfService _wcfService;

        private CancellationTokenSource _cancellationTokenSource;


        /// <summary>
        /// Raw results per source; each is cleared at the start of every search and refilled only
        /// by its own lookup.
        /// </summary>
        private readonly ISourceList<UciUser> _uciUserResults = new SourceList<UciUser>();
        private readonly ISourceList<ResolvedContact> _addressBookResults = new SourceList<ResolvedContact>();
        private readonly ISourceList<ResolvedContact> _outlookResults = new SourceList<ResolvedContact>();

        /// <summary>
        /// Combined results keyed as "user/{id}", "group/{id}" or "contact/{n}"; a second result
        /// with an existing key replaces the first through AddOrUpdate.
        /// </summary>
        private readonly ISourceCache<SearchResult, string> _searchResults = new SourceCache<SearchResult, string>(searchResult => searchResult.Key);
        private IEntityDetailsFactory _entityDetailsFactory;
        private IOneHubGroupService _oneHubGroupService;
        /// <summary>
        /// Counter behind the "contact/{n}" keys; it is never reset, so contact keys keep growing
        /// across searches (first search 1..3, next search from 4).
        /// </summary>
        private int _searchResultCount;

        /// <summary>
        /// Replays the last finished search id to late subscribers, so a view that subscribes after
        /// the search ended still learns which search finished.
        /// </summary>
        private readonly ISubject<string> _searchFinished = new ReplaySubject<string>(1);
        public IObservable<string> SearchFinished => _searchFinished.AsObservable();

        /// <summary>
        /// Each missing service except the entity details factory and group service is resolved
        /// from Splat's Locator here; those two are resolved lazily inside the lookups that need
        /// them.
        /// </summary>
        public SearchService(IUciAccountService uciAccountService = null, IUciUserStateService uciUserStateService = null, IRestContactsService restContactsService = null, IWcfService wcfService = null,
                             IEntityDetailsFactory entityDetailsFactory = null, IOneHubGroupService oneHubGroupService = null)
        {
            _entityDetailsFactory = entityDetailsFactory;
            _oneHubGroupService = oneHubGroupService;
            _logger = NLogConfigurator.GetLogger4CurrentClass();

            _uciAccountService = uciAccountService ?? Locator.Current.GetService<IUciAccountService>();
            _uciUserStateService = uciUserStateService ?? Locator.Current.GetService<IUciUserStateService>();
            _restContactsService = restContactsService ?? Locator.Current.GetService<IRestContactsService>();
            _wcfService = wcfService ?? Locator.Current.GetService<IWcfService>();

            // Called last, after every field is set, so a queued search never runs against
            // unassigned services.
            BeginQueueing();
        }

        public IObservable<IChangeSet<UciUser>> ConnectUserResults()
        {
            return _uciUserResults.Connect();
        }

        public IObservable<IChangeSet<ResolvedContact>> ConnectAddressBookResults()
        {
            return _addressBookResults.Connect();
        }

        public IObservable<IChangeSet<ResolvedContact>> ConnectOutlookResults()
        {
            return _outlookResults.Connect();
        }

        /// <summary>The users, groups and contacts the last search found, each as one result.</summary>
        public IObservable<IChangeSet<SearchResult, string>> SearchResults()
        {
            return _searchResults.Connect();
        }

        /// <summary>True for a term worth searching for: two characters or more, or none (which clears the results).</summary>
        public static bool IsValidSearchTerm(string searchTerm)
        {
            // For example "ab" gives true, "a" false, "" true (an empty search only clears
            // results) and null false.
            return searchTerm != null && searchTerm.Length is >= 2 or 0;
        }

        /// <summary>
        /// Each queued item is a whole search, awaited here before the next item is taken, so two
        /// searches never clear or fill the lists at the same time.
        /// </summary>
        protected override async Task HandleQueuedObjectAsync(Func<Task> queuedObject)
        {
            await queuedObject();
        }

        void Various.Interfaces.ISearchService.Search(string searchTerm, string searchId, bool includeOutlook)
        {
            // The explicit interface always searches users, groups and the address book; only
            // Outlook is optional.
            Search(searchTerm, searchId, true, true, includeOutlook);
        }

        /// <summary>Searches users and groups (<paramref name="includeUsers"/>) and the contacts of the address book and Outlook
        /// (<paramref name="includePhoneCalls"/>); <see cref="SearchFinished"/> names the search when it is done.</summary>
        public void Search(string searchTerm, string searchId = "", bool includeUsers = true, bool includePhoneCalls = true)
        {
            // includePhoneCalls switches the address-book and the Outlook lookups together.
            Search(searchTerm, searchId, includeUsers, includePhoneCalls, includePhoneCalls);
        }

        private void Search(string searchTerm, string searchId, bool includeUsers, bool includeContacts, bool includeOutlook)
        {
            CancellationToken token;

            // The lock makes cancelling the old source and storing the new one a single step, so
            // two concurrent callers cannot both keep a live token. The old source is cancelled
            // but not disposed.
            lock (_lock)
            {
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource = new CancellationTokenSource();
                token = _cancellationTokenSource.Token;
            }

            // The token is captured now, so this search is cancelled by the next call to Search
            // even while it waits in the queue.
            Enqueue(() => SearchAsync(searchTerm, searchId, includeUsers, includeContacts, includeOutlook, token));
        }

        private async Task SearchAsync(string searchTerm, string searchId, bool includeUsers, bool includeContacts, bool includeOutlook, CancellationToken token)
        {
            _logger.Debug("Starting to search...");

            try
            {
                // Checked before and after clearing, so a search superseded while queued neither
                // clears the newer search's results nor starts its lookups.
                token.ThrowIfCancellationRequested();
                await ClearSearchResults();
                token.ThrowIfCancellationRequested();

                // An empty term stops after clearing; the finally block still reports searchId.
                if (string.IsNullOrEmpty(searchTerm))
                {
                    return;
                }

                // All lookup tasks start before WhenAll, so they run concurrently and add to the
                // shared cache in whatever order they finish.
                var searchTasks = new List<Task>();

                if (includeUsers)
                {
                    searchTasks.Add(SearchUsersAsync(searchTerm, token));
                    searchTasks.Add(SearchGroupsAsync(searchTerm, token));
                }

                if (includeContacts)
                {
                    searchTasks.Add(SearchAddressBookContactsAsync(searchTerm, token));
                }

                if (includeOutlook)
                {
                    searchTasks.Add(SearchOutlookContactsAsync(searchTerm, token));
                }

                await Task.WhenAll(searchTasks);
            }
            catch (OperationCanceledException exception)
            {
                _logger.Warn(exception.Message);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
            finally
            {
                // Runs on success, cancellation and error alike, so a listener waiting for its
                // searchId is always answered.
                _searchFinished.OnNext(searchId);
            }
        }

        private async Task SearchUsersAsync(string searchTerm, CancellationToken token)
        {
            _logger.Debug("Starting to search...");

            try
            {
                if (_restContactsService == null)
                {
                    return;
                }

                // CompleteData asks for full account data, which is later paired with each
                // account's state.
                var accounts = await _uciAccountService.SearchAccountsAsync(searchTerm, UciUserDataSearchType.CompleteData);
                token.ThrowIfCancellationRequested();

                if (accounts == null)
                {
                    return;
                }

                if (!accounts.Any())
                {
                    return;
                }

                _logger.Debug($"Found {accounts.Count} accounts.");

                var accountIds = accounts.Select(account => account.AccountId);

                // States are fetched for all found accounts at once, and each state is matched
                // back to its account by AccountId.
                var uciUserStates = await _uciUserStateService.GetUciUserStatesAsync(accountIds, true);

                _logger.Debug($"Found {uciUserStates.Count} uci user states.");

                var uciUsers = new List<UciUser>();

                foreach (var uciUserState in uciUserStates)
                {
                    // SingleOrDefault throws if two accounts share an id; the general catch below
                    // then logs it and this lookup adds nothing.
                    UciUserData uciUserData = accounts.SingleOrDefault(account => account.AccountId == uciUserState.AccountId);

                    if (uciUserData == null)
                    {
                        _logger.Debug($"Didn't find uci user data with account id {uciUserState.AccountId}");
                        continue;
                    }

                    uciUsers.Add(new UciUser(uciUserData, uciUserState));
                    token.ThrowIfCancellationRequested();
                }

                _logger.Debug($"Uci user source list count {_uciUserResults.Count}");
                _logger.Debug($"Add {uciUsers.Count} uci users to source list.");

                // The users go into the raw list before their details are fetched, so
                // ConnectUserResults shows them before SearchResults does.
                _uciUserResults.AddRange(uciUsers);

                _entityDetailsFactory ??= Locator.Current.GetService<IEntityDetailsFactory>();

                foreach (var uciUser in uciUsers)
                {
                    // Details are fetched one user at a time, and each result is added as soon as
                    // its details arrive.
                    var userDetails = await _entityDetailsFactory.CreateUserDetailsByUserIdAsync(uciUser.AccountId.ToString());
                    token.ThrowIfCancellationRequested();
                    AddSearchResult(new SearchResult { Key = $"user/{userDetails.Id}", UserDetails = userDetails });
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        private async Task SearchAddressBookContactsAsync(string searchTerm, CancellationToken token)
        {
            _logger.Debug("Starting to search...");

            try
            {
                if (_restContactsService == null)
                {
                    return;
                }

                // Starts at page 0 with no tag filter and returns only the first page, at most
                // PageSize entries.
                var resolvedContacts = await SearchAddressBookEntriesAsync(null, searchTerm, 0, token);

                token.ThrowIfCancellationRequested();

                if (resolvedContacts == null)
                {
                    return;
                }

                _logger.Debug($"Found {resolvedContacts.Count} resolved contacts.");

                // Each contact is also added to the combined cache under a new "contact/{n}" key,
                // so two identical contacts stay separate results.
                _addressBookResults.AddRange(resolvedContacts);
                resolvedContacts.ForEach(AddSearchResult);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        private async Task SearchOutlookContactsAsync(string searchTerm, CancellationToken token)
        {
            _logger.Debug("Starting to search...");

            try
            {
                // The token goes to the WCF call as well, so a superseded Outlook query can stop
                // inside the service.
                var wcfContacts = await _wcfService.FindContactsByNameAsync(searchTerm, token);

                token.ThrowIfCancellationRequested();

                if (wcfContacts == null)
                {
                    return;
                }

                var resolvedContacts = new List<ResolvedContact>();

                foreach (var wcfContact in wcfContacts)
                {
                    // Outlook contacts are copied into the address-book contact shape and flagged
                    // as IsOutlookContact, so views can tell the two sources apart.
                    var resolvedContact = new ResolvedContact
                    {
                        FirstName = wcfContact.FirstName,
                        LastName = wcfContact.LastName,
                        Company = wcfContact.Company,
                        IsOutlookContact = true,
                    };
                    resolvedContact.EMailAddresses.AddRange(wcfContact.EMailAddresses);
                    // Phone and fax numbers keep their number; each type is converted by name
                    // through ToUciPhoneNumberType.
                    resolvedContact.PhoneNumbers.AddRange(wcfContact.PhoneNumbers.Select(wcfPhoneNumber => new UciPhoneNumber(wcfPhoneNumber.Number, ToUciPhoneNumberType(wcfPhoneNumber.NumberType))));
                    resolvedContact.FaxNumbers.AddRange(wcfContact.FaxNumbers.Select(wcfPhoneNumber => new UciPhoneNumber(wcfPhoneNumber.Number, ToUciPhoneNumberType(wcfPhoneNumber.NumberType))));

                    resolvedContacts.Add(resolvedContact);
                    token.ThrowIfCancellationRequested();
                }

                _logger.Debug($"Found {wcfContacts.Count} resolved contacts.");

                _outlookResults.AddRange(resolvedContacts);
                resolvedContacts.ForEach(AddSearchResult);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        private async Task<List<ResolvedContact>> SearchAddressBookEntriesAsync(List<string> tagIds, string searchTerm, int page, CancellationToken token)
        {
            // The service is asked for one page of PageSize entries; with page 0 and PageSize 10
            // that is the first ten matches.
            var resolvedContacts = await _restContactsService.SearchAddressBookEntriesWithDetailsAsync(searchTerm, page, PageSize, tagIds);
            token.ThrowIfCancellationRequested();

            // A null reply is passed on as null, and the caller then adds nothing.
            if (resolvedContacts == null)
            {
                return null;
            }

            if (!resolvedContacts.Any())
            {
                return resolvedContacts;
            }

            if (resolvedContacts.Count < PageSize)
            {
                return resolvedContacts;
            }

            if (resolvedContacts.Count >= PageSize)
            {
                return resolvedContacts;
            }

            page++;

            _logger.Debug($"Search {page} completed, found {resolvedContacts.Count} resolved contacts.");

            return await SearchAddressBookEntriesAsync(tagIds, searchTerm, page, token);
        }

        private async Task SearchGroupsAsync(string searchTerm, CancellationToken token)
        {
            try
            {
                // Both services are resolved on first use and then kept in their fields for later
                // searches.
                _oneHubGroupService ??= Locator.Current.GetService<IOneHubGroupService>();
                _entityDetailsFactory ??= Locator.Current.GetService<IEntityDetailsFactory>();

                // Groups are matched by name or by code.
                var groups = await _oneHubGroupService.SearchGroupsAsync(searchTerm, OneHubGroupSearchType.Name, OneHubGroupSearchType.Code);
                token.ThrowIfCancellationRequested();

                // As with users, details are fetched per group, and each group becomes a result as
                // soon as its details are ready.
                foreach (var group in groups)
                {
                    var groupDetails = await _entityDetailsFactory.CreateGroupDetailsAsync(group.Id);
                    token.ThrowIfCancellationRequested();
                    AddSearchResult(new SearchResult { Key = $"group/{group.Id}", GroupDetails = groupDetails });
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        private void AddSearchResult(ResolvedContact resolvedContact)
        {
            // Wraps the contact in the Common.ResolvedContact type and gives it a fresh key.
            // Interlocked keeps keys unique while the address-book and Outlook lookups add at the
            // same time.
            AddSearchResult(new SearchResult { Key = $"contact/{Interlocked.Increment(ref _searchResultCount)}", ResolvedContact = new Common.ResolvedContact(resolvedContact) });
        }

        private void AddSearchResult(SearchResult searchResult)
        {
            _searchResults.AddOrUpdate(searchResult);
        }

        // the Outlook add-in's number types by name; its FaxHome/FaxOther are faxes here
        private static UciPhoneNumberType ToUciPhoneNumberType(UccPhoneNumberType numberType) =>
            Enum.TryParse(numberType.ToString(), out UciPhoneNumberType result) ? result : UciPhoneNumberType.PhoneNumberFax;

        /// <summary>
        /// Runs at the start of each search from the queue, so it only ever clears the results of
        /// the previous search.
        /// </summary>
        private async Task ClearSearchResults()
        {
            // Before the user list is emptied, the previous users' states are released through
            // UnsubscribeUserStatesByAccountIdAsync with their account ids. If that call throws,
            // the lists are not cleared and SearchAsync logs the error.
            if (_uciUserResults.Items.Any())
            {
                await _uciUserStateService.UnsubscribeUserStatesByAccountIdAsync(_uciUserResults.Items.Select(x => x.AccountId).ToList());
            }

            _uciUserResults.Clear();
            _addressBookResults.Clear();
            _outlookResults.Clear();
            _searchResults.Clear();
        }

        public override void Dispose()
        {
            // The current cancellation source is disposed without being cancelled first.
            _cancellationTokenSource?.Dispose();
            _uciUserResults?.Dispose();
            _addressBookResults?.Dispose();
            _outlookResults?.Dispose();
            _searchResults.Dispose();

            // Runs after the lists and cache are disposed.
            base.Dispose();
        }
    }
}
