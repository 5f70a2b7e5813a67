/*
 * Keeps a DynamicData SourceList of entries that subclasses page in from the server. Loads and
 * queued updates go through the AsyncQueue this class derives from, and each one is awaited in
 * HandleQueuedObjectAsync. Load does nothing while the UCI session is not logged in, apart from
 * remembering a reload filter. A connection-state event that reports a new login triggers a reload
 * with that remembered filter, and a logout clears the list. Subclasses supply DefaultFilter and
 * GetEntriesAsync, and apply live changes through InsertListEntry and DeleteListEntries.
 */
using DynamicData;
using NLog;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using Splat;
using SolvaRia.Utils;

namespace CYTEREN.Domain.Services.Various.Proxies;

public abstract class ListService<TModel, TFilter> : AsyncQueue<Func<Task>>, IEventReceiver
    where TModel : ListEntry
    where TFilter : ListFilter
{
    private readonly IEventService _eventService;
    private readonly IUciGroupService _uciGroupService;

    protected readonly NLog.Logger Logger = NLogConfigurator.GetLogger4CurrentClass();
    protected ISourceList<TModel> List { get; } = new SourceList<TModel>();
    protected  abstract TFilter DefaultFilter { get; }
    protected TFilter? ListFilter { get; set; }
    protected int StartOffset { get; private set; }
    protected bool UciConnected { get; private set; }
    

    /// <summary>
    /// Subclasses add their own change-event types to EventTypes in their constructors.
    /// </summary>
    public List<EventTypeFilter> EventTypeFilters { get; } = new();

    public List<EventType> EventTypes { get; } = new()
    {
        EventType.UciConnectionStateEvent
    };

    protected ListService(IUciConnectionService? uciConnectionService = null, IEventService? eventService = null,
        IUciGroupService? uciGroupService = null)
    {
        uciConnectionService ??= Locator.Current.GetService<IUciConnectionService>()!;

        _eventService = eventService ?? Locator.Current.GetService<IEventService>()!;
        _uciGroupService = uciGroupService ?? Locator.Current.GetService<IUciGroupService>()!;

        // The connection state is read once here; after that it changes only through
        // UciConnectionStateEvent.
        UciConnected = uciConnectionService?.ConnectionState == UciConnectionState.ConnectionStateLoggedIn;

        BeginQueueing();

        _eventService?.Register(this);
    }

    public virtual Task OnEventReceived(EventBase eventBase)
    {
        if (eventBase.EventType == EventType.UciConnectionStateEvent)
        {
            HandleUciConnectionState((UciConnectionStateEvent)eventBase);
        }

        return Task.CompletedTask;
    }

    protected override async Task HandleQueuedObjectAsync(Func<Task> queuedObject)
    {
        await queuedObject();
    }

    public IObservable<IChangeSet<TModel>> Connect()
    {
        return List.Connect();
    }
    public void Load(TFilter? listFilter, bool reload)
    {
        if (!UciConnected)
        {
            // While disconnected, a non-null filter is stored only on reload, so the reload after
            // reconnecting uses it.
            if (listFilter != null && reload)
            {
                ListFilter = listFilter;
            }
            
            return;
        }

        Logger.Trace(reload ? "Enqueue reload list" : "Enqueue load list");
        Enqueue(async () =>
        {
            Logger.Trace(reload ? "Execute reload list" : "Execute load list");
            // A reload replaces the filter only when a new one is given, then empties the list and
            // restarts paging at offset 0.
            if (reload)
            {
                if (listFilter != null)
                {
                    ListFilter = listFilter;
                }

                List.Clear();
                
                StartOffset = 0;
            }
            
            // The first load with no filter falls back to DefaultFilter, so ListFilter is set
            // before GetEntriesAsync runs.
            ListFilter ??= DefaultFilter;
            
            var entries = await GetEntriesAsync();

            // The offset moves by the requested count, not by the number of entries returned. With
            // RequestCount 50, the first load asks from 0 and the next non-reload load asks from
            // 50.
            StartOffset += ListFilter.RequestCount;
            
            List.AddRange(entries);
        });
    }

    /// <summary>
    /// Only the entries are cleared; StartOffset and ListFilter keep their values.
    /// </summary>
    public void CleanUpData(bool userChanged)
    {
        List.Clear();
    }

    /// <summary>
    /// Accepted entries get their group name resolved and go to the top of the list at index 0.
    /// </summary>
    protected void InsertListEntry(TModel listEntry)
    {
        if (!CanInsertListEntry(listEntry))
        {
            return;
        }
            
        UpdateGroupName(listEntry);
            
        List.Insert(0, listEntry);
    }

    protected void DeleteListEntries(List<string> entryIds)
    {
        entryIds.ForEach(entryId =>
        {
            var fetchedListEntry = GetListEntry(entryId);

            if (fetchedListEntry != null)
            {
                List.Remove(fetchedListEntry);
            }
        });
    }

    protected TModel? GetListEntry(string entryId)
    {
        // SingleOrDefault throws if more than one entry has the given Id.
        return List.Items.SingleOrDefault(listEntry => listEntry.Id.Equals(entryId));
    }

    protected void UpdateGroupName(TModel listEntry)
    {
        var groupName = GetGroupName(listEntry.GroupId);
            
        listEntry.GroupName = groupName;
    }

    protected abstract Task<List<TModel>> GetEntriesAsync();

    protected virtual bool CanInsertListEntry(TModel listEntry)
    {
        if (listEntry == null) 
            return false;
        
        //do not add, if the entry is already in the list.
        if (IsEntryPresent(listEntry))
            return false;

        return true;
    }
        
    private void HandleUciConnectionState(UciConnectionStateEvent eventBase)
    {
        // This is true only on a change from disconnected to connected, so repeated connected
        // events do not reload.
        var connected = eventBase.UciConnected && !UciConnected;
            
        UciConnected = eventBase.UciConnected;

        if (!UciConnected)
        {
            List.Clear();
        }

        if (!connected)
        {
            return;
        }
            
        Load(ListFilter, true);
    }

    private bool IsEntryPresent(TModel listEntry)
    {
        return List.Items.Any(x => x.Id == listEntry.Id);
    }
        
    private string GetGroupName(string groupId)
    {
        // An empty or null group id gives an empty name without asking the group service.
        if (string.IsNullOrEmpty(groupId))
            return string.Empty;
        
        return _uciGroupService.GetCachedGroupNameFromId(groupId)!;
    }

    /// <summary>
    /// The list is disposed before unregistering from the event service, and the queue base is
    /// disposed last.
    /// </summary>
    public override void Dispose()
    {
        List.Dispose();
        _eventService.Unregister(this);
        base.Dispose();
    }

}
