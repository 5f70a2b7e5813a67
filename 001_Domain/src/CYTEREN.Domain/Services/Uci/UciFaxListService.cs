/*
 * Wraps the UCI fax-list requests in async methods and turns the interface's fax-list callbacks
 * into domain events. Each request method runs the synchronous Requests call inside Task.Run and
 * converts between domain and Java types through UciUtils. Each one logs and swallows any
 * exception, so callers get an empty or default result instead of an error. The callback methods
 * implement UciFaxListEvents. They wrap incoming FaxListEntry objects in UciFaxListEntry, using
 * the converter from the constructor, and enqueue a UciFaxListChangedEvent on EventService.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using de.cyteren.integration.uci.java.v30;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;
using CYTEREN.Domain.Models.Uci;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Call.Phone;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using Splat;

namespace CYTEREN.Domain.Services.Uci
{
    public class UciFaxListService : UciService<UciFaxListEvents, UciFaxListRequests>, IUciFaxListService, UciFaxListEvents
    {
        /// <summary>
        /// Handed to every UciFaxListEntry built here, so page results and callback events format
        /// phone numbers through the same converter.
        /// </summary>
        private readonly IPhoneNumberConverterService _phoneNumberConverter;

        public UciFaxListService(IUciConnectionService uciConnectionService = null, IEventService eventService = null,
            IPhoneNumberConverterService phoneNumberConverter = null,
            string agentName = null) :
            base(uciConnectionService, eventService, agentName)
        {
            // Without an injected converter, the one registered with the Splat Locator is used; if
            // none is registered, the field stays null and is passed on to each UciFaxListEntry as
            // is.
            _phoneNumberConverter = phoneNumberConverter ?? Locator.Current.GetService<IPhoneNumberConverterService>();
        }

        /// <summary>
        /// Returns one page of the fax list and never returns null. The list stays empty when there
        /// is no request channel, when the reply has no entries, or when the call throws. If the
        /// loop throws partway, entries added before that point are still returned. endDate comes
        /// before startDate both here and in the getFaxList call.
        /// </summary>
        public async Task<List<UciFaxListEntry>> GetFaxListAsync(DateTime endDate, DateTime startDate,
            UciFaxFolder folder, string groupRestriction,
            UciFaxListEntryProperties orderBy, UciOrderDirection uciOrderDirection,
            int startOffset, int requestCount)
        {
            var result = new List<UciFaxListEntry>();
            await Task.Run(() =>
            {
                try
                {
                    if (Requests == null)
                    {
                        return;
                    }

                    // Both bounds go through the same UCI timestamp conversion, so they share one
                    // time base.
                    var realEndDate = TimeUtils.ConvertUciTimestampWithAdjustment(endDate);
                    var realStartDate = TimeUtils.ConvertUciTimestampWithAdjustment(startDate);
                    var uciOrderByProperty = UciUtils.ConvertOrderByProperty(orderBy);
                    var orderDirection = UciUtils.ConvertOrderDirection(uciOrderDirection);
                    var faxListEntryFolder = UciUtils.ConvertFaxFolder(folder);

                    Logger.Trace("");
                    // getEntries is skipped when getFaxList returns null, leaving uciFaxEntryList
                    // null for the check below.
                    var uciFaxEntryList = this.Requests.getFaxList(realEndDate, realStartDate, faxListEntryFolder,
                        groupRestriction, uciOrderByProperty, orderDirection, startOffset, requestCount)?.getEntries();

                    if (uciFaxEntryList == null || uciFaxEntryList.size() == 0)
                    {
                        return;
                    }

                    for (var i = 0; i < uciFaxEntryList.size(); i++)
                    {
                        // The Java list is untyped, so each element is cast; null elements are
                        // skipped rather than wrapped.
                        var javaObject = (FaxListEntry)uciFaxEntryList.get(i);
                        if (javaObject == null)
                        {
                            continue;
                        }

                        var uciFaxListEntry = new UciFaxListEntry(javaObject, _phoneNumberConverter);
                        result.Add(uciFaxListEntry);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            });
            return result;
        }

        /// <summary>
        /// Does nothing when there is no request channel; errors are logged, not rethrown, so the
        /// task completes either way.
        /// </summary>
        public async Task DeleteFaxListEntryAsync(string faxId)
        {
            await Task.Run(() =>
                {
                    try
                    {
                        Logger.Trace($"{faxId}");
                        Requests?.deleteFaxListEntry(faxId);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }
                });
        }

        /// <summary>
        /// Sends one batch delete. Nothing is sent when Requests or the id list is null, or when
        /// the converted Java list has no elements.
        /// </summary>
        public async Task DeleteFaxListEntriesAsync(List<string> faxEntryIds)
        {
            await Task.Run(() =>
                {
                    try
                    {
                        if (Requests == null)
                        {
                            return;
                        }

                        if (faxEntryIds == null)
                        {
                            return;
                        }

                        var javaLinkedList = UciUtils.ConvertToJavaLinkedList(faxEntryIds);
                        if (javaLinkedList.size() == 0)
                        {
                            return;
                        }

                        Logger.Trace($"{faxEntryIds}");
                        Requests.deleteFaxListEntries(javaLinkedList);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }
                });
        }

        /// <summary>
        /// The domain folder is converted to the UCI folder type inside the request call; as with
        /// delete, a missing request channel makes this a no-op.
        /// </summary>
        public async Task MoveFaxListEntryAsync(string faxId, UciFaxFolder uciFaxFolder)
        {
            await Task.Run(() =>
                {
                    try
                    {
                        Logger.Trace($"{faxId} -> {uciFaxFolder}");
                        Requests?.moveFaxListEntry(faxId, UciUtils.ConvertFaxFolder(uciFaxFolder));
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }
                });
        }

        /// <summary>
        /// Uses the same guards as the batch delete: a null Requests, null ids or an empty
        /// converted list send nothing.
        /// </summary>
        public async Task MoveFaxListEntriesAsync(List<string> faxIds, UciFaxFolder uciFaxFolder)
        {
            await Task.Run(() =>
                {
                    try
                    {
                        if (Requests == null)
                        {
                            return;
                        }

                        if (faxIds == null)
                        {
                            return;
                        }

                        var javaLinkedList = UciUtils.ConvertToJavaLinkedList(faxIds);
                        if (javaLinkedList.size() == 0)
                        {
                            return;
                        }

                        Logger.Trace($"{faxIds} -> {uciFaxFolder}");
                        Requests.moveFaxListEntries(javaLinkedList, UciUtils.ConvertFaxFolder(uciFaxFolder));
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }
                });
        }

        /// <summary>
        /// Resolves a fax to a local file path from the getFaxFile reply. The return value
        /// separates the cases: string.Empty if the request throws, null if there is no request
        /// channel or no file in the reply, otherwise the reply's path.
        /// </summary>
        public async Task<string> GetFaxFileAsync(string faxId)
        {
            var localFilePath = string.Empty;
            await Task.Run(() =>
            {
                try
                {
                    Logger.Trace($"{faxId}");
                    var faxFile = Requests?.getFaxFile(faxId);
                    localFilePath = faxFile?.getPath();
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            });
            return localFilePath;
        }

        /// <summary>
        /// Opens the path from GetFaxFileAsync with FileMode.Open, which uses read-write access. A
        /// null, empty or missing path makes the constructor throw; that is logged and turned into
        /// a null return. The caller owns the returned stream and must dispose it.
        /// </summary>
        public async Task<FileStream> GetFaxFileStreamAsync(string faxId)
        {
            var fileName = await GetFaxFileAsync(faxId);
            try
            {
                return new FileStream(fileName, FileMode.Open);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            return null;
        }
        /// <summary>
        /// Callback for a single new entry: it is wrapped and sent as an event carrying only
        /// NewEntry. With no EventService, the event is dropped.
        /// </summary>
        public void newFaxListEntry(FaxListEntry entry)
        {
            var entry1 = new UciFaxListEntry(entry, _phoneNumberConverter);
            var @event = new UciFaxListChangedEvent
            {
                NewEntry = entry1
            };
            EventService?.Enqueue(@event);
        }

        /// <summary>
        /// Deleted entries arrive as a Java list that is converted to strings for DeletedEntryIds.
        /// </summary>
        public void deletedFaxListEntries(java.util.List entries)
        {
            var @event = new UciFaxListChangedEvent
            {
                DeletedEntryIds = UciUtils.ConvertToStringList(entries)
            };
            EventService?.Enqueue(@event);
        }

        /// <summary>
        /// Each element is a FaxListEntryMovedData, and only its FaxListEntry is kept. The whole
        /// batch goes out as one event.
        /// </summary>
        public void movedFaxListEntries(java.util.List entries)
        {
            var uciFaxListEntries = new List<UciFaxListEntry>();
            for (var i = 0; i < entries.size(); i++)
            {
                var data = (FaxListEntryMovedData)entries.get(i);
                var entry = data.getFaxListEntry();
                var uciFaxListEntry = new UciFaxListEntry(entry, _phoneNumberConverter);
                uciFaxListEntries.Add(uciFaxListEntry);
            }

            var @event = new UciFaxListChangedEvent
            {
                MovedEntries = uciFaxListEntries
            };
            EventService?.Enqueue(@event);
        }
    }
}
