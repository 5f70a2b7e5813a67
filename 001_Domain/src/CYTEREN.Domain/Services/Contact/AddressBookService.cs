/*
 * Keeps a paged, filtered cache of address book contacts fetched from a REST contacts service, and
 * fetches only while the REST connection is known to be up. Each load request is wrapped as an
 * async delegate and enqueued on the AsyncQueue base, whose HandleQueuedObjectAsync just awaits
 * it. Each request gets a cancellation token that is registered under a lock, so ClearCache can
 * cancel pending requests. Connection events drive the state: a REST connect triggers a reload,
 * and a REST or UCI disconnect clears everything. Subscribers watch the cache through
 * ConnectContacts.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using NLog;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Contact.Models;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Rest.Interfaces;

namespace CYTEREN.Domain.Services.Contact
{
    /// <summary>The contacts of the address book, a page at a time, as the filter selects them.</summary>
    /// <seealso cref="AsyncQueue{T}" />
    /// <seealso cref="IAddressBookService" />
    /// <seealso cref="CYTEREN.Domain.Services.Events.Interfaces.IEventReceiver" />
    public class AddressBookService : AsyncQueue<Func<Task>>, IAddressBookService, IEventReceiver
    {
        private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
        private readonly IRestContactsService _restContactsService;
        private readonly IEventService _eventService;

        /// <summary>
        /// The cache is keyed by contact Id, so a contact returned on two pages is updated in place
        /// instead of being added twice.
        /// </summary>
        private readonly ISourceCache<OneHubContact, string> _contacts;

        /// <summary>
        /// Used whenever no filter has been stored, including after ClearCache resets the stored
        /// one to null.
        /// </summary>
        private readonly AddressBookFilter _defaultFilter;
        /// <summary>
        /// Holds one source for each enqueued load. They pile up until ClearCache cancels and
        /// disposes all of them.
        /// </summary>
        private readonly List<CancellationTokenSource> _tokenSources;
        private readonly object _lock;

        /// <summary>
        /// Null means the next load falls back to _defaultFilter. A filter passed to a reload while
        /// disconnected is kept here and used once the connection returns.
        /// </summary>
        private AddressBookFilter? _addressBookFilter;
        /// <summary>
        /// The page index the next load requests. It starts at 0 and rises by one after each page
        /// that arrives.
        /// </summary>
        private int _page;
        /// <summary>
        /// Holds the last REST state seen. While it is false, Load fetches nothing.
        /// </summary>
        private bool _restConnected;

        /// <summary>Gets the event type filters.</summary>
        /// <value>The event type filters.</value>
        public List<EventTypeFilter> EventTypeFilters { get; } = new();

        /// <summary>Gets the event types.</summary>
        /// <value>The event types.</value>
        public List<EventType> EventTypes { get; } = new()
        {
            EventType.RestConnectionStateEvent,
            EventType.UciConnectionStateEvent
        };

        /// <summary>Initializes a new instance of the <see cref="AddressBookService" /> class.</summary>
        /// <param name="restContactsService">The rest contacts service.</param>
        /// <param name="eventService">The event service.</param>
        public AddressBookService(IRestContactsService? restContactsService = null, IEventService? eventService = null)
        {
            _restContactsService = restContactsService ?? Locator.Current.GetService<IRestContactsService>();
            _eventService = eventService ?? Locator.Current.GetService<IEventService>();

            _contacts = new SourceCache<OneHubContact, string>(contact => contact.Id);

            _defaultFilter = new AddressBookFilter(OneHubContactFolder.All, string.Empty, null);
            _tokenSources = new List<CancellationTokenSource>();
            _lock = new object();

            BeginQueueing();
            // If no event service can be resolved, no events arrive and _restConnected stays
            // false, so Load never fetches.
            _eventService?.Register(this);
        }

        /// <summary>Handles the queued object asynchronous.</summary>
        /// <param name="queuedObject">The queued object.</param>
        protected override async Task HandleQueuedObjectAsync(Func<Task> queuedObject)
        {
            await queuedObject();
        }

        /// <summary>Called when [event received].</summary>
        /// <param name="eventBase">The event base.</param>
        public async Task OnEventReceived(EventBase eventBase)
        {
            switch (eventBase.EventType)
            {
                // A UCI disconnect is handled like a REST disconnect. UCI connect events match no
                // case and are ignored.
                case EventType.UciConnectionStateEvent when !((UciConnectionStateEvent) eventBase).UciConnected:
                    if (!_restConnected)
                    {
                        break;
                    }

                    _restConnected = false;
                    ClearCache();
                    break;

                case EventType.RestConnectionStateEvent:
                    if (((RestConnectionStateEvent) eventBase).RestConnected)
                    {
                        // A repeated connected event does not start a second reload.
                        if (_restConnected)
                        {
                            return;
                        }

                        _restConnected = true;
                        // The null filter keeps any filter stored while disconnected, or else the
                        // default.
                        Load(null, true);
                    }
                    else
                    {
                        if (!_restConnected)
                        {
                            return;
                        }

                        _restConnected = false;
                        ClearCache();
                    }

                    break;
            }
        }

        /// <summary>Cleans up data.</summary>
        /// <param name="userChanged">If set to <c>true</c> [user changed].</param>
        public void CleanUpData(bool userChanged)
        {
            _logger.Trace("");
            // Cancels pending loads and empties the cache, the same as a disconnect.
            ClearCache();
        }

        /// <summary>Connects to the loaded contacts.</summary>
        /// <returns>IObservable&lt;IChangeSet&lt;OneHubContact, string&gt;&gt;.</returns>
        public IObservable<IChangeSet<OneHubContact, string>> ConnectContacts()
        {
            return _contacts.Connect();
        }

        /// <summary>Loads the specified address book filter.</summary>
        /// <param name="addressBookFilter">The address book filter.</param>
        /// <param name="reload">If set to <c>true</c> [reload].</param>
        public void Load(AddressBookFilter? addressBookFilter, bool reload)
        {
            if (!_restConnected)
            {
                // While disconnected, only a reload that carries a filter is remembered. Plain
                // load-more requests are dropped.
                if ((addressBookFilter != null) && reload)
                {
                    _addressBookFilter = addressBookFilter;
                }

                return;
            }

            _logger.Trace(reload ? "Enqueue reload list" : "Enqueue load list");

            CancellationToken token;

            lock (_lock)
            {
                // There must not be any called asynchronous function between the two calles of constructor an dispose.
                var tokenSource = new CancellationTokenSource();
                token = tokenSource.Token;
                _tokenSources.Add(tokenSource);
            }

            Enqueue
            (
                async () =>
                {
                    // The token is checked before and after each await, so a ClearCache that runs
                    // in between discards the result instead of filling the cache it just emptied.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    _logger.Trace(reload ? "Execute reload list" : "Execute load list");

                    // A reload empties the cache and starts again from page 0. A null filter keeps
                    // the current one.
                    if (reload)
                    {
                        if (addressBookFilter != null)
                        {
                            _addressBookFilter = addressBookFilter;
                        }

                        _contacts.Clear();
                        _page = 0;
                    }

                    // ClearCache may have set the filter to null since the last load.
                    _addressBookFilter ??= _defaultFilter;

                    var addressBookSortByProperty = await GetAddressBookSortByPropertyAsync(_addressBookFilter.SortBy.Property);
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    var contacts = await _restContactsService.GetContactsAsync(_addressBookFilter.ContactFolder.Id,
                                                                               _addressBookFilter.SearchTerm, _page,
                                                                               _addressBookFilter.PageSize,
                                                                               addressBookSortByProperty,
                                                                               _addressBookFilter.SortBy.IsAscending);
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    // A null result leaves _page as it is, so the next load asks for the same page
                    // again.
                    if (contacts == null)
                    {
                        return;
                    }

                    // Example: with _page at 0, this call fetches page 0 and sets _page to 1, so
                    // the next load-more fetches page 1 and appends it.
                    _page++;
                    _contacts.AddOrUpdate(contacts);
                }
            );
        }

        private async Task<string?> GetAddressBookSortByPropertyAsync(SortByProperty sortByProperty)
        {
            return await _restContactsService.GetAddressBookSortByPropertyAsync(sortByProperty);
        }

        private void ClearCache()
        {
            // Every outstanding load is cancelled and disposed under the same lock that Load uses
            // to register tokens.
            lock (_lock)
            {
                _tokenSources.ForEach
                (
                    x =>
                    {
                        x.Cancel();
                        x.Dispose();
                    }
                );

                _tokenSources.Clear();
            }

            _page = 0;
            _addressBookFilter = null;
            _contacts.Clear();
        }

        /// <summary>
        /// The service unregisters first so no further event can start a load, then cancels and
        /// clears, and disposes the cache before the base queue.
        /// </summary>
        public override void Dispose()
        {
            _eventService?.Unregister(this);
            ClearCache();
            _contacts.Dispose();
            base.Dispose();
        }
    }
}
