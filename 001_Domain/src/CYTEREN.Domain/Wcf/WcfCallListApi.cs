/*
 * Reads call history page by page from the call-list service and converts each entry to the UCC
 * model. It delivers the result as an event on the connection's EventQueue rather than as a return
 * value. It also receives call-list change events from the event service and forwards each as a
 * UCC list-change event. It registers with the event service in the constructor and unregisters in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Splat;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.WCF.Model;
using CYTEREN.Domain.WCF.Model.Events;
using CYTEREN.Domain.WCF.Wcf;
using ConnectionApi = CYTEREN.Domain.WCF.Wcf.ConnectionApi;

namespace CYTEREN.Domain.Wcf
{
	public sealed class WcfCallListApi : CallListApi, IEventReceiver, IDisposable
	{
		private readonly IEventService _eventService;
		private readonly IUciCallListService _uciCallListService;
		private readonly ConnectionApi _connectionApi;
		
		public List<EventTypeFilter> EventTypeFilters { get; } = new List<EventTypeFilter>();

		/// <summary>
		/// OnEventReceived acts only on UciCallListChangedEvent, the single type listed here.
		/// </summary>
		public List<EventType> EventTypes { get; } = new List<EventType>
		{
			EventType.UciCallListChangedEvent,
		};
		
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Missing services are looked up through the Splat locator. If no event service is found,
		/// registration is skipped and no change events arrive.
		/// </summary>
		public WcfCallListApi(ConnectionApi connectionApi, IEventService eventService = null, IUciCallListService uciCallListService = null)
		{
			_eventService = eventService ?? Splat.Locator.Current.GetService<IEventService>();
			_uciCallListService = uciCallListService ?? Splat.Locator.Current.GetService<IUciCallListService>();
			_connectionApi = connectionApi;

			_eventService?.Register(this);
		}

		public override async Task RequestCallProtocolAsync(int maxCount, bool showGroupCalls, bool suppressDuplicates, string requestId, bool isManualRequest)
		{
			_logger.Trace("Request call list entries");
			
			// Window runs from 30 days before now to one day after, in local time.
			// GetCallListAsync takes the end before the start.
			DateTime filterStart = DateTime.Now.AddDays(-30);
			DateTime filterEnd = DateTime.Now.AddDays(1);
			UciCallDirection filterDirection = UciCallDirection.CdrDirectionBoth;
			UciCallResult filterResult = UciCallResult.CdrResultBoth;
			string filterGroupId = showGroupCalls ? string.Empty : "NON_GROUP";
			UciCallListEntryProperties sortKey = UciCallListEntryProperties.CdrStartTime;
			UciOrderDirection sortOrder = UciOrderDirection.OrderDescending;
			int offset = 0;
			// Page size. The offset moves forward by this amount after each page.
			int limit = 20;

			bool hasMoreEntries = true;
			
			List<UccCallListEntry> entries = new List<UccCallListEntry>();
			HashSet<string> duplicatesFilter = new HashSet<string>();

			// A manual request ignores maxCount and pages until a short page. Example: maxCount 50
			// gives pages of 20 and 20, then stops at the eleventh entry of the third page with 50
			// entries collected.
			while (entries.Count < maxCount || isManualRequest)
			{
				bool maxCountReached = false;
				List<UciCallListEntry> nextEntries = await _uciCallListService.GetCallListAsync(filterEnd, filterStart, filterDirection, filterResult, filterGroupId, sortKey, sortOrder, offset, limit);
				foreach (UciCallListEntry x in nextEntries)
				{
					// Stopping mid-page leaves hasMoreEntries true, since entries remain unread.
					if (entries.Count >= maxCount && isManualRequest == false)
					{
						maxCountReached = true;
						break;
					}

					// Duplicates are keyed by phone number. With newest-first sorting, only the
					// most recent call per number is kept, and skipped entries don't count toward
					// maxCount.
					if (suppressDuplicates && duplicatesFilter.Contains(x.PhoneNumber))
						continue;

					if (suppressDuplicates)
						duplicatesFilter.Add(x.PhoneNumber);
					
					entries.Add(new UccCallListEntry
					{
						Id = x.Id,
						IsGroupCall = x.IsGroupCall,
						GroupName = x.GroupName,
						Name = x.Name,
						PhoneNumber = x.PhoneNumber,
						CalledNumber = x.CalledNumber,
						Timestamp = x.Timestamp,
						Duration = x.Duration,
						Inbound = x.Inbound,
						CallResult = (UccCdrCallResult)x.CallResult
					});
				}
				
				offset += limit;

				if (maxCountReached)
					break;

				// A short page marks the end. If the last data page is exactly full, the next
				// fetch returns 0 entries, which is less than 20 and ends the loop with
				// hasMoreEntries false.
				if (nextEntries.Count < limit)
				{
					hasMoreEntries = false;
					break;
				}
			}

			_logger.Trace($"Collected {entries.Count} call list entries");
			// requestId is passed back so the receiver can match this result to its request.
			_connectionApi.EventQueue.Enqueue(new UccRedialListChangedEvent(entries, requestId, hasMoreEntries));
		}

		public Task OnEventReceived(EventBase eventBase)
		{
			if (eventBase.EventType == EventType.UciCallListChangedEvent)
			{
				OnUciCallListChanged((UciCallListChangedEvent) eventBase);
			}
			return Task.CompletedTask;
		}

		public void CleanUpData(bool userChanged)
		{

		}

		private void OnUciCallListChanged(UciCallListChangedEvent eventBase)
		{
			List<string> deletedEntryIds = eventBase.DeletedEntryIds;
			UciCallListEntry newEntry = eventBase.NewEntry;
			UciCallListEntry updatedEntry = eventBase.UpdatedEntry;
			// Only one kind of change is forwarded per event. Deletions take precedence over a new
			// entry, and a new entry over an update. The flag is false for a new entry and true
			// for an updated one.
			if (deletedEntryIds.Any())
			{
				_connectionApi.EventQueue.Enqueue(new UccCdrListChangedEvent(eventBase.DeletedEntryIds));
			}
			else if (newEntry != null)
			{
				_connectionApi.EventQueue.Enqueue(new UccCdrListChangedEvent(new UccCallListEntry
				{
					Id = newEntry.Id,
					IsGroupCall = newEntry.IsGroupCall,
					GroupName = newEntry.GroupName,
					Name = newEntry.Name,
					PhoneNumber = newEntry.PhoneNumber,
					CalledNumber = newEntry.CalledNumber,
					Timestamp = newEntry.Timestamp,
					Duration = newEntry.Duration,
					Inbound = newEntry.Inbound,
					CallResult = (UccCdrCallResult)newEntry.CallResult
				}, false));
			}
			else if (updatedEntry != null)
			{
				_connectionApi.EventQueue.Enqueue(new UccCdrListChangedEvent(new UccCallListEntry
				{
					Id = updatedEntry.Id,
					IsGroupCall = updatedEntry.IsGroupCall,
					GroupName = updatedEntry.GroupName,
					Name = updatedEntry.Name,
					PhoneNumber = updatedEntry.PhoneNumber,
					CalledNumber = updatedEntry.CalledNumber,
					Timestamp = updatedEntry.Timestamp,
					Duration = updatedEntry.Duration,
					Inbound = updatedEntry.Inbound,
					CallResult = (UccCdrCallResult)updatedEntry.CallResult
				}, true));
			}
		}

		public void Dispose()
		{
			_eventService?.Unregister(this);
		}
	}
}
