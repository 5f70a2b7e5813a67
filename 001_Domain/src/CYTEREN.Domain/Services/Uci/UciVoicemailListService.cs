/*
 * Wraps the UCI voicemail-list requests and events for the app. Request methods call the Java-side
 * Requests object on a thread pool thread, convert results into UciVoiceListEntry objects, and log
 * instead of throwing. UCI event callbacks become UciVoicemailListChangedEvent instances queued on
 * the event service. A mailbox cache is filled after connect, when the "voicemail" permission is
 * granted, and emptied on disconnect; it is exposed as a DynamicData change stream and as a
 * snapshot. When Requests is null, most methods do nothing or return an empty list or null.
 */
using System;
using System.Collections.Generic;
using uci = de.cyteren.integration.uci.java.v30;
using DynamicData;
using System.IO;
using System.Linq;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;
using System.Threading;
using System.Threading.Tasks;
using Splat;

namespace CYTEREN.Domain.Services.Uci
{
    public class UciVoicemailListService : UciService<uci.messages.events.UciVoicemailListEvents, uci.messages.requests.UciVoicemailListRequests>,
            IUciVoicemailListService, IEventReceiver, uci.messages.events.UciVoicemailListEvents
    {
        private readonly object _lock = new object();

        /// <summary>
        /// Taken from the constructor argument or the locator, and passed to every
        /// UciVoiceListEntry built here; it may still be null.
        /// </summary>
        private readonly IPhoneNumberConverterService? _phoneNumberConverter;
        /// <summary>
        /// Mailbox cache filled by CacheMailboxSettingsAsync and cleared by OnDisconnect.
        /// </summary>
        private readonly ISourceList<UciMailbox> _uciMailboxes;

        public UciVoicemailListService(
            IUciConnectionService? uciConnectionService = null, 
            IEventService? eventService = null,
            IPhoneNumberConverterService? phoneNumberConverter = null,
            string? agentName = null)
            : base(uciConnectionService, eventService, agentName)
        {
            _phoneNumberConverter = phoneNumberConverter ?? Locator.Current.GetService<IPhoneNumberConverterService>();
            _uciMailboxes = new SourceList<UciMailbox>();

            BeginQueueing();
        }


        /// <summary>
        /// DynamicData's Connect first emits the current mailboxes and then every later add or
        /// clear.
        /// </summary>
        public IObservable<IChangeSet<UciMailbox>> Connect()
        {
            return _uciMailboxes.Connect();
        }

        /// <summary>
        /// Returns a copy, so callers can keep or change it without touching the cache.
        /// </summary>
        public List<UciMailbox> GetCachedMailboxes()
        {
            return _uciMailboxes.Items.ToList();
        }

        /// <summary>
        /// Fetches one page of voicemail entries. The end date comes before the start date in the
        /// argument list. All arguments are converted to their Java forms and
        /// startOffset/requestCount select the page. Null entries are skipped. A null Requests, a
        /// null entry list or any exception gives an empty list, and exceptions are logged.
        /// </summary>
        public async Task<List<UciVoiceListEntry>> GetVoiceMailListAsync(DateTime endDate, DateTime startDate, string mailboxFilter, UciVoiceFolder folder, UciVoicemailListEntryProperties orderBy, UciOrderDirection uciOrderDirection, int startOffset, int requestCount)
        {
            var result = new List<UciVoiceListEntry>();

            // The result list is filled inside the thread-pool task and returned only after that
            // task has been awaited.
            await Task.Run(() =>
            {
                try
                {
                    if (Requests != null)
                    {
                        var javaEndDate = endDate.ConvertUciTimestampWithAdjustment();
                        var javaStartDate = startDate.ConvertUciTimestampWithAdjustment();
                        var javaMailboxFilter = mailboxFilter;
                        var javaFolder = folder.ConvertVoicemailFolder();
                        var javaOrderBy = orderBy.ConvertOrderByProperty();
                        var javaOrderDirection = uciOrderDirection.ConvertOrderDirection();

                        Logger.Trace("");
                        var entryList = Requests.getVoicemailList(javaEndDate, javaStartDate, javaMailboxFilter, javaFolder, javaOrderBy, javaOrderDirection, startOffset, requestCount);

                        var entries = entryList?.getEntries();
                        if (entries != null)
                        {
                            if (entries.size() > 0)
                            {
                                for (int i = 0; i < entries.size(); i++)
                                {
                                    var entry = (uci.types.VoicemailListEntry)entries.get(i);
                                    if (entry != null)
                                    {
                                        var voiceListEntry = new UciVoiceListEntry(entry, _phoneNumberConverter);
                                        result.Add(voiceListEntry);
                                    }
                                }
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

        /// <summary>
        /// Errors are logged, so the returned task completes normally even when the delete fails.
        /// </summary>
        public Task DeleteVoiceMailListEntryAsync(string voiceMailId)
        {
            return Task.Run(() =>
            {
                try
                {
                    Logger.Trace($"{voiceMailId}");
                    Requests?.deleteVoicemailListEntry(voiceMailId);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            });
        }

        /// <summary>
        /// No request is sent for a null Requests, a null list or an empty list; otherwise the ids
        /// go out in one request as a Java linked list.
        /// </summary>
        public Task DeleteVoiceMailEntriesAsync(List<string> voiceMailIds)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (Requests == null)
                    {
                        return;
                    }

                    if (voiceMailIds == null)
                    {
                        return;
                    }

                    var ids = voiceMailIds.ConvertToJavaLinkedList();

                    if (ids.size() == 0)
                    {
                        return;
                    }

                    Logger.Trace($"{voiceMailIds}");
                    Requests.deleteVoicemailListEntries(ids);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            });
        }

        /// <summary>
        /// Single-entry move; the folder is converted to its Java form, and errors are logged
        /// rather than thrown.
        /// </summary>
        public Task MoveVoiceMailListEntryAsync(string voiceMailId, UciVoiceFolder voiceMailFolder)
        {
            return Task.Run(() =>
            {
                try
                {
                    Logger.Trace($"{voiceMailId} -> {voiceMailFolder}");
                    Requests?.moveVoicemailListEntry(voiceMailId, voiceMailFolder.ConvertVoicemailFolder());
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            });
        }

        /// <summary>
        /// Same guards as DeleteVoiceMailEntriesAsync, then all ids are moved to one folder in a
        /// single request.
        /// </summary>
        public Task MoveVoiceMailListEntriesAsync(List<string> voiceMailIds, UciVoiceFolder voiceMailFolder)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (Requests == null)
                    {
                        return;
                    }

                    if (voiceMailIds == null)
                    {
                        return;
                    }

                    var ids = voiceMailIds.ConvertToJavaLinkedList();

                    if (ids.size() == 0)
                    {
                        return;
                    }

                    Logger.Trace($"{voiceMailIds} -> {voiceMailFolder}");
                    Requests.moveVoicemailListEntries(ids, voiceMailFolder.ConvertVoicemailFolder());
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            });
        }

        /// <summary>
        /// The path is captured in a closure and returned by ContinueWith whatever the outcome. It
        /// is null when Requests or the returned file is null, and stays empty when
        /// getVoicemailFile throws.
        /// </summary>
        public Task<string> GetVoiceMailFileAsync(string voiceMailId)
        {
            string localFilePath = string.Empty;

            return Task.Run(() =>
            {
                try
                {
                    var localFile = Requests?.getVoicemailFile(voiceMailId);
                    localFilePath = localFile?.getPath();

                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }).ContinueWith(
                task => localFilePath);
        }

        /// <summary>
        /// Opens the downloaded file for the caller, who then owns and must dispose the stream. A
        /// null or empty path makes the FileStream constructor throw, which is logged and gives
        /// null.
        /// </summary>
        public async Task<FileStream> GetVoiceMailFileStreamAsync(string voiceMailId)
        {
            string localFilePath = await GetVoiceMailFileAsync(voiceMailId);

            try
            {
                FileStream fs = new FileStream(localFilePath, FileMode.Open);
                return fs;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Finds the folder of a voicemail by paging through one day's entries in both the private
        /// and inbox folders. For a 14:30 timestamp the window runs from that day's midnight to the
        /// next, pages are offset 0, 15, 30 and so on, and the result is null on no match or after
        /// about five seconds.
        /// </summary>
        public async Task<UciVoiceFolder?> GetVoiceMailFolderAsync(string voiceMailId, DateTime timestamp)
        {
            UciVoiceFolder? uciVoiceFolder = null;

            var endDate = timestamp.Date.AddDays(1);
            var startDate = timestamp.Date;
            var startOffset = 0;
            var requestCount = 15;

            var cts = new CancellationTokenSource();

            try
            {
                // The timeout is only checked at the top of each loop; a page request already
                // running is not interrupted.
                cts.CancelAfter(TimeSpan.FromSeconds(5));

                while (true)
                {
                    if (cts.IsCancellationRequested)
                    {
                        // TaskCanceledException derives from OperationCanceledException, so it is
                        // caught below and the method returns null.
                        throw new TaskCanceledException();
                    }

                    var uciPrivateVoiceMailListEntries = await GetVoiceMailListAsync(endDate, startDate, string.Empty, UciVoiceFolder.VoicemailPrivate, UciVoicemailListEntryProperties.VoicemailId, UciOrderDirection.OrderAscending, startOffset, requestCount);
                    var uciInboxVoiceMailListEntries = await GetVoiceMailListAsync(endDate, startDate, string.Empty, UciVoiceFolder.VoicemailInbox, UciVoicemailListEntryProperties.VoicemailId, UciOrderDirection.OrderAscending, startOffset, requestCount);

                    // Private entries are appended to the inbox page, so one scan covers both
                    // folders at the same offset.
                    uciInboxVoiceMailListEntries.AddRange(uciPrivateVoiceMailListEntries);

                    var uciVoiceMailListEntries = uciInboxVoiceMailListEntries;
                    // Stops when both folders return nothing at this offset. Because
                    // GetVoiceMailListAsync returns an empty list on errors, a failed request also
                    // ends the search.
                    if (!uciVoiceMailListEntries.Any())
                    {
                        break;
                    }

                    foreach (var uciVoiceMailListEntry in uciVoiceMailListEntries)
                    {
                        if (uciVoiceMailListEntry.Id == voiceMailId)
                        {
                            uciVoiceFolder = uciVoiceMailListEntry.UciVoiceFolder;
                            break;
                        }
                    }

                    if (uciVoiceFolder != null)
                    {
                        break;
                    }

                    // One offset is shared by both folders, so a folder with fewer entries simply
                    // returns empty pages while the other is still paged.
                    startOffset += requestCount;

                }

            }
            catch (OperationCanceledException)
            {
                Logger.Info("Task cancelled: timed out");
            }
            finally
            {
                cts.Dispose();
            }

            return uciVoiceFolder;
        }

        /// <summary>
        /// Synchronous request; an empty id is ignored and errors are logged.
        /// </summary>
        public void CallVoicemailWithPhone(string voicemailId, string phoneId)
        {
            if (string.IsNullOrEmpty(voicemailId))
            {
                return;
            }

            try
            {
                Requests?.callVoicemailWithPhone(voicemailId, phoneId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// UCI callback for a new entry. The entry is wrapped and queued as a change event; with no
        /// EventService it is dropped.
        /// </summary>
        public void newVoicemailListEntry(uci.types.VoicemailListEntry entry)
        {
            var uciVoiceListEntry = new UciVoiceListEntry(entry, _phoneNumberConverter);

            var @event = new UciVoicemailListChangedEvent
            {
                NewEntry = uciVoiceListEntry
            };

            this.EventService?.Enqueue(@event);
        }


        /// <summary>
        /// Only the deleted ids are forwarded, converted from the Java list to strings.
        /// </summary>
        public void deletedVoicemailListEntries(java.util.List entries)
        {
            var @event = new UciVoicemailListChangedEvent
            {
                DeletedEntryIds = entries.ConvertToStringList()
            };

            this.EventService?.Enqueue(@event);
        }


        /// <summary>
        /// Each item in the list is moved data whose contained entry is wrapped, so the event
        /// carries full entries, not just ids.
        /// </summary>
        public void movedVoicemailListEntries(java.util.List entries)
        {
            var movedEntries = new List<UciVoiceListEntry>();

            for (var i = 0; i < entries.size(); i++)
            {
                var movedData = (uci.types.VoicemailListEntryMovedData)entries.get(i);
                var voiceListEntry = movedData.getVoicemailListEntry();
                movedEntries.Add(new UciVoiceListEntry(voiceListEntry, _phoneNumberConverter));
            }

            var @event = new UciVoicemailListChangedEvent
            {
                MovedEntries = movedEntries
            };

            this.EventService?.Enqueue(@event);
        }

        /// <summary>
        /// The base connect logic runs first, then filling the mailbox cache is queued instead of
        /// run inline.
        /// </summary>
        protected override void OnConnect()
        {
            base.OnConnect();

            Enqueue(CacheMailboxSettingsAsync);
        }

        /// <summary>
        /// Clearing emits removals to Connect subscribers and leaves the cache empty for the next
        /// connect.
        /// </summary>
        protected override void OnDisconnect()
        {
            base.OnDisconnect();

            _uciMailboxes.Clear();

        }

        /// <summary>
        /// Loads mailboxes only when the "voicemail" permission is granted and Requests exists.
        /// Null mailboxes are skipped and the rest are added with one AddRange, so subscribers get
        /// a single change set. The cache is not cleared here; OnDisconnect empties it between
        /// connections.
        /// </summary>
        private Task CacheMailboxSettingsAsync()
        {
            if (!IsPermissionGranted("voicemail"))
            {
                return Task.CompletedTask;
            }

            if (Requests == null)
            {
                return Task.CompletedTask;
            }

            return Task.Run(() =>
            {
                try
                {
                    Logger.Trace("Get mailbox settings");
                    var mailboxes = new List<UciMailbox>();
                    var javaMailboxes = Requests.getMailboxes();

                    if (javaMailboxes == null)
                    {
                        return;
                    }

                    for (int i = 0; i < javaMailboxes.size(); i++)
                    {
                        var mailbox = (uci.types.Mailbox)javaMailboxes.get(i);
                        if (mailbox != null)
                        {
                            var uciMailbox = new UciMailbox(mailbox.getId(), mailbox.getName());
                            mailboxes.Add(uciMailbox);
                            Logger.Info("Mailbox: ID: " + uciMailbox.MailboxId + ", name: " + uciMailbox.MailboxName);
                        }
                    }

                    _uciMailboxes.AddRange(mailboxes);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }

            });
        }
    }
}
