/*
 * Keeps a filtered fax list in step with the fax list service. GetEntriesAsync loads entries for
 * the active ListFilter, adding the old folder when the new folder is shown.
 * UciFaxListChangedEvent messages are queued through Enqueue as inserts, folder moves or
 * deletions. MoveEntryAsync changes the local entry at once and then tells the service; the
 * matching change event later only corrects folder values. CanInsertListEntry only admits entries
 * that match the filter's folder, group and time range.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;
using CYTEREN.Domain.Services.Fax.Models;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.Various.Proxies.Interfaces;
using Splat;

namespace CYTEREN.Domain.Services.Various.Proxies
{
    public class FaxListService : ListService<UciFaxListEntry, FaxListFilter>, IFaxListService
    {
        private readonly IUciFaxListService _uciFaxListService;

        /// <inheritdoc />
        protected override FaxListFilter DefaultFilter { get; }

        public FaxListService(IUciFaxListService uciFaxListService = default) : base()
        {
            // A null argument falls back to the Splat service locator.
            _uciFaxListService = uciFaxListService ?? Locator.Current.GetService<IUciFaxListService>();
            DefaultFilter = new FaxListFilter(FaxFolder.Incoming, TimeFilter.LastSeven, GroupFilter.All, false);

            // Adds the fax list change event to EventTypes, which OnEventReceived then routes to
            // HandleListChanged.
            EventTypes.Add(EventType.UciFaxListChangedEvent);
        }

        public override Task OnEventReceived(EventBase eventBase)
        {
            base.OnEventReceived(eventBase);
            if (eventBase.EventType == EventType.UciFaxListChangedEvent)
                HandleListChanged((UciFaxListChangedEvent) eventBase);
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        protected override async Task<List<UciFaxListEntry>> GetEntriesAsync()
        {
            List<UciFaxListEntry> uciFaxListEntries = new List<UciFaxListEntry>();
            List<UciFaxListEntry> list;
            // For the new folder, the old folder is fetched first and the new folder afterwards,
            // both into the same list. Both calls use the same offset and count, so up to twice
            // RequestCount entries can come back.
            if (ListFilter.Folder == UciFaxFolder.FaxNew)
            {
                // uciFaxListEntries1 and uciFaxListEntries2 refer to the same list as
                // uciFaxListEntries, so both AddRange calls fill it.
                List<UciFaxListEntry> uciFaxListEntries1 = uciFaxListEntries;
                list = await _uciFaxListService.GetFaxListAsync(
                    ListFilter.EndDate, ListFilter.StartDate, UciFaxFolder.FaxOld, ListFilter.GroupId,
                    ListFilter.SortBy, ListFilter.UciOrderDirection, StartOffset, ListFilter.RequestCount);
                uciFaxListEntries1.AddRange(list);
            }

            List<UciFaxListEntry> uciFaxListEntries2 = uciFaxListEntries;
            list = await _uciFaxListService.GetFaxListAsync(
                ListFilter.EndDate, ListFilter.StartDate, ListFilter.Folder, ListFilter.GroupId, ListFilter.SortBy,
                ListFilter.UciOrderDirection, StartOffset, ListFilter.RequestCount);
            uciFaxListEntries2.AddRange(list);
            // Each entry gets its group name set before the list is returned.
            return uciFaxListEntries.Select(uciFaxListEntry =>
            {
                UpdateGroupName(uciFaxListEntry);
                return uciFaxListEntry;
            }).ToList();
        }

        public async Task DeleteEntryAsync(string faxId)
        {
            await _uciFaxListService.DeleteFaxListEntryAsync(faxId);
        }

        public async Task MoveEntryAsync(string faxId, UciFaxFolder uciFaxFolder)
        {
            // Only the first entry with a matching id is changed; the loop breaks right after, so
            // removing the item does not continue the enumeration.
            foreach (var item in List.Items)
                if (item.Id.Equals(faxId))
                {
                    item.UciFaxFolder = uciFaxFolder;
                    // Example: viewing Incoming and moving to FaxPrivate removes the entry
                    // locally; viewing FaxPrivate, or moving to any other folder, keeps it with
                    // its new folder.
                    if (uciFaxFolder != UciFaxFolder.FaxPrivate || ListFilter.Folder == UciFaxFolder.FaxPrivate) break;
                    List.Remove(item);
                    break;
                }

            // The service is called after the local change, so the list reflects the move before
            // the server confirms it.
            await _uciFaxListService.MoveFaxListEntryAsync(faxId, uciFaxFolder);
        }

        /// <inheritdoc />
        protected override bool CanInsertListEntry(UciFaxListEntry listEntry)
        {
            if (!IsUciFaxListEntryMatchingFilter(listEntry)) return false;
            return base.CanInsertListEntry(listEntry);
        }

        private void HandleListChanged(UciFaxListChangedEvent eventBase)
        {
            if (eventBase == null) return;
            // Only one kind of change is applied per event: a new entry wins over moves, and moves
            // win over deletions.
            Enqueue(() => Task.Run(() =>
            {
                var newFaxEntry = eventBase.NewEntry;
                var movedFaxListEntries = eventBase.MovedEntries;
                var deleteFaxListEntries = eventBase.DeletedEntryIds;
                if (newFaxEntry != null)
                {
                    InsertListEntry(newFaxEntry);
                }
                else if (movedFaxListEntries.Any())
                {
                    MoveFaxListEntries(movedFaxListEntries);
                }
                else if (deleteFaxListEntries.Any())
                {
                    DeleteListEntries(deleteFaxListEntries);
                }
            }));
        }

        private void MoveFaxListEntries(IEnumerable<UciFaxListEntry> movedUciFaxListEntries)
        {
            foreach (var movedUciFaxListEntry in movedUciFaxListEntries)
            {
                var existingFaxListEntry = GetListEntry(movedUciFaxListEntry.Id);
                // Ids not in the current list are skipped; moved entries are never inserted here.
                if (existingFaxListEntry == null) continue;
                // Only the folder value is updated, so an entry stays in the list even if its new
                // folder no longer matches the filter.
                if (!existingFaxListEntry.UciFaxFolder.Equals(movedUciFaxListEntry.UciFaxFolder))
                    existingFaxListEntry.UciFaxFolder = movedUciFaxListEntry.UciFaxFolder;
            }
        }

        /// <summary>
        ///     This method decides if the FaxListEntry should be added to the list
        ///     It matches the FaxListEntry against the active filter
        /// </summary>
        private bool IsUciFaxListEntryMatchingFilter(UciFaxListEntry uciFaxListEntry)
        {
            bool IsFolderValid()
            {
                // Folders match exactly, or both the entry's folder and the filter's folder sort
                // at or below FaxOld, so differing folders in that range still count as a match.
                return uciFaxListEntry.UciFaxFolder == ListFilter.Folder || uciFaxListEntry.UciFaxFolder <= UciFaxFolder.FaxOld &&
                       ListFilter.Folder <= UciFaxFolder.FaxOld;
            }

            bool IsGroupValid()
            {
                // An empty filter group accepts every entry; otherwise the group ids must be
                // equal.
                return string.IsNullOrEmpty(ListFilter.GroupId) || uciFaxListEntry.GroupId == ListFilter.GroupId;
            }

            bool IsTimeValid()
            {
                // Both bounds are inclusive: an entry stamped exactly at StartDate or EndDate
                // passes.
                return uciFaxListEntry.Timestamp >= ListFilter.StartDate && uciFaxListEntry.Timestamp <= ListFilter.EndDate;
            }

            if (!IsFolderValid()) return false;
            if (!IsGroupValid()) return false;
            if (!IsTimeValid()) return false;
            return true;
        }
    }
}
