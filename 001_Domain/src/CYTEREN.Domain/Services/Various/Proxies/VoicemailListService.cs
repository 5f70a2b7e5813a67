/*
 * Voicemail version of ListService, fetching entries from IUciVoicemailListService. When the
 * filter's folder is Voicemail, it also fetches the VoicemailOld folder and merges both into one
 * page. Change events that add, move or delete entries are queued behind loads. An event's new
 * entry is inserted only if it matches the current filter's folder, group and time range and is
 * not already listed. MoveEntryAsync changes the local folder first and then sends the move to the
 * server.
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

public class VoicemailListService : ListService<UciVoiceListEntry, VoicemailListFilter>,  IVoicemailListService
{
    private readonly IUciVoicemailListService _uciVoicemailListService;

    protected override VoicemailListFilter? DefaultFilter { get; }

    public VoicemailListService(IUciVoicemailListService? uciVoicemailListService = null)
    {
        _uciVoicemailListService = uciVoicemailListService ?? Locator.Current.GetService<IUciVoicemailListService>()!;

        // Used when Load runs without a filter: the Voicemail folder, the last seven days and all
        // groups.
        DefaultFilter = new VoicemailListFilter( 
            VoicemailFolder.Voicemail, 
            TimeFilter.LastSeven, 
            GroupFilter.All);

        EventTypes.Add(EventType.UciVoicemailListChangedEvent);
    }

    public override Task OnEventReceived(EventBase eventBase)
    {
        base.OnEventReceived(eventBase);

        if (eventBase.EventType == EventType.UciVoicemailListChangedEvent) 
            HandleListChanged((UciVoicemailListChangedEvent) eventBase);

        return Task.CompletedTask;
    }

    public void Clear()
    {
        List.Clear();
    }
    
    public async Task DeleteEntryAsync(string voicemailId)
    {
        await _uciVoicemailListService.DeleteVoiceMailListEntryAsync(voicemailId);
    }

    /// <summary>
    /// Only the first entry with the id is updated locally. The later moved event then finds the
    /// folder already equal.
    /// </summary>
    public async Task MoveEntryAsync(string voicemailId, UciVoiceFolder uciVoiceFolder)
    {
        foreach (var uciVoicemailListEntry in List.Items)
        {
            if (uciVoicemailListEntry.Id.Equals(voicemailId))
            {
                uciVoicemailListEntry.UciVoiceFolder = uciVoiceFolder;
                break;
            }
        }
        
        await _uciVoicemailListService.MoveVoiceMailListEntryAsync(voicemailId, uciVoiceFolder);
    }

    private void HandleListChanged(UciVoicemailListChangedEvent eventBase)
    {
        if (eventBase == null) 
            return;
        
        Enqueue(async () =>
        {
            await Task.Run(() =>
            {
                UciVoiceListEntry? newEntry = eventBase.NewEntry;

                List<UciVoiceListEntry> movedEntries = eventBase.MovedEntries;
            
                List<string> deletedEntryIds = eventBase.DeletedEntryIds;

                // Only one kind of change is applied per event, checked in this order: new entry,
                // then moved entries, then deleted ids.
                if (newEntry != null)
                {
                    InsertListEntry(newEntry);
                }
                else if (movedEntries.Any())
                {
                    MoveVoicemailListEntries(movedEntries);
                }
                else if (deletedEntryIds.Any())
                {
                    DeleteListEntries(deletedEntryIds);
                }
            });
        });
    }
    
    /// <summary>
    /// Moved entries that are not in the loaded list are skipped, and only the folder of a listed
    /// entry is changed.
    /// </summary>
    private void MoveVoicemailListEntries(IEnumerable<UciVoiceListEntry> movedVoiceListEntries)
    {
        foreach (var movedEntry in movedVoiceListEntries)
        {
            var listEntry = GetListEntry(movedEntry.Id);

            if (listEntry == null)
            {
                continue;
            }
            
            if (!listEntry.UciVoiceFolder.Equals(movedEntry.UciVoiceFolder))
            {
                listEntry.UciVoiceFolder = movedEntry.UciVoiceFolder;
            }
        }
    }
    
    protected override async Task<List<UciVoiceListEntry>> GetEntriesAsync()
    {
        var uciVoicemailListEntries = new List<UciVoiceListEntry>();

        uciVoicemailListEntries.AddRange((await _uciVoicemailListService.GetVoiceMailListAsync(
            ListFilter.EndDate, 
            ListFilter.StartDate,
            ListFilter.GroupId, 
            ListFilter.Folder, 
            ListFilter.SortBy, 
            ListFilter.UciOrderDirection, 
            StartOffset, 
            ListFilter.RequestCount)));

        // Both folder queries use the same StartOffset and RequestCount, so a page can hold up to
        // twice RequestCount entries. For example, RequestCount 20 can return 40 entries while the
        // base still moves the offset by 20.
        if (ListFilter.Folder == UciVoiceFolder.Voicemail)
        {
            uciVoicemailListEntries.AddRange((await _uciVoicemailListService.GetVoiceMailListAsync(
                ListFilter.EndDate, 
                ListFilter.StartDate,
                ListFilter.GroupId, 
                UciVoiceFolder.VoicemailOld, 
                ListFilter.SortBy, 
                ListFilter.UciOrderDirection, 
                StartOffset, 
                ListFilter.RequestCount)));

            // The merged page is re-sorted by Timestamp in the filter's direction, whatever SortBy
            // says.
            uciVoicemailListEntries = (ListFilter.UciOrderDirection == UciOrderDirection.OrderAscending 
                    ? uciVoicemailListEntries.OrderBy(uciVoiceListEntry => uciVoiceListEntry.Timestamp) 
                    : uciVoicemailListEntries.OrderByDescending(uciVoiceListEntry => uciVoiceListEntry.Timestamp))
                .ToList();
        }

        return uciVoicemailListEntries.Select(uciVoiceListEntry =>
        {
            UpdateGroupName(uciVoiceListEntry);
            return uciVoiceListEntry;
        }).ToList();
    }

    /// <summary>
    /// The filter check runs before the base null and duplicate checks.
    /// </summary>
    protected override bool CanInsertListEntry(UciVoiceListEntry listEntry)
    {
        if (!IsUciVoiceListEntryMatchingFilter(listEntry)) 
            return false;
        
        return base.CanInsertListEntry(listEntry);
    }
    
    private bool IsUciVoiceListEntryMatchingFilter(UciVoiceListEntry uciVoiceListEntry)
    {
        if (!IsFolderValid())
        {
            return false;
        }

        if (!IsGroupValid())
        {
            return false;
        }

        if (!IsTimeValid())
        {
            return false;
        }

        return true;

        // The folder matches on equality, or when the entry and the filter are both Voicemail or
        // VoicemailOld. For example, a VoicemailOld entry passes a Voicemail filter.
        bool IsFolderValid()
        {
            var isFolderValid = uciVoiceListEntry.UciVoiceFolder == ListFilter!.Folder;

            if (!isFolderValid)
            {
                isFolderValid = uciVoiceListEntry.UciVoiceFolder == UciVoiceFolder.Voicemail ||
                                 uciVoiceListEntry.UciVoiceFolder == UciVoiceFolder.VoicemailOld;

                if (isFolderValid)
                {
                    isFolderValid = ListFilter.Folder == UciVoiceFolder.Voicemail ||
                                    ListFilter.Folder == UciVoiceFolder.VoicemailOld;
                }
            }

            return isFolderValid;
        }

        // An empty filter group accepts every entry. Otherwise either the entry's GroupId or its
        // MailboxId must equal the filter group.
        bool IsGroupValid()
        {
            return string.IsNullOrEmpty(ListFilter!.GroupId) || 
                   uciVoiceListEntry.GroupId == ListFilter.GroupId || 
                   uciVoiceListEntry.MailboxId == ListFilter.GroupId;
        }

        // Both ends of the date range are inclusive.
        bool IsTimeValid()
        {
            return uciVoiceListEntry.Timestamp >= ListFilter!.StartDate && uciVoiceListEntry.Timestamp <= ListFilter.EndDate;
        }
    }
}
