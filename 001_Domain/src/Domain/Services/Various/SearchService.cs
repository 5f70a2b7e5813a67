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
using CYTEREN.Domain.Services.Various.Interfaces;
using CYTEREN.Domain.Models.Uci.AddressBook;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.WCF.Model;
using CYTEREN.Domain.WCF.Services.Interfaces;
using NLog;
using Splat;

namespace CYTEREN.Domain.Services.Various
{
    public class SearchService : AsyncQueue<Func<Task>>, ISearchService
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


        private readonly ISourceList<UciUser> _uciUserResults = new SourceList<UciUser>();
        private readonly ISourceList<ResolvedContact> _addressBookResults = new SourceList<ResolvedContact>();
        private readonly ISourceList<ResolvedContact> _outlookResults = new SourceList<ResolvedContact>();

        private readonly ISubject<string> _searchFinished = new ReplaySubject<string>(1);
        public IObservable<string> SearchFinished => _searchFinished.AsObservable();

        public SearchService(IUciAccountService uciAccountService = null, IUciUserStateService uciUserStateService = null, IRestContactsService restContactsService = null, IWcfService wcfService = null)
        {
            _logger = NLogConfigurator.GetLogger4CurrentClass();

            _uciAccountService = uciAccountService ?? Locator.Current.GetService<IUciAccountService>();
            _uciUserStateService = uciUserStateService ?? Locator.Current.GetService<IUciUserStateService>();
            _restContactsService = restContactsService ?? Locator.Current.GetService<IRestContactsService>();
            _wcfService = wcfService ?? Locator.Current.GetService<IWcfService>();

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

        protected override async Task HandleQueuedObjectAsync(Func<Task> queuedObject)
        {
            await queuedObject();
        }

        public void Search(string searchTerm, string searchId, bool includeOutlook = true)
        {
            CancellationToken token;

            lock (_lock)
            {
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource = new CancellationTokenSource();
                token = _cancellationTokenSource.Token;
            }

            Enqueue(() => SearchAsync(searchTerm, searchId, includeOutlook, token));
        }

        private async Task SearchAsync(string searchTerm, string searchId, bool includeOutlook, CancellationToken token)
        {
            _logger.Debug("Starting to search...");

            try
            {
                token.ThrowIfCancellationRequested();
                await ClearSearchResults();
                token.ThrowIfCancellationRequested();

                if (string.IsNullOrEmpty(searchTerm))
                {
                    return;
                }

                var searchTasks = new List<Task>
                {
                    SearchUsersAsync(searchTerm, token),
                    SearchAddressBookContactsAsync(searchTerm, token),
                };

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

                var uciUserStates = await _uciUserStateService.GetUciUserStatesAsync(accountIds, true);

                _logger.Debug($"Found {uciUserStates.Count} uci user states.");

                var uciUsers = new List<UciUser>();

                foreach (var uciUserState in uciUserStates)
                {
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

                _uciUserResults.AddRange(uciUsers);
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

                var resolvedContacts = await SearchAddressBookEntriesAsync(null, searchTerm, 0, token);

                token.ThrowIfCancellationRequested();

                if (resolvedContacts == null)
                {
                    return;
                }

                _logger.Debug($"Found {resolvedContacts.Count} resolved contacts.");

                _addressBookResults.AddRange(resolvedContacts);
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
                var wcfContacts = await _wcfService.FindContactsByNameAsync(searchTerm, token);

                token.ThrowIfCancellationRequested();

                if (wcfContacts == null)
                {
                    return;
                }

                var resolvedContacts = new List<ResolvedContact>();

                foreach (var wcfContact in wcfContacts)
                {
                    var resolvedContact = new ResolvedContact
                    {
                        FirstName = wcfContact.FirstName,
                        LastName = wcfContact.LastName,
                        Company = wcfContact.Company,
                        IsOutlookContact = true,
                    };
                    resolvedContact.EMailAddresses.AddRange(wcfContact.EMailAddresses);
                    resolvedContact.PhoneNumbers.AddRange(wcfContact.PhoneNumbers.Select(wcfPhoneNumber => new UciPhoneNumber(wcfPhoneNumber.Number, ToUciPhoneNumberType(wcfPhoneNumber.NumberType))));
                    resolvedContact.FaxNumbers.AddRange(wcfContact.FaxNumbers.Select(wcfPhoneNumber => new UciPhoneNumber(wcfPhoneNumber.Number, ToUciPhoneNumberType(wcfPhoneNumber.NumberType))));

                    resolvedContacts.Add(resolvedContact);
                    token.ThrowIfCancellationRequested();
                }

                _logger.Debug($"Found {wcfContacts.Count} resolved contacts.");

                _outlookResults.AddRange(resolvedContacts);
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
            var resolvedContacts = await _restContactsService.SearchAddressBookEntriesWithDetailsAsync(searchTerm, page, PageSize, tagIds);
            token.ThrowIfCancellationRequested();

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

        // the Outlook add-in's number types by name; its FaxHome/FaxOther are faxes here
        private static UciPhoneNumberType ToUciPhoneNumberType(UccPhoneNumberType numberType) =>
            Enum.TryParse(numberType.ToString(), out UciPhoneNumberType result) ? result : UciPhoneNumberType.PhoneNumberFax;

        private async Task ClearSearchResults()
        {
            if (_uciUserResults.Items.Any())
            {
                await _uciUserStateService.UnsubscribeUserStatesByAccountIdAsync(_uciUserResults.Items.Select(x => x.AccountId).ToList());
            }

            _uciUserResults.Clear();
            _addressBookResults.Clear();
            _outlookResults.Clear();
        }

        public override void Dispose()
        {
            _cancellationTokenSource?.Dispose();
            _uciUserResults?.Dispose();
            _addressBookResults?.Dispose();
            _outlookResults?.Dispose();

            base.Dispose();
        }
    }
}
