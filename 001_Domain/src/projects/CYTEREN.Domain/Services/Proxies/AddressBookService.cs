using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using NLog;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.AddressBook;
using CYTEREN.Domain.Models.Various.Proxies;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Services.Various.Proxies.Interfaces;

namespace CYTEREN.Domain.Services.Various.Proxies
{
    /// <summary>Class AddressBookService.</summary>
    /// <seealso cref="AsyncQueue{T}" />
    /// <seealso cref="CYTEREN.Domain.Services.Various.Proxies.Interfaces.IAddressBookService" />
    /// <seealso cref="CYTEREN.Domain.Services.Events.Interfaces.IEventReceiver" />
    public class AddressBookService : AsyncQueue<Func<Task>>, IAddressBookService, IEventReceiver
    {
        private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
        private readonly IRestContactsService _restContactsService;
        private readonly IEventService _eventService;

        private readonly ISourceList<AddressBookTag> _addressBookTags;
        private readonly ISourceList<AddressBookEntrySummary> _addressBookEntrySummaries;

        private readonly AddressBookFilter _defaultFilter;
        private readonly List<CancellationTokenSource> _tokenSources;
        private readonly object _lock;

        private AddressBookFilter? _addressBookFilter;
        private int _page;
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

            _addressBookTags = new SourceList<AddressBookTag>();
            _addressBookEntrySummaries = new SourceList<AddressBookEntrySummary>();

            _defaultFilter = new AddressBookFilter(AddressBookTag.All);
            _tokenSources = new List<CancellationTokenSource>();
            _lock = new object();

            _addressBookTags.Add(AddressBookTag.All);

            BeginQueueing();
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
                        if (_restConnected)
                        {
                            return;
                        }

                        _restConnected = true;
                        await GetTags();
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
            ClearCache();
        }

        /// <summary>Connects to tags.</summary>
        /// <returns>IObservable&lt;IChangeSet&lt;AddressBookTag&gt;&gt;.</returns>
        public IObservable<IChangeSet<AddressBookTag>> ConnectTags()
        {
            return _addressBookTags.Connect();
        }

        /// <summary>Connects to search term entries.</summary>
        /// <returns>IObservable&lt;IChangeSet&lt;AddressBookEntrySummary&gt;&gt;.</returns>
        public IObservable<IChangeSet<AddressBookEntrySummary>> ConnectSummaries()
        {
            return _addressBookEntrySummaries.Connect();
        }

        /// <summary>Loads the specified address book filter.</summary>
        /// <param name="addressBookFilter">The address book filter.</param>
        /// <param name="reload">If set to <c>true</c> [reload].</param>
        public void Load(AddressBookFilter? addressBookFilter, bool reload)
        {
            if (!_restConnected)
            {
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
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    _logger.Trace(reload ? "Execute reload list" : "Execute load list");

                    if (reload)
                    {
                        if (addressBookFilter != null)
                        {
                            _addressBookFilter = addressBookFilter;
                        }

                        _addressBookEntrySummaries.Clear();
                        _page = 0;
                    }

                    _addressBookFilter ??= _defaultFilter;

                    var addressBookSortByProperty = await GetAddressBookSortByPropertyAsync(_addressBookFilter.SortByProperty);
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    var addressBookEntrySummaries = await _restContactsService.SearchAddressBookEntrySummariesAsync(_addressBookFilter.AddressBookTag!.Id,
                                                                                                                    _addressBookFilter.SearchTerm, _page,
                                                                                                                    _addressBookFilter.PageSize,
                                                                                                                    addressBookSortByProperty,
                                                                                                                    _addressBookFilter.IsAscending);
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    if (addressBookEntrySummaries == null)
                    {
                        return;
                    }

                    _page++;
                    _addressBookEntrySummaries.AddRange(addressBookEntrySummaries);
                }
            );
        }

        private async Task<string?> GetAddressBookSortByPropertyAsync(SortByProperty sortByProperty)
        {
            return await _restContactsService.GetAddressBookSortByPropertyAsync(sortByProperty);
        }

        private async Task GetTags()
        {
            var addressBookTags = await _restContactsService.GetAddressBookTagsAsync();

            _addressBookTags.Edit
            (
                innerList =>
                {
                    if (innerList.Count > 1)
                    {
                        innerList.RemoveRange(1, innerList.Count - 1);
                    }

                    innerList.AddRange(addressBookTags);
                }
            );
        }

        private void ClearCache()
        {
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
            _addressBookEntrySummaries.Clear();
        }

        public override void Dispose()
        {
            _eventService?.Unregister(this);
            ClearCache();
            _addressBookTags?.Dispose();
            _addressBookEntrySummaries?.Dispose();
            base.Dispose();
        }
    }
}
