/*
 * Wraps the UCI call-list request interface: it fetches a page of call-list entries as
 * UciCallListEntry objects, deletes entries, and sets or clears an entry's comment and called-back
 * flag. It also republishes UCI's new, updated and deleted entry callbacks as
 * UciCallListChangedEvent instances. Each request runs the blocking UCI call on a thread-pool
 * task, returns early when Requests is null or its input is missing, and logs any exception
 * instead of rethrowing. Fetched and pushed entries are built with the same phone-number
 * converter, so both paths construct entries the same way.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;

using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;

using Splat;

namespace CYTEREN.Domain.Services.Uci;

public class UciCallListService : UciService<UciCallListEvents, UciCallListRequests>, IUciCallListService, UciCallListEvents
{
    #region Member Fields

    /// <summary>
    /// Passed into every UciCallListEntry this class builds; it is resolved once, in the
    /// constructor.
    /// </summary>
    private readonly IPhoneNumberConverterService _phoneNumberConverter;

    #endregion

    #region Public Methods

    public UciCallListService(IUciConnectionService uciConnectionService = null, IEventService eventService = null, IPhoneNumberConverterService phoneNumberConverter = null, string agentName = null) : base(uciConnectionService, eventService, agentName)
    {
        // An injected converter takes precedence; otherwise one is resolved from the Splat service
        // locator.
        _phoneNumberConverter = phoneNumberConverter ?? Locator.Current.GetService<IPhoneNumberConverterService>();
    }

    public async Task<List<UciCallListEntry>> GetCallListAsync(DateTime endDate, DateTime startDate, UciCallDirection direction, UciCallResult callResult, string groupId, UciCallListEntryProperties orderBy, UciOrderDirection uciOrderDirection, int startOffset, int requestCount)
    {
        var uciCallListEntries = new List<UciCallListEntry>();
        // The permission check runs before any UCI work, so a caller without call-list permission
        // gets an empty list rather than an error.
        if (!IsPermissionGranted("calllist")) return uciCallListEntries;
        await Task.Run(() =>
        {
            try
            {
                if (Requests == null)
                    return;
                // The C# values are converted to UCI's types and passed positionally in the order
                // this method receives them, end date before start date.
                var convertedEndDate = TimeUtils.ConvertUciTimestampWithAdjustment(endDate);
                var convertedStartDate = TimeUtils.ConvertUciTimestampWithAdjustment(startDate);
                var callListEntryDirection = UciUtils.ConvertDirection(direction);
                var convertedCallResult = UciUtils.ConvertCallResult(callResult);
                var convertedCallListEntryProperty = UciUtils.ConvertOrderByProperty(orderBy);
                var convertedOrderDirection = UciUtils.ConvertOrderDirection(uciOrderDirection);
                Logger.Trace("");
                var uciCallList = Requests.getCallList(convertedEndDate, convertedStartDate, callListEntryDirection, convertedCallResult, groupId, convertedCallListEntryProperty, convertedOrderDirection, startOffset, requestCount);
                var list = uciCallList?.getEntries();
                if (list == null || list.size() == 0)
                    return;
                for (var i = 0; i < list.size(); i++)
                {
                    var entryTmp = (CallListEntry)list.get(i);
                    // Null entries in the Java list are skipped, so the result can hold fewer
                    // items than list.size() reports.
                    if (entryTmp == null)
                        continue;
                    var entry = new UciCallListEntry(entryTmp, _phoneNumberConverter);
                    uciCallListEntries.Add(entry);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
        // The list is filled inside the task's closure, so if an exception occurs partway through
        // the loop, the entries added before it are still returned. With no permission, a null
        // Requests, an empty page or any failure, the caller gets an empty or partial list, never
        // null.
        return uciCallListEntries;
    }

    public async Task DeleteCallListEntriesAsync(List<string> cdrIds)
    {
        await Task.Run(() =>
        {
            try
            {
                if (Requests == null)
                    return;
                if (cdrIds == null)
                    return;
                // The ids are converted to a Java linked list; if that list is empty, no delete
                // request is sent.
                var list = UciUtils.ConvertToJavaLinkedList(cdrIds);
                if (list.size() == 0)
                    return;
                Logger.Trace($"{cdrIds}");
                Requests.deleteCallListEntries(list);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task EditCommentAsync(string callListEntryId, string comment)
    {
        await Task.Run(() =>
        {
            try
            {
                if (Requests == null)
                    return;
                if (string.IsNullOrEmpty(callListEntryId))
                    return;
                // An empty comment is ignored rather than sent, so removing a comment has to go
                // through ClearCommentAsync.
                if (string.IsNullOrEmpty(comment))
                    return;
                Requests.setCallListEntryComment(callListEntryId, comment);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task ClearCommentAsync(string callListEntryId)
    {
        await Task.Run(() =>
        {
            try
            {
                if (Requests == null)
                    return;
                if (string.IsNullOrEmpty(callListEntryId))
                    return;
                Requests.clearCallListEntryComment(callListEntryId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task ToggleCalledBackAsync(string callListEntryId, bool calledBack)
    {
        await Task.Run(() =>
        {
            try
            {
                if (Requests == null)
                    return;
                if (string.IsNullOrEmpty(callListEntryId))
                    return;
                // The flag is sent exactly as given, so this sets the called-back state rather
                // than flipping it. An empty id sends nothing.
                Requests.setCallListEntryCalledBack(callListEntryId, calledBack);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    #endregion

    #region Callbacks from UCI

    public void newCallListEntry(CallListEntry entry)
    {
        var uciCallListEntry = new UciCallListEntry(entry, _phoneNumberConverter);
        // Each change event fills only one of NewEntry, UpdatedEntry or DeletedEntryIds, so
        // consumers can tell the kind of change by which property is set.
        EventService?.Enqueue(new UciCallListChangedEvent { NewEntry = uciCallListEntry });
    }

    public void updatedCallListEntry(CallListEntry entry)
    {
        var uciCallListEntry = new UciCallListEntry(entry, _phoneNumberConverter);
        EventService?.Enqueue(new UciCallListChangedEvent { UpdatedEntry = uciCallListEntry });
    }

    public void deletedCallListEntries(java.util.List entries)
    {
        // Deleted entries arrive as a Java list and are converted to a list of strings before
        // being queued.
        EventService?.Enqueue(new UciCallListChangedEvent { DeletedEntryIds = UciUtils.ConvertToStringList(entries) });
    }

    #endregion
}
