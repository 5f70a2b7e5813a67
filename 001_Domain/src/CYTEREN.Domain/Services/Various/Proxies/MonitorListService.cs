/*
 * Monitor-list version of ListService. It fetches pages of UciVoiceListEntry from
 * IUciMonitorListService using the current filter's dates, sort, offset and count. Change events
 * that add or delete entries are queued behind any pending load and applied to the shared list.
 */
using DynamicData;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;
using CYTEREN.Domain.Services.Voicemail.Models;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.Various.Proxies.Interfaces;
using Splat;

namespace CYTEREN.Domain.Services.Various.Proxies;

public class MonitorListService : ListService<UciVoiceListEntry, MonitorListFilter>,  IMonitorListService
{
    private readonly IUciMonitorListService _uciMonitorListService;

    /// <summary>
    /// Set once in the constructor: the RecordedCalls folder, the last seven days and all groups.
    /// </summary>
    protected override MonitorListFilter? DefaultFilter { get; }

    public MonitorListService(IUciMonitorListService? uciMonitorListService = null)
    {
        _uciMonitorListService = uciMonitorListService ?? Locator.Current.GetService<IUciMonitorListService>()!;

        // This adds monitor-list change events to the connection-state events the base class
        // already receives.
        EventTypes.Add(EventType.UciMonitorListChangedEvent);

        DefaultFilter = new MonitorListFilter(
            new VoicemailListFilter( 
                VoicemailFolder.RecordedCalls, 
                TimeFilter.LastSeven, 
                GroupFilter.All
            ));
    }

    public void Clear()
    {
        List.Clear();
    }
    
    public async Task DeleteEntryAsync(string monitorId)
    {
        // Only the server request is sent; the local list loses the entry when a change event
        // lists its id.
        await _uciMonitorListService.DeleteMonitorListEntryAsync(monitorId);
    }

    public override Task OnEventReceived(EventBase eventBase)
    {
        // The base handles connection-state events; its returned task is already completed.
        base.OnEventReceived(eventBase);

        if (eventBase.EventType == EventType.UciMonitorListChangedEvent) 
            HandleListChanged((UciMonitorListChangedEvent) eventBase);

        return Task.CompletedTask;
    }

    private void HandleListChanged(UciMonitorListChangedEvent eventBase)
    {
        if (eventBase == null) 
            return;
        
        // Queueing the change means it runs after any load that was enqueued before it.
        Enqueue(async () =>
        {
            await Task.Run(() =>
            {
                UciVoiceListEntry? newEntry = eventBase.NewEntry;
            
                List<string> deletedEntryIds = eventBase.DeletedEntryIds;

                // A new entry takes precedence, so deleted ids carried in the same event are not
                // applied.
                if (newEntry != null)
                {
                    InsertListEntry(newEntry);
                }
                else if (deletedEntryIds.Any())
                {
                    DeleteListEntries(deletedEntryIds);
                }
            });
        });
    }

    protected override async Task<List<UciVoiceListEntry>> GetEntriesAsync()
    {
        // ListFilter is non-null here because Load sets it before calling GetEntriesAsync. Each
        // fetched entry gets its group name set before it is returned.
        return (await _uciMonitorListService.GetMonitorListAsync(
                ListFilter.EndDate, ListFilter.StartDate, ListFilter.SortBy, ListFilter.UciOrderDirection, StartOffset, ListFilter.RequestCount))
            .Select(uciMonitorEntry =>
            {
                UpdateGroupName(uciMonitorEntry);
                return uciMonitorEntry;
            }).ToList();
    }
}
