/*
 * Keeps a filtered call list, plus a separate redial list of the latest outbound calls, in step
 * with the call list service. GetEntriesAsync loads the main list using the active ListFilter.
 * UciCallListChangedEvent messages keep it current: HandleListChanged queues them through Enqueue
 * as inserts, replacements or deletions. Outbound entries reaching CanInsertListEntry are also
 * pushed onto the redial list, capped at seven, before any filter check. Connection state events
 * reload the redial list from the last thirty days when connected and empty it when not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;
using CYTEREN.Domain.Services.Journal.Models;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.Various.Proxies.Interfaces;
using Splat;

namespace CYTEREN.Domain.Services.Various.Proxies
{
    public class CallListService : ListService<UciCallListEntry, CallListFilter>, ICallListService
    {
        private readonly IUciCallListService _uciCallListService;
        /// <summary>
        /// Holds at most seven outbound entries, newest first; it is independent of ListFilter, so
        /// it is filled even when the main list shows other calls.
        /// </summary>
        private readonly ISourceList<UciCallListEntry> _redialList = new SourceList<UciCallListEntry>();

        /// <inheritdoc />
        protected override CallListFilter DefaultFilter { get; }

        public CallListService(IUciCallListService uciCallListService = default) : base()
        {
            // A null argument falls back to the Splat service locator, so the service can be built
            // without arguments or given a substitute.
            _uciCallListService = uciCallListService ?? Locator.Current.GetService<IUciCallListService>();
            DefaultFilter = new CallListFilter(CallFolder.All, TimeFilter.LastSeven, GroupFilter.Own, false);

            // Adds the call list change event to EventTypes; OnEventReceived below handles it
            // together with connection state events.
            EventTypes.Add(EventType.UciCallListChangedEvent);
        }

        public IObservable<IChangeSet<UciCallListEntry>> ConnectRedials()
        {
            // Subscribers receive DynamicData change sets for every later edit of the redial list.
            return _redialList.Connect();
        }

        public async Task DeleteEntryAsync(string callId)
        {
            // The service call takes a list, so the single id is wrapped; the local list is not
            // touched here and only changes when a deletion event arrives.
            await _uciCallListService.DeleteCallListEntriesAsync(new List<string> { callId });
        }

        public override Task OnEventReceived(EventBase eventBase)
        {
            base.OnEventReceived(eventBase);
            switch (eventBase.EventType)
            {
                // The when guard picks this case only for a connected state; every other
                // connection state falls to the next case.
                case EventType.UciConnectionStateEvent when ((UciConnectionStateEvent) eventBase).UciConnected:
                    ReloadRedialListAsync();
                    break;
                case EventType.UciConnectionStateEvent:
                    // Only the redial list is emptied on disconnect; the filtered list is left as
                    // it is.
                    ClearCallList();
                    break;
                case EventType.UciCallListChangedEvent:
                    HandleListChanged((UciCallListChangedEvent) eventBase);
                    break;
            }
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        protected override async Task<List<UciCallListEntry>> GetEntriesAsync()
        {
            // The service takes the end date before the start date; paging comes from StartOffset
            // and the filter's RequestCount.
            IEnumerable<UciCallListEntry> entriesResult = await _uciCallListService.GetCallListAsync(
                ListFilter!.EndDate, ListFilter.StartDate, ListFilter.Direction, ListFilter.CallResult, ListFilter.GroupId,
                ListFilter.SortBy, ListFilter.UciOrderDirection, StartOffset, ListFilter.RequestCount);
            return entriesResult.Select(uciCallListEntry =>
            {
                // Each fetched entry gets its group name set before the list is returned.
                UpdateGroupName(uciCallListEntry);
                return uciCallListEntry;
            }).ToList();
        }

        /// <inheritdoc />
        protected override bool CanInsertListEntry(UciCallListEntry listEntry)
        {
            // This runs before the filter checks, so an outbound call enters the redial list even
            // when the current folder or group would reject it.
            if (listEntry.CallDirection == UciCallDirection.CdrOutbound) UpdateRedialList(listEntry);
            if (!IsGroupValid(listEntry)) return false;
            if (!IsDirectionValid(listEntry)) return false;
            return base.CanInsertListEntry(listEntry);
        }

        private void ClearCallList()
        {
            _redialList.Edit(innerList => { innerList.Clear(); });
        }

        private void ReloadRedialListAsync()
        {
            // Checked here and again inside the queued work, because the connection can drop
            // between enqueueing and execution.
            if (!UciConnected) return;
            Logger.Trace("Enqueue reload redial list");
            Enqueue(async () =>
            {
                Logger.Trace("Execute reload redial list");
                var redialList = new List<UciCallListEntry>();
                var endDate = DateTime.Now.AddDays(1.0);
                var startDate = DateTime.Now.AddDays(-30.0);
                var startOffset = 0;
                if (!UciConnected) return;
                // Requests outbound calls of either result from the last 30 days up to tomorrow,
                // any group, newest start time first, offset 0, at most 7, matching the cap in
                // UpdateRedialList.
                var entries = await _uciCallListService.GetCallListAsync(
                    endDate, startDate, UciCallDirection.CdrOutbound, UciCallResult.CdrResultBoth, string.Empty,
                    UciCallListEntryProperties.CdrStartTime, UciOrderDirection.OrderDescending, startOffset, 7);
                redialList.AddRange(entries);
                // Clearing and refilling inside one Edit publishes a single change set, so
                // subscribers never see an empty intermediate list.
                _redialList.Edit(innerList =>
                {
                    innerList.Clear();
                    innerList.AddRange(redialList);
                });
            });
        }

        private void HandleListChanged(UciCallListChangedEvent eventBase)
        {
            if (eventBase == null) return;
            // Only one kind of change is applied per event: a new entry wins over an update, and
            // an update wins over deletions.
            Enqueue(() => Task.Run(() =>
            {
                var newCallListEntry = eventBase.NewEntry;
                var updatedCallListEntry = eventBase.UpdatedEntry;
                var deleteCallListEntries = eventBase.DeletedEntryIds;
                if (newCallListEntry != null)
                {
                    InsertListEntry(newCallListEntry);
                }
                else if (updatedCallListEntry != null)
                {
                    UpdateListEntry(updatedCallListEntry);
                }
                else if (deleteCallListEntries.Any())
                {
                    DeleteListEntries(deleteCallListEntries);
                }
            }));
        }

        private void UpdateListEntry(UciCallListEntry updatedUciCallListEntry)
        {
            var currentUciCallListEntry = List.Items
                .FirstOrDefault(x => x.Id.Equals(updatedUciCallListEntry.Id));
            // Updates for entries not currently in the list are ignored rather than inserted.
            if (currentUciCallListEntry == null) return;
            UpdateGroupName(updatedUciCallListEntry);
            // Replaces the stored object with the incoming one, so the group name must be set
            // first.
            List.Replace(currentUciCallListEntry, updatedUciCallListEntry);
        }

        private bool IsGroupValid(UciCallListEntry newCallListEntry)
        {
            // No group filter lets every entry through; otherwise a group call must carry exactly
            // the filtered GroupId, and a non-group call passes only when the filter is
            // "NON_GROUP".
            if (string.IsNullOrEmpty(ListFilter?.GroupId)) return true;
            if (newCallListEntry.IsGroupCall)
            {
                if (!ListFilter.GroupId.Equals(newCallListEntry.GroupId)) return false;
            }
            else if (!ListFilter.GroupId.Equals("NON_GROUP") && !string.IsNullOrEmpty(ListFilter.GroupId))
            {
                return false;
            }

            return true;
        }

        private bool IsDirectionValid(UciCallListEntry newCallListEntry)
        {
            if (ListFilter?.CallFolder != null)
                switch (ListFilter.CallFolder)
                {
                    // Outgoing rejects only inbound calls and Incoming only outbound calls; any
                    // other direction value passes both.
                    case CallFolder.Outgoing:
                        if (newCallListEntry.CallDirection == UciCallDirection.CdrInbound) return false;
                        break;
                    case CallFolder.Incoming:
                        if (newCallListEntry.CallDirection == UciCallDirection.CdrOutbound) return false;
                        break;
                    // Missed drops calls whose result is CdrNormal and Answered drops CdrMissed;
                    // other results pass both folders.
                    case CallFolder.Missed:
                        if (newCallListEntry.CallResult == UciCallResult.CdrNormal) return false;
                        break;
                    case CallFolder.Answered:
                        if (newCallListEntry.CallResult == UciCallResult.CdrMissed) return false;
                        break;
                }

            return true;
        }

        private void UpdateRedialList(UciCallListEntry newCallListEntry)
        {
            // Example: with 7 entries held, inserting an eighth at index 0 gives 8, and
            // RemoveRange(7, 1) drops the oldest.
            _redialList.Insert(0, newCallListEntry);
            if (_redialList.Count > 7) _redialList.RemoveRange(7, _redialList.Count - 7);
        }

        public override void Dispose()
        {
            // The redial source list is owned by this instance, so it is disposed before the base
            // cleanup.
            _redialList?.Dispose();
            base.Dispose();
        }
    }
}
