/*
 * Reads and deletes monitor list entries through UciMonitorListRequests, looks up the local file
 * path of an entry, and turns the list's push events into UciMonitorListChangedEvent messages on
 * the event service. Each server request runs in Task.Run with exceptions logged and swallowed, so
 * callers get an empty list, null or nothing instead of an exception. Entries are wrapped as
 * UciVoiceListEntry together with the phone number converter.
 */
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;
using Splat;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Call.Phone;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.Uci;

public class UciMonitorListService : UciService<UciMonitorListEvents, UciMonitorListRequests>, IUciMonitorListService
{
    private readonly IPhoneNumberConverterService _phoneNumberConverter;
    
    public UciMonitorListService(IUciConnectionService? uciConnectionService = null, IEventService? eventService = null, IPhoneNumberConverterService? phoneNumberConverter = null, string? agentName = null)
        : base(uciConnectionService, eventService, agentName)
    {
        // Falls back to the Splat locator when no converter is passed; the converter is handed to
        // every UciVoiceListEntry built here.
        _phoneNumberConverter = phoneNumberConverter ?? Locator.Current.GetService<IPhoneNumberConverterService>();
    }

    #region Implementation of IUciMonitorListService

    public async Task<List<UciVoiceListEntry>?> GetMonitorListAsync(DateTime endDate, DateTime startDate, UciMonitorListEntryProperties orderBy, UciOrderDirection uciOrderDirection, int startOffset, int requestCount)
    {
        // Created before the work starts and returned whatever happens, so a missing Requests, an
        // empty page or an exception all give an empty list, never null.
        var result = new List<UciVoiceListEntry>();

        await Task.Run(() =>
        {
            try
            {
                if (Requests != null)
                {
                    // The method takes the end date first, but getMonitorList below receives start
                    // then end; TimeUtils converts both with its adjustment.
                    var end = TimeUtils.ConvertUciTimestampWithAdjustment(endDate);
                    var start = TimeUtils.ConvertUciTimestampWithAdjustment(startDate);
                    var sort = UciUtils.ConvertOrderByProperty(orderBy);
                    var direction = UciUtils.ConvertOrderDirection(uciOrderDirection);
                    
                    Logger.Trace($"");

                    var monitorListEntries = Requests.getMonitorList(start, end, sort, direction, startOffset, requestCount);
                    var entries = monitorListEntries?.getEntries();
                    
                    if (entries == null || entries.size() == 0)
                    {
                        return;
                    }
                    
                    for (var i = 0; i < entries.size(); i++)
                    {
                        var uciMonitorListEntry = (MonitorListEntry)entries.get(i);

                        // Null items in the Java list are skipped rather than wrapped.
                        if (uciMonitorListEntry != null)
                        {
                            var entry = new UciVoiceListEntry(uciMonitorListEntry, _phoneNumberConverter);
                            result.Add(entry);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
        
        return result;
    }
        
    public async Task DeleteMonitorListEntryAsync(string monitoringId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Trace($"{monitoringId}");
                // Failures are only logged, so the caller cannot tell whether the entry was
                // deleted.
                Requests?.deleteMonitorListEntry(monitoringId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }
        
    public async Task DeleteMonitorListEntriesAsync(List<string> monitoringIds)
    {
        await Task.Run(() =>
        {
            try
            {
                if (Requests == null)
                {
                    return;
                }
                
                // Returns without a request when there is no Requests, no id list, or when the
                // converted list is empty.
                if (monitoringIds == null)
                {
                    return;
                }
                
                var ids = UciUtils.ConvertToJavaLinkedList(monitoringIds);
                
                if (ids.size() == 0)
                {
                    return;
                }
                
                Logger.Trace($"{monitoringIds}");
                Requests.deleteMonitorListEntries(ids);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task<FileStream?> GetMonitorFileStreamAsync(string monitoringId)
    {
        var filePath = await GetMonitorFileAsync(monitoringId);

        try
        {
            // FileMode.Open needs an existing file, so a null or empty path from
            // GetMonitorFileAsync or a missing file throws here; the exception is logged and null
            // is returned. The caller owns the returned stream and must dispose it.
            return new FileStream(filePath, FileMode.Open);
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
        
        return null;
    }

    public async Task<string> GetMonitorFileAsync(string monitoringId)
    {
        // Stays empty only when the request throws; if Requests or the returned file is null, the
        // ?. chain stores null instead.
        var localFilePath = string.Empty;
        
        await Task.Run(() =>
        {
            try
            {
                Logger.Trace($"{monitoringId}");
                var monitorFile = Requests?.getMonitorFile(monitoringId);
                

                localFilePath = monitorFile?.getPath();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
        
        return localFilePath;
    }

    #endregion Implementation of IUciMonitorListService

    #region Implementation of UciMonitorListEvents

    public void newMonitorListEntry(MonitorListEntry entry)
    {
        // Each pushed entry is wrapped and sent as a change event carrying only NewEntry.
        var uciEntry = new UciVoiceListEntry(entry, _phoneNumberConverter);
        EventService?.Enqueue(new UciMonitorListChangedEvent
        {
            NewEntry = uciEntry
        });
    }

    public void deletedMonitorListEntries(java.util.List entries)
    {
        // Deletions are sent as a change event carrying only the deleted ids, converted to
        // strings.
        EventService?.Enqueue(new UciMonitorListChangedEvent
        {
            DeletedEntryIds = UciUtils.ConvertToStringList(entries)
        });
    }
    
    #endregion Implementation of UciMonitorListEvents
}
