/*
 * Keeps the local chat history in step with the server archive by paging through lists of archived
 * collections and then through the messages of each collection. A ten-minute timer calls
 * StartSync, which sends a list request starting a little before the last sync time. Each list
 * reply queues one retrieve request per one-to-one collection and, while pages remain, asks for
 * the next list page. Each retrieve reply hands its messages to the chat service and asks for its
 * next page. Pending requests sit in two dictionaries keyed by stanza id under one lock, and a
 * second timer drops any request left unanswered for a minute.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using NLog;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Models.Chat;

namespace CYTEREN.Domain.Services.Chat
{
    public class ArchiveSyncController : IDisposable
    {
        private readonly Logger _logger;

        /// <summary>
        /// Outstanding list requests by stanza id; this dictionary object is also the lock for both
        /// dictionaries and for the sync state, so reply handlers and timer ticks see them
        /// consistently.
        /// </summary>
        private readonly ConcurrentDictionary<string, IqCollectionListRequest> _syncRunningCollectionListRequests = new();

        /// <summary>
        /// Outstanding retrieve requests by stanza id; a reply whose id is not here, because it
        /// timed out or sync was stopped, is ignored.
        /// </summary>
        private readonly ConcurrentDictionary<string, IqCollectionRetrieveRequest> _syncRunningCollectionRetrieveRequests = new();

        /// <summary>
        /// Time of the newest archived collection or message seen; MinValue means nothing has been
        /// synced yet, so the next sync asks for the whole history.
        /// </summary>
        private DateTime _lastSync = DateTime.MinValue;

        public bool IsSynchronized { get; private set; }

        private string _ownJabberId = string.Empty;

        private readonly ChatService? _chatService;

        private readonly Timer _syncChatHistoryTimer;
        private readonly Timer _syncChatHistoryWaitForResponsesTimer;

        public ArchiveSyncController(ChatService chatService, string agentName)
        {
            _logger = NLogConfigurator.GetLogger4CurrentClass(agentName);

            _chatService = null;

            _chatService = chatService;
            // Both timers are created stopped (due time and period -1) and only run after
            // StartAutomaticChatHistorySynchronization.
            _syncChatHistoryTimer = new Timer(OnSyncChatHistoryTimer_Elapsed, null, -1, -1);
            _syncChatHistoryWaitForResponsesTimer = new Timer(OnSyncChatHistoryWaitForResponsesTimer_Elapsed, null, -1, -1);
            IsSynchronized = false;
        }

        internal void StartAutomaticChatHistorySynchronization(DateTime lastSync, string ownJabberId)
        {
            lock (_syncRunningCollectionListRequests)
            {
                try
                {
                    // Stopping first clears pending requests and resets the state, so replies from
                    // a previous session no longer match and are dropped.
                    StopAutomaticChatHistorySynchronization();
                    _ownJabberId = ownJabberId;
                    _lastSync = lastSync;
                    // The first sync runs one second after start and then every 600000 ms (ten
                    // minutes), while the timeout check runs every five seconds.
                    _syncChatHistoryTimer.Change(1000, 600000);
                    _syncChatHistoryWaitForResponsesTimer.Change(5000, 5000);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        public void StopAutomaticChatHistorySynchronization()
        {
            lock (_syncRunningCollectionListRequests)
            {
                try
                {
                    // With the dictionaries cleared, replies still in flight fail TryRemove in the
                    // reply handlers and are ignored.
                    ClearSyncRequestsLists();
                    IsSynchronized = false;
                    _ownJabberId = string.Empty;
                    _lastSync = DateTime.MinValue;
                    _syncChatHistoryTimer?.Change(-1, -1);
                    _syncChatHistoryWaitForResponsesTimer?.Change(-1, -1);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        private void OnSyncChatHistoryTimer_Elapsed(object sender)
        {
            StartSync();
        }

        private void OnSyncChatHistoryWaitForResponsesTimer_Elapsed(object sender)
        {
            lock (_syncRunningCollectionListRequests)
            {
                if (_syncRunningCollectionListRequests.IsEmpty && _syncRunningCollectionRetrieveRequests.IsEmpty)
                {
                    return;
                }

                DateTime now = DateTime.Now;
                // Requests older than one minute are dropped; with the five-second tick an
                // unanswered request is given up 60 to 65 seconds after it was sent, which lets
                // IsSyncInProgress turn false so a later tick can start a new sync.
                TimeSpan timeout = new TimeSpan(0, 1, 0);
                List<string> deleteThese = new List<string>();
                foreach (IqCollectionListRequest request in _syncRunningCollectionListRequests.Values)
                {
                    if (now - request.Timestamp >= timeout)
                    {
                        deleteThese.Add(request.getStanzaId());
                        _logger.Warn($"IqCollectionListRequest timed out: {request.Timestamp}");
                    }
                }

                foreach (string key in deleteThese)
                {
                    _syncRunningCollectionListRequests.TryRemove(key, out _);
                }

                deleteThese.Clear();
                foreach (IqCollectionRetrieveRequest request in _syncRunningCollectionRetrieveRequests.Values)
                {
                    if (now - request.Timestamp >= timeout)
                    {
                        deleteThese.Add(request.getStanzaId());
                        _logger.Warn($"IqCollectionRetrieveRequest timed out: {request.Timestamp}");
                    }
                }

                foreach (string key in deleteThese)
                {
                    _syncRunningCollectionRetrieveRequests.TryRemove(key, out _);
                }
            }
        }

        private bool IsSyncInProgress()
        {
            // The lock is reentrant, so callers already holding it, such as ClearSyncRequestsLists
            // and StartSync, call this without blocking.
            lock (_syncRunningCollectionListRequests)
            {
                return !_syncRunningCollectionListRequests.IsEmpty || !_syncRunningCollectionRetrieveRequests.IsEmpty;
            }
        }

        private void ClearSyncRequestsLists()
        {
            lock (_syncRunningCollectionListRequests)
            {
                if (!IsSyncInProgress())
                {
                    return;
                }

                _logger.Trace("Stop synchronization.");
                _syncRunningCollectionListRequests.Clear();
                _syncRunningCollectionRetrieveRequests.Clear();
            }
        }

        private void StartSync()
        {
            // The tick is skipped when there is no chat service or it is not logged in; the timer
            // keeps running and tries again ten minutes later.
            if (_chatService is not { IsLoggedIn: true })
            {
                return;
            }

            _logger.Trace("");
            lock (_syncRunningCollectionListRequests)
            {
                // A sync still waiting for replies is left to finish; a new one starts only when
                // both dictionaries are empty.
                if (IsSyncInProgress())
                {
                    return;
                }

                DateTime updateSince = _lastSync;

                // Example: with _lastSync at 10:00 the list is requested from 07:59, two hours and
                // one minute earlier, so collections around the previous sync point are fetched
                // again; a MinValue start stays MinValue and asks for the whole archive.
                if (updateSince != DateTime.MinValue)
                {
                    TimeSpan cooldown = new TimeSpan(days: 0, hours: 2, minutes: 1, seconds: 0);
                    // This check keeps the subtraction from going below DateTime.MinValue, which
                    // would throw.
                    if (updateSince > DateTime.MinValue + cooldown)
                    {
                        updateSince -= cooldown;
                    }
                }

                _logger.Trace($"Update since: {updateSince} {updateSince.Kind}");
                // An empty partner address with index 0 and an open end at MaxValue asks for the
                // first page of collections with any partner.
                RequestChatHistoryCollectionList(string.Empty, updateSince, DateTime.MaxValue, 0);
            }
        }

        private void RequestChatHistoryCollectionList(string withJabberId, DateTime start, DateTime end, int after)
        {
            if (_chatService?.OpenFireConnection is null)
            {
                return;
            }

            try
            {
                IqCollectionListRequest pkt = new IqCollectionListRequest(withJabberId, start, end, after);
                lock (_syncRunningCollectionListRequests)
                {
                    // The request is registered before it is sent, so even a fast reply finds its
                    // entry.
                    _syncRunningCollectionListRequests[pkt.getStanzaId()] = pkt;
                }

                _logger.Trace($"Start time: {start}, after: {after}, request ID: {pkt.getStanzaId()}");
                _chatService.LogPacket(true, pkt);
                _chatService.OpenFireConnection.sendStanza(pkt);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        private void RequestChatHistoryCollection(string withJabberId, string start, int after)
        {
            if (_chatService?.OpenFireConnection is null)
            {
                return;
            }

            try
            {
                IqCollectionRetrieveRequest pkt = new IqCollectionRetrieveRequest(withJabberId, start, after);
                lock (_syncRunningCollectionListRequests)
                {
                    // Registered under its stanza id before sending, like list requests, so
                    // OnIqChatReceived can match the reply.
                    _syncRunningCollectionRetrieveRequests[pkt.getStanzaId()] = pkt;
                }

                _logger.Trace(
                    $"With: {withJabberId}, start time: {start}, start index: {after}, request ID: {pkt.getStanzaId()}"
                );
                _chatService.LogPacket(true, pkt);
                _chatService.OpenFireConnection.sendStanza(pkt);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        internal void OnIqCollectionListReceived(IqCollectionListPacket packet)
        {
            string stanzaId = packet.getStanzaId();
            _logger.Trace(stanzaId);
            _chatService?.LogPacket(false, packet);

            lock (_syncRunningCollectionListRequests)
            {
                // Only replies to a pending request are processed; removing the entry ends its
                // timeout tracking and lets IsSyncInProgress become false once all replies are in.
                if (!_syncRunningCollectionListRequests.TryRemove(stanzaId, out IqCollectionListRequest?
                        request
                    ))
                {
                    return;
                }

                int pageSize = packet.Chats.Count;
                // An empty page ends this list chain without setting IsSynchronized or moving
                // _lastSync.
                if (pageSize == 0)
                {
                    return;
                }

                foreach (CollectionListChatElement chat in packet.Chats)
                {
                    // Collections whose partner address contains "@chatrooms." are not retrieved;
                    // every other collection gets its own retrieve chain starting at index 0.
                    if (!chat.With.Contains("@chatrooms."))
                    {
                        RequestChatHistoryCollection(chat.With, chat.Start, 0);
                    }
                }

                int indexFirst = packet.Set.IndexAt;
                int indexTotal = packet.Set.Count;

                bool isFirstPage = indexFirst == 0;
                // Example: IndexAt 0, 30 chats and Count 75 give indexLast 30, so the next page is
                // requested with after 30; at IndexAt 60 with 15 chats indexLast is 75, which
                // makes it the last page.
                int indexLast = indexFirst + pageSize;
                bool isLastPage = indexLast >= indexTotal;

                _logger.Trace(
                    $"Count received: {pageSize}, count available: {indexTotal}, index first received: {indexFirst}, is first page: {isFirstPage}, is last page: {isLastPage}"
                );

                if (isLastPage)
                {
                    List<CollectionListChatElement> chats = packet.Chats;
                    // The start time of the final collection on the last page is taken as the
                    // newest time for the list chain.
                    string lastSyncUtcString = chats[chats.Count - 1].Start;
                    // This is bullying, because the server does not provide
                    // the seconds of the last received message, only the minutes.
                    // -> https://xmpp.org/extensions/xep-0136.html#servertasks
                    // 2.3.1 Retrieving Message Collections
                    // When retrieving collections, the timezone associated with all times (e.g., in <set/>)
                    // is UTC. Servers MUST provide times with a UTC "Z" time zone and MUST NOT include
                    // seconds in the time offsets (e.g., servers should not send "5:01:35.123", only "5:10Z").
                    DateTime lastSyncUtc = TimeStampFromSync(lastSyncUtcString, 0);
                    // _lastSync only moves forward, so a reply carrying an older time cannot pull
                    // the next sync window back.
                    if (lastSyncUtc > _lastSync)
                    {
                        _lastSync = lastSyncUtc;
                    }

                    // This can be set while retrieve requests for the collections just listed are
                    // still pending.
                    IsSynchronized = true;
                    return;
                }

                // Follow-up pages reuse the original request's start time, so the index counts
                // against the same result set.
                RequestChatHistoryCollectionList(string.Empty, request.StartUtc, DateTime.MaxValue, indexLast);
            }
        }

        private DateTime TimeStampFromSync(string lastSyncUtcString, int offsetSeconds)
        {
            // Parsing uses the invariant culture and converts the result to UTC, so the zone given
            // in the server's string is applied rather than the local time zone.
            if (!DateTime.TryParse(
                    lastSyncUtcString,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal,
                    out DateTime lastSyncUtc
                ))
            {
                _logger.Warn("Could not parse timestamp: " + lastSyncUtcString);
                // An unparsable string yields the current UTC time, which the callers may then
                // store as _lastSync.
                return DateTime.UtcNow;
            }

            if (offsetSeconds != 0)
            {
                // Example: a collection start of 05:10 with an offset of 35 gives 05:10:35.
                lastSyncUtc = lastSyncUtc.AddSeconds(offsetSeconds);
            }

            return lastSyncUtc;
        }

        internal void OnIqChatReceived(IqChatPacket packet)
        {
            string stanzaId = packet.getStanzaId();
            _logger.Trace(stanzaId);
            _chatService?.LogPacket(false, packet);

            lock (_syncRunningCollectionListRequests)
            {
                // Replies to unknown or expired retrieve requests are dropped, and removing the
                // entry here ends the request's timeout tracking.
                if (!_syncRunningCollectionRetrieveRequests.TryRemove(stanzaId, out IqCollectionRetrieveRequest?
                        request
                    ))
                {
                    return;
                }

                int pageSize = packet.Messages.Count;
                if (pageSize == 0)
                {
                    // An empty page forwards nothing and ends this collection's chain.
                    return;
                }

                int indexFirst = packet.Set.IndexAt;
                int indexTotal = packet.Set.Count;

                bool isFirstPage = indexFirst == 0;
                int indexLast = indexFirst + packet.Messages.Count;
                bool isLastPage = indexLast >= indexTotal;

                _logger.Trace(
                    $"Count received: {pageSize}, count available: {indexTotal}, index first received: {indexFirst}, is first page: {isFirstPage}, is last page: {isLastPage}"
                );

                if (isLastPage)
                {
                    List<ChatMessageElement> messages = packet.Messages;
                    // The collection's start time plus the last message's Seconds offset gives the
                    // time of the newest message in this collection.
                    int lastSyncOffsetSeconds = messages[messages.Count - 1].Seconds;
                    // This is bullying, because the server does not provide
                    // the seconds of the last received message, only the minutes.
                    // -> https://xmpp.org/extensions/xep-0136.html#servertasks
                    // 2.3.1 Retrieving Message Collections
                    // When retrieving collections, the timezone associated with all times (e.g., in <set/>)
                    // is UTC. Servers MUST provide times with a UTC "Z" time zone and MUST NOT include
                    // seconds in the time offsets (e.g., servers should not send "5:01:35.123", only "5:10Z").
                    DateTime lastSyncUtc = TimeStampFromSync(request.Start, lastSyncOffsetSeconds);
                    if (lastSyncUtc > _lastSync)
                    {
                        _lastSync = lastSyncUtc;
                    }

                    IsSynchronized = true;
                }

                // Every non-empty page is handed to the chat service with the collection start,
                // the partner and _lastSync, which on the last page already includes this
                // collection.
                _chatService?.OnReceivedArchivedMessages(packet.Messages, request.Start, request.With, _lastSync,
                    _ownJabberId
                );
                if (!isLastPage)
                {
                    // The next page begins at indexLast within the same collection.
                    RequestChatHistoryCollection(request.With, request.Start, indexLast);
                }
            }
        }

        public void Dispose()
        {
            // Stopping first halts both timers and clears pending requests before the timers are
            // disposed.
            StopAutomaticChatHistorySynchronization();
            _syncChatHistoryTimer?.Dispose();
            _syncChatHistoryWaitForResponsesTimer?.Dispose();
        }
    }
}
