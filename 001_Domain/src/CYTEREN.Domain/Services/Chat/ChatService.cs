/*
 * Runs the XMPP chat client. It logs in over a TLS-required TCP connection, keeps one-to-one and
 * multi-user chat sessions in observable DynamicData lists, and hands archive, carbon-copy and
 * file-transfer work to helper controllers. Configuration events, connection callbacks, incoming
 * messages, stanzas, invitations and roster or group-setting changes are mostly turned into
 * Func<Task> work items through Enqueue and run by HandleQueuedObjectAsync. LoginAsync fills the
 * connection, manager and own-identity members that most other methods read. LogoutAsync tears
 * them down and nulls them, so methods check OpenFireConnection or _chatManager first and return
 * null or false while logged out. Display names come from the roster and are cached until logout.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Chat;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.Group;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.Utils;
using TrackedEvent = CYTEREN.Utils.TrackedEvent;
using Exception = System.Exception;
using System.Collections.Concurrent;
using System.Globalization;
using ikvm.extensions;
using java.lang;
using java.util;
using java.util.function;
using javax.net.ssl;
using NLog;
using DynamicData;
using org.jivesoftware.smack;
using org.jivesoftware.smack.chat2;
using org.jivesoftware.smack.filter;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.packet.id;
using org.jivesoftware.smack.provider;
using org.jivesoftware.smack.roster;
using org.jivesoftware.smack.tcp;
using org.jivesoftware.smack.util;
using org.jivesoftware.smackx.disco;
using org.jivesoftware.smackx.disco.packet;
using org.jivesoftware.smackx.forward.packet;
using org.jivesoftware.smackx.muc;
using org.jivesoftware.smackx.muc.packet;
using org.jivesoftware.smackx.xdata.form;
using org.jxmpp.jid;
using org.jxmpp.jid.impl;
using org.jxmpp.jid.parts;
using SolvaRia.Utils.Utils;
using Splat;

namespace CYTEREN.Domain.Services.Chat
{
    using Presence = org.jivesoftware.smack.packet.Presence;

    /// <summary>
    /// This instance implements the Smack connection, chat, stanza listener, filter, predicate and
    /// invitation callbacks itself, so the one object is registered with the connection for all of
    /// them. The AsyncQueue base supplies Enqueue and the queue that the constructor starts.
    /// </summary>
    public class ChatService : AsyncQueue<Func<Task>>, ConnectionListener, IncomingChatMessageListener, OutgoingChatMessageListener,
        StanzaListener, StanzaFilter, Predicate, InvitationListener, IEventReceiver, IChatService, IDisposable
    {
        /// <summary>
        /// Any dependency not passed in is resolved from the Splat Locator, and the event service
        /// is registered only if one is found. The helper controllers receive this instance and the
        /// agent name. The queue is started last, after the group-setting and roster-loaded
        /// subscriptions are in place.
        /// </summary>
        public ChatService(IEventService? eventService = null, IRestUsersService? restUsersService = null, IUciGroupService? uciGroupService = null,
            string? agentName = null)
        {
            AgentName = agentName;
            _logger = NLogConfigurator.GetLogger4CurrentClass(AgentName ?? string.Empty);

            if (eventService == null)
            {
                eventService = Locator.Current.GetService<IEventService>();
            }
            eventService?.Register(this);
            _restUsersService = restUsersService ?? Locator.Current.GetService<IRestUsersService>();

            _uciGroupService = uciGroupService ?? Locator.Current.GetService<IUciGroupService>();
            // Each group-settings change enqueues a reload of the default persistent group rooms.
            // Subscribe with no handler keeps the Do side effect running.
            _uciGroupService.UciGroupSettingsChanged.Do(OnUciGroupSettingsChanged).Subscribe();

            SmackUtils.Initialize();
            ChatHistoryController = new ChatHistoryController(this, agentName);
            _archiveSyncController = new ArchiveSyncController(this, AgentName);
            _fileTransferController = new FileTransferController(this, AgentName);
            RosterController = new RosterController(agentName);
            // The roster reports its loading state through this observable, and OnRosterLoaded
            // acts only on true.
            RosterController.RosterLoadedChanged.Do(OnRosterLoaded).Subscribe();

            // Starts the queue that hands each enqueued work item to HandleQueuedObjectAsync.
            BeginQueueing();
        }

        private readonly NLog.Logger _logger;
        private readonly IRestUsersService _restUsersService;
        private readonly IUciGroupService _uciGroupService;

        /// <summary>
        /// The controllers live as long as the service. Login and logout bind them to each
        /// connection and unbind them again, and Dispose releases them.
        /// </summary>
        internal readonly RosterController RosterController;
        private readonly ArchiveSyncController _archiveSyncController;
        private readonly FileTransferController _fileTransferController;
        internal readonly ChatHistoryController ChatHistoryController;

        private bool _disposed;

        internal string AgentName { get; private set; }

        /// <summary>
        /// Set by LoginAsync and reset to null by LogoutAsync. Many methods treat null as logged
        /// out.
        /// </summary>
        internal XMPPTCPConnection OpenFireConnection { get; private set; } = null!;

        /// <summary>
        /// Non-null from the start of a login until the end of a logout. connectionClosedOnError
        /// uses it both as the input for a retry and as the sign that a session is still wanted.
        /// </summary>
        private ConnectionSettings _connectionSettings = null!;
        /// <summary>
        /// Null after logout. OpenPeer2PeerChatSessionAsync and the multi-user creation methods
        /// check it to detect the logged-out state.
        /// </summary>
        private ChatManager _chatManager = null!;
        private MultiUserChatManager _multiUserChatManager = null!;

        /// <summary>
        /// Domain reported by the server after login. Own ids, the multi-user nick name and the
        /// chat room service name are built from it.
        /// </summary>
        private string XmppDomain { get; set; } = null!;

        /// <summary>
        /// Holds loginId@domain without a resource. Archive replies carry the id they were
        /// requested under, and they are dropped when that id no longer matches.
        /// </summary>
        internal string OwnJabberId { get; private set; } = null!;

        internal BareJid OwnBareJid { get; private set; } = null!;

        /// <summary>
        /// Full JID including the resource. It is used as the sender of the carbon-enabling
        /// request.
        /// </summary>
        internal Jid OwnJid { get; private set; } = null!;

        /// <summary>
        /// Asks the REST users service on every read. Any exception is logged and yields an empty
        /// string, which callers treat as no name.
        /// </summary>
        internal string DisplayName
        {
            get
            {
                try
                {
                    return _restUsersService.GetOwnName();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
                return string.Empty;
            }
        }

        #region IConnectionService

        /// <summary>
        /// True after a connection closed on error and was not retried. It is reset by login,
        /// logout, connected and a retry.
        /// </summary>
        public bool IsConnectionClosedOnError { get; private set; }

        private bool _isLoggedIn;

        /// <summary>
        /// Every assignment is pushed to _isLoggedInChanged, even when the value is unchanged.
        /// </summary>
        public bool IsLoggedIn
        {
            get => _isLoggedIn;
            private set
            {
                _isLoggedIn = value;
                _isLoggedInChanged.OnNext(value);
            }
        }

        /// <summary>
        /// A ReplaySubject with a buffer of 1 replays the latest login state to each new
        /// subscriber.
        /// </summary>
        private readonly ISubject<bool> _isLoggedInChanged = new ReplaySubject<bool>(1);
        public IObservable<bool> IsLoggedInChanged => _isLoggedInChanged.AsObservable().DefaultIfEmpty(false);

        #endregion

        /// <summary>
        /// Reports the archive controller's state, or false if the controller is null.
        /// </summary>
        public bool IsArchiveSynchronized => _archiveSyncController?.IsSynchronized ?? false;

        public List<EventTypeFilter> EventTypeFilters { get; } = new() { EventTypeFilter.InternalEvents };

        public List<EventType> EventTypes { get; } = new() { EventType.XmppConfigurationEvent };

        /// <summary>
        /// The login is enqueued, not run inline. If the event is not an XmppConfigurationEvent
        /// instance, the cast yields null. LoginAsync then logs out any existing session and stops
        /// with an error log.
        /// </summary>
        public async Task OnEventReceived(EventBase eventBase)
        {
            if (eventBase.EventType == EventType.XmppConfigurationEvent)
            {
                var connectionConfigurationEvent = eventBase as XmppConfigurationEvent;
                Enqueue(() => LoginAsync(connectionConfigurationEvent?.Configuration));
            }
        }

        /// <summary>
        /// userChanged is only logged; a logout is always enqueued.
        /// </summary>
        public void CleanUpData(bool userChanged)
        {
            _logger.Info($"{userChanged}");

            Enqueue(LogoutAsync);
        }

        /// <summary>
        /// The _disposed guard makes repeated calls release the controllers only once. With
        /// disposing false, only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                ChatHistoryController.Dispose();
                RosterController.Dispose();
                _archiveSyncController.Dispose();
                _fileTransferController.Dispose();
            }

            _disposed = true;
        }

        /// <summary>
        /// Releases the controllers, suppresses finalization, then lets the queue base dispose
        /// itself.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            base.Dispose();
        }

        /// <summary>
        /// Runs one work item by awaiting it. An exception thrown by the item propagates out of
        /// this method to the queue base.
        /// </summary>
        protected override async Task HandleQueuedObjectAsync(Func<Task> queuedObject)
        {
            await queuedObject();
        }

        /// <summary>
        /// Runs on the thread pool. Any earlier session is logged out first, so calling this again
        /// with new settings replaces the connection. On any exception, LogoutAsync resets the
        /// state and IsLoggedIn stays false.
        /// </summary>
        private async Task LoginAsync(ConnectionSettings settings)
        {
            await Task.Run(async () =>
            {
                _logger.Trace("");
                // A new attempt clears the error flag left by an earlier failed connection.
                IsConnectionClosedOnError = false;
                try
                {
                    // Non-null settings mean an earlier login or login attempt has not been logged
                    // out yet.
                    if (_connectionSettings != null)
                    {
                        await LogoutAsync();
                    }

                    if (settings == null)
                    {
                        _logger.Error("No connection settings available, cannot login chat client.");
                        return;
                    }

                    _connectionSettings = settings;

                    ChatHistoryController.UseChatHistory = true;
                    // The history database is opened per account, keyed as loginId@NetworkHost,
                    // and LogoutAsync closes it. This key uses NetworkHost, while OwnJabberId
                    // below uses the domain reported by the server.
                    ChatHistoryController.OpenDatabase(_connectionSettings.LoginId + "@" + _connectionSettings.NetworkHost);

                    _logger.Info(
                        $"Host: {_connectionSettings.NetworkHost}:{_connectionSettings.UciPort}, loginID: {_connectionSettings.LoginId}");

                    // genereate string a-la OF nyquist identifier
                    // ReSharper disable once StringLiteralTypo
                    var resource = $"CyterenWindows-v8.0.0.446-{Environment.UserName}-{Environment.MachineName}";
                    var customTrustManager = new CustomTrustManager();
                    // NetworkHost serves as both the host and the XMPP domain. TLS is required,
                    // and the secret is derived from the login id, the password and the Active
                    // Directory flag. The resource built above from the OS user and machine names
                    // is used again by the login call and OwnJid.
                    OpenFireConnection = new XMPPTCPConnection(XMPPTCPConnectionConfiguration.builder()
                        .setSslContextFactory(new CustomSslContextFactory(customTrustManager))
                        .setCustomX509TrustManager(customTrustManager)
                        .setHostnameVerifier(new CustomHostnameVerifier())
                        .setHost(_connectionSettings.NetworkHost)
                        .setPort(_connectionSettings.UciPort)
                        .setSecurityMode(ConnectionConfiguration.SecurityMode.required)
                        .setResource(resource)
                        .setXmppDomain(_connectionSettings.NetworkHost)
                        .setUsernameAndPassword(_connectionSettings.LoginId,
                            PasswordEncryption.GetXmppSecret(_connectionSettings.LoginId, _connectionSettings.Password,
                                _connectionSettings.IsActiveDirectoryLogin)).build() as XMPPTCPConnectionConfiguration);

                    // Listeners are attached before connect and login, so callbacks, stanzas,
                    // messages and invitations produced during login already reach this instance.
                    if (OpenFireConnection != null)
                    {
                        OpenFireConnection.addConnectionListener(this);
                        // This instance is both the stanza listener and its filter, so
                        // processStanza only sees stanzas that accept lets through.
                        OpenFireConnection.addStanzaListener(this, this);
                        _chatManager = ChatManager.getInstanceFor(OpenFireConnection);
                        _chatManager.addIncomingListener(this);
                        _chatManager.addOutgoingListener(this);

                        _multiUserChatManager = MultiUserChatManager.getInstanceFor(OpenFireConnection);
                        _multiUserChatManager.addInvitationListener(this);

                        _logger.Trace("Connect");
                        // connect and login block until they finish or throw. A throw reaches the
                        // catch below, which logs out.
                        OpenFireConnection.connect();
                        _logger.Trace("Login");
                        // The login call passes the credentials again explicitly, together with
                        // the same resource.
                        OpenFireConnection.login(_connectionSettings.LoginId,
                            PasswordEncryption.GetXmppSecret(_connectionSettings.LoginId, _connectionSettings.Password,
                                _connectionSettings.IsActiveDirectoryLogin), Resourcepart.from(resource));

                        // The domain comes from the server rather than from the settings, so own
                        // ids use the service domain even when NetworkHost differs.
                        XmppDomain = OpenFireConnection.getXMPPServiceDomain().getDomain().toString();
                        _logger.Debug("Domain: " + XmppDomain);

                        OwnJabberId = _connectionSettings.LoginId + "@" + XmppDomain;
                        // Example: login user1 on domain d gives OwnJabberId user1@d and OwnJid
                        // user1@d/resource. OwnBareJid drops the resource again.
                        OwnJid = JidCreate.fullFrom($"{_connectionSettings.LoginId}@{XmppDomain}/{resource}");
                        OwnBareJid = OwnJid.asBareJid();

                        RosterController.Initialize(OpenFireConnection);

                        // The providers are registered before carbons are enabled and before
                        // archive sync starts. Archive list and chat IQs, delay elements and
                        // carbon sent/received elements therefore arrive parsed as the custom
                        // types that accept and processStanza match on.
                        ProviderManager.addIQProvider("list", "urn:xmpp:archive", new ListIqProvider());
                        ProviderManager.addIQProvider("chat", "urn:xmpp:archive", new ChatIqProvider());
                        ProviderManager.addExtensionProvider("x", "jabber:x:delay", new DelayExtensionProvider());
                        ProviderManager.addExtensionProvider("received", "urn:xmpp:carbons:2", new CarbonExtensionProvider());
                        ProviderManager.addExtensionProvider("sent", "urn:xmpp:carbons:2", new CarbonExtensionProvider());

                        EnableCarbonCopies();

                        // Session loading is queued as separate work items rather than awaited
                        // inside this login item.
                        Enqueue(LoadKnownPeer2PeerChatSessionsAsync);
                        Enqueue(LoadAllDefaultPersistentMultiUserSessionsAsync);

                        // IsLoggedIn is set before the presence call because SetOwnPresenceAsync
                        // returns false while not logged in.
                        IsLoggedIn = true;

                        await SetOwnPresenceAsync(XmppPresenceState.Available);

                        // Archive sync resumes from the last stored synchronization time. It is
                        // tagged with OwnJabberId, so replies belonging to an older login can be
                        // recognized and dropped.
                        _archiveSyncController
                            .StartAutomaticChatHistorySynchronization(ChatHistoryController.GetLastSynchronizationTimestampUtc(), OwnJabberId);

                        _fileTransferController.Initialize();

                        _logger.Trace("done");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including one from connect or login, leaves the service logged
                    // out.
                    _logger.Error(ex, "Login as chat client failed.");
                    IsLoggedIn = false;
                    await LogoutAsync();
                }
            });
        }

        /// <summary>
        /// Also works with no connection; then only the flags, name cache, archive sync and file
        /// transfer are reset. The steps inside the try stop at the first exception, which is
        /// logged. The final assignments run either way, so the service ends in the logged-out
        /// state.
        /// </summary>
        private async Task LogoutAsync()
        {
            _logger.Debug("Done");
            try
            {
                IsConnectionClosedOnError = false;
                IsLoggedIn = false;
                // Names cached from this account's roster are dropped, so a later login reads them
                // again.
                _cachedDisplayNames.Clear();

                _archiveSyncController.StopAutomaticChatHistorySynchronization();

                _fileTransferController.UnInitialize();

                if (OpenFireConnection != null)
                {
                    // Rooms are left and peer sessions disposed while the connection is still
                    // open.
                    await LeaveMultiUserChatsAsync();
                    _multiUserChatManager.removeInvitationListener(this);
                    _chatManager.removeIncomingListener(this);
                    _chatManager.removeOutgoingListener(this);

                    ClearPeer2PeerChatSessions();

                    // Once the listeners are removed, callbacks produced by the shutdown no longer
                    // reach this instance or its retry logic.
                    OpenFireConnection.removeConnectionListener(this);
                    OpenFireConnection.removeStanzaListener(this);

                    RosterController.UnInitialize();

                    // The unavailable presence has to be sent before instantShutdown closes the
                    // connection.
                    var presence = BuildPresencePacket(XmppPresenceState.Unavailable, PresencePriority);
                    OpenFireConnection.sendStanza(presence);
                    OpenFireConnection.instantShutdown();

                    ChatHistoryController.CloseDatabase();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            // Nulling _connectionSettings stops connectionClosedOnError from retrying. Nulling
            // _chatManager makes the session-opening methods return null.
            OpenFireConnection = null;
            _connectionSettings = null;
            _chatManager = null;
            _logger.Debug("Done");
        }

        /// <summary>
        /// The settings passed in are not used. The queued reload reads the group service's cached
        /// settings when it runs.
        /// </summary>
        private void OnUciGroupSettingsChanged(IEnumerable<UciGroupSetting> uciGroupSettings)
        {
            _logger.Trace("");

            Enqueue(LoadAllDefaultPersistentMultiUserSessionsAsync);
        }

        private readonly ISourceList<Peer2PeerChatSession> _peer2PeerChatSessionSourceList = new SourceList<Peer2PeerChatSession>();

        public IObservable<IChangeSet<Peer2PeerChatSession, string>> ConnectPeer2PeerChatSessions()
        {
            // AddKey publishes the changes keyed by PeerJabberId.
            return _peer2PeerChatSessionSourceList.Connect().AddKey(chatSession => chatSession.PeerJabberId);
        }

        public string OwnXmppUserId => OwnJabberId;

        /// <summary>Incoming image files are received into the received files folder without asking.</summary>
        internal bool AutoAcceptImageFiles { get; private set; }

        internal string ReceivedFilesFolder { get; private set; } = string.Empty;

        public void SetAutoAcceptImageFiles(bool autoAcceptImageFiles) => AutoAcceptImageFiles = autoAcceptImageFiles;

        /// <summary>
        /// null is stored as an empty string. ReceiveFile without a folder argument uses this
        /// value.
        /// </summary>
        public void SetReceivedFilesFolder(string receivedFilesFolder) => ReceivedFilesFolder = receivedFilesFolder ?? string.Empty;

        /// <summary>Marks the message of the conversation with the peer as seen.</summary>
        public async Task SetSessionMessageSeenAsync(string jabberId, string messageHash)
        {
            // When no session matches the id, nothing is marked.
            var chatSession = FindPeer2PeerChatSession(JidCreate.bareFromOrNull(jabberId));
            await Task.Run(() => chatSession?.SetMessageSeen(messageHash));
        }

        /// <summary>
        /// Reopens a session for each peer known to the chat history, one after another. Each is
        /// opened with isInitializing true and stays hidden, because showChatSession defaults to
        /// false.
        /// </summary>
        private async Task LoadKnownPeer2PeerChatSessionsAsync()
        {
            _logger.Trace("");
            var peerJabberIds = ChatHistoryController.GetPeerJabberIds();
            foreach (var peerJabberId in peerJabberIds)
            {
                await OpenPeer2PeerChatSessionAsync(peerJabberId, isInitializing: true);
            }
        }

        /// <summary>
        /// Only sessions without a name are filled from the roster. This runs after the roster
        /// loads, when sessions created at login may still lack names.
        /// </summary>
        private async Task UpdatePeer2PeerChatSessionNamesAsync()
        {
            _logger.Trace("");

            // copy current value of items so enumeration in subsequent task does not access learly disposed items => exception
            var peer2PeerChatSessions = _peer2PeerChatSessionSourceList.Items.ToList();
            await Task.Run(() =>
            {
                foreach (var chatSession in peer2PeerChatSessions)
                {
                    if (string.IsNullOrEmpty(chatSession.PeerName))
                    {
                        chatSession.PeerName = GetDisplayNameForJabberIdFromRoster(chatSession.PeerJabberId);
                        _logger.Debug(string.IsNullOrEmpty(chatSession.PeerName)
                            ? "Not in roster: " + chatSession.PeerJabberId
                            : chatSession.PeerJabberId + " -> " + chatSession.PeerName);
                    }
                }
            });
        }

        /// <summary>
        /// String overload. An id that cannot be parsed gives a null BareJid, and the other
        /// overload then returns null.
        /// </summary>
        public async Task<Peer2PeerChatSession> OpenPeer2PeerChatSessionAsync(string jabberId, bool showChatSession = false, bool isInitializing = false)
        {
            _logger.Trace(jabberId);
            return await OpenPeer2PeerChatSessionAsync(JidCreate.bareFromOrNull(jabberId), showChatSession, isInitializing);
        }

        /// <summary>
        /// Returns null when the JID is null or no chat manager exists, that is, before login or
        /// after logout.
        /// </summary>
        public async Task<Peer2PeerChatSession> OpenPeer2PeerChatSessionAsync(BareJid? bareJid, bool showChatSession = false,
            bool isInitializing = false)
        {
            _logger.Trace(bareJid);
            if (bareJid == null)
            {
                return null;
            }

            if (_chatManager == null)
            {
                return null;
            }

            return await Task.Run(() =>
            {
                // The lock makes find-and-create a single step. Concurrent callers such as
                // incoming messages, carbon copies and archive replies for the same peer therefore
                // share one session.
                lock (_peer2PeerSessionsLock)
                {
                    _logger.Trace($"Enter lock {bareJid}");
                    // get existing chat session or create a new one

                    var chatSession = FindPeer2PeerChatSession(bareJid);
                    // Showing applies only to an existing session. A new session is instead
                    // created visible, because createHidden is passed as !showChatSession.
                    if (showChatSession)
                    {
                        chatSession?.ShowChatSession();
                    }

                    if (chatSession == null)
                    {
                        chatSession = CreatePeer2PeerChatSession(bareJid, !showChatSession, isInitializing);
                    }

                    _logger.Trace($"Leave lock {bareJid}");
                    return chatSession;
                }
            });
        }

        /// <summary>
        /// Loads the peer's stored messages from the history and binds a Smack chat when a chat
        /// manager exists. Adding to the source list publishes the session to subscribers. It does
        /// not check for an existing session; the find step before it decides that.
        /// </summary>
        private Peer2PeerChatSession CreatePeer2PeerChatSession(BareJid bareJid, bool createHidden, bool isInitializing)
        {
            _logger.Trace(bareJid);
            var displayName = GetDisplayNameForJabberIdFromRoster(bareJid);
            var chatMessages = ChatHistoryController.TryGetChatSession(bareJid.toString(), createHidden, isInitializing);
            var chatSession = new Peer2PeerChatSession(this, OwnBareJid, bareJid, displayName, chatMessages,
                _chatManager?.chatWith(bareJid.asEntityBareJidIfPossible()));

            _peer2PeerChatSessionSourceList.Edit(innerList =>
            {
                innerList.Add(chatSession);
            });
            return chatSession;
        }

        /// <summary>
        /// Linear search using value equality of the peer bare JID.
        /// </summary>
        private Peer2PeerChatSession? FindPeer2PeerChatSession(BareJid bareJid)
        {
            _logger.Trace(bareJid);
            var chatSession = _peer2PeerChatSessionSourceList.Items.FirstOrDefault(cs => cs.PeerBareJid.HasEqualValue(bareJid));
            if (chatSession != null)
            {
                _logger.Trace($"Found peer2peer session with {bareJid}");
            }

            return chatSession;
        }

        /// <summary>
        /// Disposes each session and empties the list in one Edit, so subscribers see a single
        /// change.
        /// </summary>
        private void ClearPeer2PeerChatSessions()
        {
            _logger.Trace("");

            _peer2PeerChatSessionSourceList.Edit(innerList =>
            {
                foreach (var chatSession in innerList)
                {
                    chatSession.Dispose();
                }
                innerList.Clear();
            });
        }

        #region IncomingChatMessageListener

        /// <summary>
        /// Called on a Smack thread, and the handling is queued. Messages whose sender resource
        /// contains the chat room service name are skipped here.
        /// </summary>
        public void newIncomingMessage(EntityBareJid from, Message message, org.jivesoftware.smack.chat2.Chat chat)
        {
            Enqueue(() => Task.Run(async () =>
            {
                if (from.getResourceOrEmpty().toString().Contains(ChatRoomServiceName))
                {
                    return;
                }

                // For an unknown sender, a hidden session is created before the message is
                // processed.
                var chatSession = await OpenPeer2PeerChatSessionAsync((BareJid)from, isInitializing: false);
                chatSession?.ProcessMessage(chat, message);
            }));
        }

        #endregion

        #region OutgoingChatMessageListener

        /// <summary>
        /// Empty; OutgoingChatMessageListener requires this method.
        /// </summary>
        public void newOutgoingMessage(EntityBareJid ebj, MessageBuilder mb, org.jivesoftware.smack.chat2.Chat c)
        {
        }

        #endregion

        /// <summary>
        /// Returns false for an empty id. Otherwise it finds or creates a visible session directly.
        /// Success means SendChatMessageAsync returned 0, and then every message of the session is
        /// marked seen.
        /// </summary>
        public async Task<bool> SendMessageAsync(string jabberId, string message)
        {
            if (string.IsNullOrEmpty(jabberId))
            {
                return false;
            }

            var bareJid = JidCreate.bareFrom(jabberId);

            // get existing chat session or create a new one
            var chatSession = FindPeer2PeerChatSession(bareJid) ?? CreatePeer2PeerChatSession((BareJid)bareJid, createHidden: false, isInitializing: false);
            var success = await chatSession.SendChatMessageAsync(message) == 0;
            if (success)
            {
                chatSession.SetAllMessagesSeen();
            }

            return success;
        }

        public FileTransferDetails SendFile(Peer2PeerChatSession chatSession, string localFileFullPath)
        {
            // Records a tracking event stating whether the path looks like an image file name,
            // then hands the send to the file transfer controller.
            TrackingUtils.TrackEvent(TrackedEvent.SentFile, "FileType", localFileFullPath.IsImageFilename());
            return _fileTransferController.SendFile(chatSession, localFileFullPath);
        }

        public FileTransferDetails ReceiveFile(Peer2PeerChatSession chatSession, FileTransferDetails fileTransferDetails, string destinationFolder)
        {
            return _fileTransferController.ReceiveFile(chatSession, fileTransferDetails, destinationFolder);
        }

        public FileTransferDetails ReceiveFile(Peer2PeerChatSession chatSession, FileTransferDetails fileTransferDetails)
        {
            // Uses the folder set through SetReceivedFilesFolder, which is empty by default.
            return ReceiveFile(chatSession, fileTransferDetails, ReceivedFilesFolder);
        }

        public void RejectFile(Peer2PeerChatSession chatSession, FileTransferDetails fileTransferDetails)
        {
            _fileTransferController.RejectFile(chatSession, fileTransferDetails);
        }

        #region Search

        private readonly ISourceList<ChatMessageCollection> _searchResults = new SourceList<ChatMessageCollection>();

        public IObservable<IChangeSet<ChatMessageCollection>> ConnectSearchResults()
        {
            return _searchResults.Connect();
        }

        /// <summary>
        /// Starts a new search: the results and offset are reset, the criteria are stored for
        /// LoadMoreSearchResults, and the first page is loaded. A null session searches with an
        /// empty peer id.
        /// </summary>
        public void SearchMessages(BaseChatSession? chatSession, string searchString, int count = 25)
        {
            ClearSearchResults();
            _lastSearchedString = searchString;
            _lastSearchedJabberId = chatSession?.PeerJabberId ?? string.Empty;
            LoadMoreSearchResults(count);
        }

        private string? _lastSearchedJabberId;
        private string? _lastSearchedString;
        private int _nextSearchOffset;

        /// <summary>
        /// Continues the stored search. The offset advances by messages found, not by collections
        /// added. Example: 25 messages spread over 3 peer-day groups add 3 collections and move the
        /// offset from 0 to 25. A page that yields nothing returns false and leaves the offset and
        /// results unchanged.
        /// </summary>
        public bool LoadMoreSearchResults(int count)
        {
            var chatMessageCollection = SearchMessageCollections(_lastSearchedJabberId, _lastSearchedString,
                _nextSearchOffset, count, out var foundMessagesCount);
            if (!chatMessageCollection.Any())
            {
                return false;
            }

            _nextSearchOffset += foundMessagesCount;
            _searchResults.AddRange(chatMessageCollection);
            return true;
        }

        public void ClearSearchResults()
        {
            // Paging is reset too, so the next LoadMoreSearchResults starts at offset 0 with the
            // last criteria.
            _nextSearchOffset = 0;
            _searchResults.Edit(innerList =>
            {
                innerList.Clear();
            });
        }

        private List<ChatMessageCollection> SearchMessageCollections(string? peerJabberId, string? searchString, int offset, int count, out int foundMessagesCount)
        {
            // Groups the page of found messages by peer and by the calendar date of each
            // timestamp. Each group becomes one ChatMessageCollection with its messages added
            // newest first. Messages from one peer on two days give two collections.
            var foundMessages = ChatHistoryController.GetMessages(peerJabberId, searchString, offset, count);
            foundMessagesCount = foundMessages.Count;

            var chatMessagesList = foundMessages.GroupBy(
                    x => new { PeerJabberId = x.PeerJabberId, Date = x.Timestamp.Date },
                    (key, value) =>
                    {
                        var msgs = new ChatMessageCollection(key.PeerJabberId, key.Date);

                        var sortedMsgs = value.OrderByDescending(x => x.Timestamp).ToList();
                        sortedMsgs.ForEach(msgs.AddChatMessage);

                        // A collection without a title is given one: the own display name when it
                        // has no peer id, otherwise the peer's roster name, which may be empty.
                        if (string.IsNullOrEmpty(msgs.Title))
                        {
                            msgs.Title = string.IsNullOrEmpty(msgs.PeerJabberId)
                                ? DisplayName
                                : GetDisplayNameForJabberIdFromRoster(msgs.PeerJabberId);
                        }

                        return msgs;
                    })
                .ToList();
            return chatMessagesList;
        }

        #endregion

        #region MultiUserChat

        private async Task LoadAllDefaultPersistentMultiUserSessionsAsync()
        {
            // Reads the group service's cached settings. A null result makes the overload return
            // without doing anything.
            await LoadAllDefaultPersistentMultiUserSessionsAsync(_uciGroupService?.GetCachedGroupSettings()!);
        }

        /// <summary>
        /// Only settings whose name is also a roster group name get a room. The room name is the
        /// lower-cased group name and the subject is the original name, so a group "Sales" leads to
        /// room sales at the chat room service. Rooms already in the session list are returned
        /// unchanged, so repeated runs after login, roster load or settings changes add no
        /// duplicates.
        /// </summary>
        private async Task LoadAllDefaultPersistentMultiUserSessionsAsync(IEnumerable<UciGroupSetting> uciGroupSettings)
        {
            _logger.Trace("");

            if (uciGroupSettings == null)
            {
                return;
            }

            List<string> rosterGroups = RosterController.GetRosterGroupNames();
            foreach (var uciGroupSetting in uciGroupSettings)
            {
                var groupName = uciGroupSetting.Name;
                if (rosterGroups.Contains(groupName))
                {
                    _logger.Trace(groupName ?? "");
                    await CreateOrJoinPersistentMultiUserChatAsync(groupName.ToLower(), groupName);
                }
            }
        }

        /// <summary>
        /// Nick name in the form "Name &lt;login@domain&gt;". It falls back to the login id when no
        /// display name is available, so user1 without a name gives "user1 &lt;user1@domain&gt;".
        /// It reads _connectionSettings, so it is only usable while logged in.
        /// </summary>
        internal string MultiUserChatNickName
        {
            get
            {
                var nickName = DisplayName ?? string.Empty;
                if (string.IsNullOrEmpty(nickName))
                {
                    nickName = _connectionSettings.LoginId;
                }

                return $"{nickName} <{_connectionSettings.LoginId}@{XmppDomain}>";
            }
        }

        private readonly ISourceList<MultiUserChatSession> _multiUserChatSessionSourceList = new SourceList<MultiUserChatSession>();

        public IObservable<IChangeSet<MultiUserChatSession>> ConnectMultiUserChatSessions()
        {
            return _multiUserChatSessionSourceList.Connect();
        }

        /// <summary>
        /// Creates a non-persistent room with a random GUID name and the given subject. Returns
        /// null when logged out or when creation throws; the error is logged.
        /// </summary>
        public async Task<MultiUserChatSession> CreateTemporaryMultiUserChatAsync(string subject)
        {
            _logger.Info("");

            if (_chatManager == null)
            {
                return null;
            }

            if (OpenFireConnection != null)
            {
                try
                {
                    var multiUserChat = await CreateAndConfigureMultiUserChatAsync(GetChatRoomJidFromName(Guid.NewGuid().toString()), false, subject);
                    var chatSession = new MultiUserChatSession(this, OwnBareJid, multiUserChat.getRoom(), string.Empty, multiUserChat, true, false, subject);

                    _multiUserChatSessionSourceList.Edit(innerList =>
                    {
                        innerList.Add(chatSession);
                    });

                    return chatSession;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Could not create multi user chat.");
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when logged out. Otherwise it turns the name into a room JID at the chat
        /// room service.
        /// </summary>
        public async Task<MultiUserChatSession> CreateOrJoinPersistentMultiUserChatAsync(string chatRoomName, string subject)
        {
            _logger.Trace(chatRoomName);
            if (_chatManager == null)
            {
                return null;
            }

            return await CreateOrJoinPersistentMultiUserChatAsync(GetChatRoomJidFromName(chatRoomName), subject);
        }

        private EntityBareJid GetChatRoomJidFromName(string chatRoomName)
        {
            // Invalid characters are removed before the name is placed in front of
            // @chatrooms.<domain>.
            return JidCreate.entityBareFrom($"{StringExtensions.RemoveInvalidCharactersFromChatRoomName(chatRoomName)}@{ChatRoomServiceName}");
        }

        private const string ChatRoomServiceShortName = "chatrooms";

        private string ChatRoomServiceName => $"{ChatRoomServiceShortName}.{XmppDomain}";

        /// <summary>
        /// Tries the existing session first, then joining an existing room, then creating a
        /// persistent one. Any exception is logged and gives null.
        /// </summary>
        private async Task<MultiUserChatSession> CreateOrJoinPersistentMultiUserChatAsync(EntityBareJid chatRoomJabberId, string subject)
        {
            if (OpenFireConnection != null)
            {
                try
                {
                    _logger.Trace($"JabberId: {chatRoomJabberId}");

                    // if there's already an existing chat session: return
                    var chatSession = _multiUserChatSessionSourceList.Items.FirstOrDefault(cs => cs.PeerBareJid.HasEqualValue(chatRoomJabberId));
                    if (chatSession != null)
                    {
                        _logger.Trace($"Return existing session {chatSession.RoomBareJid}");
                        return chatSession;
                    }

                    // if there's an existing room: join
                    var multiUserChat = TryJoinPersistentMultiUserChat(chatRoomJabberId) ??
                                        await CreateAndConfigureMultiUserChatAsync(chatRoomJabberId, true, subject);
                    if (multiUserChat == null)
                    {
                        return null;
                    }

                    var entityBareJid = multiUserChat.getRoom();

                    var newChatSession = new MultiUserChatSession(this, OwnBareJid, entityBareJid, string.Empty, multiUserChat, true, true, subject);
                    _multiUserChatSessionSourceList.Edit(innerList =>
                    {
                        innerList.Add(newChatSession);
                    });
                    return newChatSession;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Could not create multi user chat.");
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true when connected and no exception occurs, including when no session matches
        /// the room. Returns false when logged out or when Destroy throws.
        /// </summary>
        public async Task<bool> DestroyPersistentMultiUserChat(EntityBareJid roomBareJid)
        {
            _logger.Info(roomBareJid);

            return await Task.Run(() =>
            {
                if (OpenFireConnection != null)
                {
                    try
                    {
                        // if there's an existing room: destroy
                        var chatSession = _multiUserChatSessionSourceList.Items.FirstOrDefault(cs => cs.RoomBareJid.HasEqualValue(roomBareJid));
                        chatSession?.Destroy();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Could not destroy multi user chat.");
                    }
                }

                return false;
            });
        }

        /// <summary>
        /// Runs on the thread pool. It gets the room, creates it with the own nick name, optionally
        /// sets the subject, then fills in and sends the room configuration form. Exceptions are
        /// logged and rethrown, so the callers' catch blocks decide the outcome.
        /// </summary>
        private async Task<MultiUserChat?> CreateAndConfigureMultiUserChatAsync(EntityBareJid chatRoomJabberId, bool makeRoomPersistent,
            string? subject)
        {
            MultiUserChat? multiUserChat = null;
            await Task.Run(() =>
            {
                try
                {
                    _logger.Info($"Create new multi user chat. Name: {chatRoomJabberId}, persistent: {makeRoomPersistent}");
                    multiUserChat = _multiUserChatManager.getMultiUserChat(chatRoomJabberId);

                    _logger.Debug("Create chat room with own nick name " + MultiUserChatNickName);
                    multiUserChat.create(Resourcepart.from(MultiUserChatNickName));

                    _logger.Debug("Get configuration form");
                    var form = multiUserChat.getConfigurationForm().getFillableForm();
                    // A given subject becomes both the room subject and the room description, and
                    // subject changes are enabled.
                    if (!string.IsNullOrEmpty(subject))
                    {
                        _logger.Debug("Change subject");
                        multiUserChat.changeSubject(subject);
                        form.setAnswer("muc#roomconfig_roomdesc", subject);
                        form.setAnswer("muc#roomconfig_changesubject", "1");
                    }

                    _logger.Debug("Fill form");
                    // Persistent rooms are made public with a 3000-user limit; temporary rooms are
                    // not public and are limited to 50. Invites are allowed in both cases.
                    form.setAnswer("muc#roomconfig_persistentroom", makeRoomPersistent ? "1" : "0");
                    form.setAnswer("muc#roomconfig_allowinvites", "1");
                    form.setAnswer("muc#roomconfig_maxusers", makeRoomPersistent ? 3000 : 50);
                    form.setAnswer("muc#roomconfig_publicroom", makeRoomPersistent ? "1" : "0");

                    _logger.Debug("Send form");
                    multiUserChat.sendConfigurationForm(form);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Creating multiUserChat failed");
                    throw;
                }
            });
            return multiUserChat;
        }

        /// <summary>
        /// Returns null when the room cannot be discovered or joining fails, which sends the caller
        /// on to create the room.
        /// </summary>
        private MultiUserChat? TryJoinPersistentMultiUserChat(EntityBareJid chatRoomJabberId)
        {
            try
            {
                _logger.Info($"JabberId: {chatRoomJabberId}");

                MultiUserChat? multiUserChat = null;
                // first check if room exists
                try
                {
                    // Service discovery on the room JID tells whether the room exists. An XMPP
                    // error reply is logged at info level and leaves multiUserChat null.
                    DiscoverInfo discoverInfo = ServiceDiscoveryManager.getInstanceFor(OpenFireConnection).discoverInfo(chatRoomJabberId);
                    _logger.Info($"Found room {discoverInfo.getFrom()}");
                    multiUserChat = _multiUserChatManager.getMultiUserChat(chatRoomJabberId);
                }
                catch (XMPPException.XMPPErrorException errorException)
                {
                    // The error text is shortened by removing its prefixes before logging.
                    _logger.Info(errorException.getMessage().Replace("XMPP error ", "").Replace("XMPPError: ", "") ?? "");
                }
                catch (Exception e)
                {
                    _logger.Warn(e);
                }

                if (multiUserChat == null)
                {
                    return null;
                }

                var builder = multiUserChat.getEnterConfigurationBuilder(Resourcepart.from(MultiUserChatNickName));
                // History is requested from 27 days before today's local midnight, with at most
                // 100 stanzas. The join gives up after 20000 milliseconds.
                var today = DateTime.Now.Date;
                var since = TimeUtils.ConvertUciTimestampWithAdjustment(today.AddDays(-27));
                builder.requestHistorySince(since);
                builder.requestMaxStanzasHistory(100);
                builder.timeoutAfter(20000);
                multiUserChat.join(builder.build());
                return multiUserChat;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Join multiUserChat failed");
            }

            return null;
        }

        private async Task LeaveMultiUserChatsAsync()
        {
            // multiUserChat.leave() can be very long, so process it async
            await Task.Run(() =>
            {
                // Disposing the sessions and clearing the list happen in one Edit, so subscribers
                // see a single change.
                _multiUserChatSessionSourceList.Edit(innerList =>
                {
                    foreach (var chatSession in innerList)
                    {
                        chatSession.Dispose();
                    }
                    innerList.Clear();
                });
            });
        }

        #endregion

        #region InvitationListener
        /// <summary>
        /// Called by Smack, and the handling is queued. An invitation for a room already in the
        /// list is ignored. Otherwise the join, using the invitation's password, is queued as a
        /// separate work item. The session is added right away, with the room subject as known at
        /// that moment. Exceptions in both steps are ignored.
        /// </summary>
        public void invitationReceived(XMPPConnection connection, MultiUserChat multiUserChat, EntityJid inviter, string reason,
            string password, Message message, MUCUser.Invite invitation)
        {
            Enqueue(() => Task.Run(() =>
            {
                if (OpenFireConnection != null)
                {
                    LogPacket(false, message, "invitationReceived");
                    try
                    {
                        var chatSession =
                            _multiUserChatSessionSourceList.Items.FirstOrDefault(cs => cs.RoomBareJid.HasEqualValue(multiUserChat.getRoom()));
                        if (chatSession != null)
                        {
                            _logger.Trace($"Received invitation for chat room where we already participate: {multiUserChat}");
                            return;
                        }

                        Enqueue(() => Task.Run(() =>
                        {
                            try
                            {
                                multiUserChat.join(Resourcepart.from(MultiUserChatNickName), password);
                            }
                            catch (Exception)
                            {
                            }
                        }));

                        chatSession = new MultiUserChatSession(this, OwnBareJid, multiUserChat.getRoom(), string.Empty, multiUserChat, false, false, multiUserChat.getSubject());
                        _multiUserChatSessionSourceList.Edit(innerList =>
                        {
                            innerList.Add(chatSession);
                        });
                    }
                    catch (Exception)
                    {
                    }
                }
            }));
        }

        #endregion

        /// <summary>
        /// Called by the archive controller. Replies requested under another login are dropped
        /// before queueing. They are checked again when the item runs, because a logout and a new
        /// login may happen in between.
        /// </summary>
        internal void OnReceivedArchivedMessages(List<ChatMessageElement> chatMessageElements, string start, string jabberId, DateTime lastSync,
            string ownJabberId)
        {
            if (ownJabberId != OwnJabberId)
            {
                _logger.Trace("Ignore, received archive chat messages had been requested by previous login");
                return;
            }

            Enqueue(() => OnReceivedArchivedMessagesAsync(chatMessageElements, start, jabberId, lastSync, ownJabberId));
        }

        private async Task OnReceivedArchivedMessagesAsync(List<ChatMessageElement> chatMessageElements, string start, string jabberId, DateTime lastSync, string ownJabberId)
        {
            await Task.Run(async () =>
            {
                _logger.Trace("Start: " + start + ", with: " + jabberId);

                if (ownJabberId != OwnJabberId)
                {
                    _logger.Trace("Ignore, received archive chat messages had been requested by previous login");
                    return;
                }

                // Room conversations are recognized by the chat room service prefix in the JID and
                // skipped.
                if (jabberId.Contains("@" + ChatRoomServiceShortName + "."))
                {
                    _logger.Warn("Ignore, received archive chat messages grom multi-user chat");
                    return;
                }

                // The start time must carry zone information. With AdjustToUniversal, such a value
                // becomes a Utc-kind DateTime. A string without a zone stays Unspecified, and the
                // whole page is dropped below.
                var unspecifiedResult = DateTime.TryParse(start, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out DateTime startTimeUtc);

                if (!unspecifiedResult)
                {
                    _logger.Warn("Could not parse timestamp: " + start);
                    return;
                }
                else
                {
                    if (startTimeUtc.Kind != DateTimeKind.Utc)
                    {
                        _logger.Warn("Not UTC");
                        return;
                    }
                }

                var timestampLocal = startTimeUtc.ToLocalTime();

                // Opening may create a hidden session for a peer that had none.
                var chatSession = await OpenPeer2PeerChatSessionAsync(jabberId, isInitializing: false);
                if (chatSession == null)
                {
                    return;
                }

                foreach (var chatMessageElement in chatMessageElements)
                {
                    // Each message time is the page start plus the element's Seconds. Example:
                    // start 10:00:00 UTC with Seconds 90 gives 10:01:30 UTC, expressed in local
                    // time.
                    var msgTimestamp = timestampLocal.AddSeconds(chatMessageElement.Seconds);
                    // Outbound entries are stored as sent. All others are stored as received from
                    // the page's peer, together with the peer's roster name.
                    if (chatMessageElement.Outbound)
                    {
                        chatSession.AddSentChatMessage(chatMessageElement.MessageId, chatMessageElement.Body, msgTimestamp);
                    }
                    else
                    {
                        chatSession.AddReceivedChatMessage(JidCreate.bareFrom(jabberId), chatMessageElement.MessageId, chatMessageElement.Body, msgTimestamp, 
                            GetDisplayNameForJabberIdFromRoster(jabberId), force: false);
                    }
                }

                // The stored sync timestamp is set to lastSync only after every message of the
                // page has been added.
                ChatHistoryController.UpdateLastSynchronizationTimestampUtc(lastSync);
            });
        }

        #region IConnectionService

        /// <summary>
        /// Sets the presence without a status text.
        /// </summary>
        public async Task SetOwnPresenceAsync(XmppPresenceState presenceState)
        {
            await SetOwnPresenceAsync(presenceState, null);
        }

        /// <summary>Sends the own presence, with its status message when one is given; false when it could not be sent.</summary>
        public async Task<bool> SetOwnPresenceAsync(XmppPresenceState presenceState, string presenceMessage)
        {
            return await Task.Run(() =>
            {
                if (OpenFireConnection == null)
                {
                    return false;
                }

                if (!IsLoggedIn)
                {
                    return false;
                }

                _logger.Debug($"Set own presence state: {presenceState}");
                
                // see BuildPresencePacket for priority values used
                
                var presence = BuildPresencePacket(presenceState, PresencePriority, presenceMessage);
                LogPacket(true, presence, "SetOwnPresence");
                try
                {
                    OpenFireConnection.sendStanza(presence);
                    return true;
                }
                catch (Exception)
                {
                    // A send failure returns false instead of throwing.
                    return false;
                }
            });
        }

        private const int PresencePriority = 5;
        
        /// <summary>
        /// Starts from unavailable/away. For a priority of 0 or above, the state converts type and
        /// mode by reference; a negative priority forces available with extended away. Each packet
        /// gets a new id from the shared StanzaIdSource, and the message, possibly null, is passed
        /// as the status.
        /// </summary>
        private static Presence BuildPresencePacket(XmppPresenceState presenceState, int priority, string presenceMessage = null)
        {
            Presence.Type type = Presence.Type.unavailable;
            Presence.Mode mode = Presence.Mode.away;

            if (priority >= 0)
            {
                presenceState.ConvertPresence(ref type, ref mode);
            }
            else
            {
                type = Presence.Type.available;
                mode = Presence.Mode.xa;
            }

            return StanzaBuilder.buildPresence(StanzaIdSource.getNewStanzaId())
                .ofType(type)
                .setMode(mode)
                .setPriority(priority)
                .setStatus(presenceMessage)
                .build();
        }

        public void connecting(XMPPConnection connection)
        {
            _logger.Info("");
        }

        /// <summary>
        /// Marks the service logged in as soon as the socket connects, as a queued item;
        /// authenticated below only logs.
        /// </summary>
        public void connected(XMPPConnection connection)
        {
            Enqueue(() => Task.Run(() =>
            {
                _logger.Info("");
                IsLoggedIn = true;
                IsConnectionClosedOnError = false;
            }));
        }

        public void authenticated(XMPPConnection connection, bool resumed)
        {
            _logger.Info($"Resumed: {resumed}");
        }

        /// <summary>
        /// On a normal close only the login flag drops, and no retry follows.
        /// </summary>
        public void connectionClosed()
        {
            Enqueue(() => Task.Run(() =>
            {
                _logger.Info("");
                IsLoggedIn = false;
            }));
        }

        /// <summary>
        /// Marks the connection as failed. It retries only when settings remain, meaning no logout
        /// happened, and the error is either a message containing "Tag mismatch" or a stream error
        /// with condition conflict. A retry clears the error flag and queues LoginAsync with the
        /// current settings, which logs out the broken session before connecting again. An
        /// exception raised while inspecting the error means no retry.
        /// </summary>
        public void connectionClosedOnError(java.lang.Exception ex)
        {
            Enqueue(() => Task.Run(() =>
            {
                _logger.Error(ex, "connectionClosedOnError");
                IsLoggedIn = false;
                IsConnectionClosedOnError = true;

                if (_connectionSettings == null)
                {
                    return;
                }

                try
                {
                    var retryConnect = false;

                    if (ex.getMessage().Contains("Tag mismatch"))
                    {
                        _logger.Info("Retry chat login for solving SSL Exception");
                        retryConnect = true;
                    }

                    if (ex is XMPPException.StreamErrorException && ((XMPPException.StreamErrorException)ex).getStreamError().getCondition().Equals(StreamError.Condition.conflict))
                    {
                        retryConnect = true;
                        _logger.Info("Retry chat login for solving stream conflict");
                    }

                    if (!retryConnect)
                    {
                        return;
                    }

                    IsConnectionClosedOnError = false;
                    Enqueue(() => LoginAsync(_connectionSettings));
                }
                catch (Exception ex2)
                {
                }
            }));
        }

        #endregion

        #region StanzaListener

        /// <summary>
        /// Filter for the stanza listener. Archive list and chat IQs are matched by the Java-side
        /// class name of the custom packet types. Messages pass only when they carry a carbon
        /// extension. Everything else, including null, is rejected.
        /// </summary>
        public bool accept(Stanza receivedStanza)
        {
            if (receivedStanza == null)
            {
                return false;
            }

            LogPacket(false, receivedStanza, "accept");

            try
            {
                switch (receivedStanza.getClass().getCanonicalName())
                {
                    // IKVM exposes .NET classes to Java with a "cli." prefix on their names, so
                    // the names are spelled this way.
                    case "cli.CYTEREN.Domain.Models.Chat.IqCollectionListPacket":
                    case "cli.CYTEREN.Domain.Models.Chat.IqChatPacket":
                        return true;

                    default:
                    {
                        switch (receivedStanza)
                        {
                            case Message message:
                            {
                                var extension = message.getExtension(CarbonExtension.Namespace);
                                return extension != null;
                            }
                        }
                    }
                        break;
                }
            }
            catch (InvalidCastException)
            {
            }

            return false;
        }

        #endregion

        #region StanzaFilter

        /// <summary>
        /// The filter and predicate forms all delegate to accept, so they share one rule.
        /// </summary>
        public bool test(Stanza stanza) => accept(stanza);

        #endregion

        #region Predicate

        /// <summary>
        /// Returns this instance for any class, so the class argument plays no part.
        /// </summary>
        public Predicate asPredicate(Class stanzaClass) => this;

        bool StanzaFilter.test(object obj) => accept(obj as Stanza);

        bool Predicate.test(object obj) => accept(obj as Stanza);

        #endregion

        /// <summary>
        /// Runs on a Smack thread and queues the handling. Archive IQs go to the archive controller
        /// and carbon-carrying messages go to OnCarbonCopyReceived; anything else is ignored.
        /// Exceptions are logged.
        /// </summary>
        public void processStanza(Stanza receivedPacket)
        {
            Enqueue(() => Task.Run(() =>
            {
                if (receivedPacket == null)
                {
                    return;
                }

                LogPacket(false, receivedPacket, "processPacket");
                try
                {
                    switch (receivedPacket)
                    {
                        case IqCollectionListPacket iqCollectionPacket:
                            _archiveSyncController.OnIqCollectionListReceived(iqCollectionPacket);
                            return;

                        case IqChatPacket iqChat:
                            _archiveSyncController.OnIqChatReceived(iqChat);
                            return;

                        default:
                        {
                            switch (receivedPacket)
                            {
                                case Message msg:
                                {
                                    var carbonCopy = CarbonExtension.GetFrom(msg);
                                    if (carbonCopy != null)
                                    {
                                        OnCarbonCopyReceived(carbonCopy);
                                    }

                                    return;
                                }
                            }
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }));
        }

        #region Carbon Copy

        /// <summary>
        /// Copies without a body are ignored. For a copy of a sent message the peer is the
        /// recipient; otherwise it is the sender.
        /// </summary>
        private void OnCarbonCopyReceived(CarbonExtension carbonCopy)
        {
            var forwarded = carbonCopy.GetForwarded();
            var direction = carbonCopy.GetDirection();
            var forwardedMessage = forwarded.getForwardedStanza() as Message;
            if (string.IsNullOrEmpty(forwardedMessage?.getBody()))
            {
                return;
            }

            var peerJabberId = direction == CarbonExtension.Direction.Sent ? forwardedMessage.getTo() : forwardedMessage.getFrom();
            // The session lookup and processing start on a separate task that is not awaited, so
            // the queued item finishes before the copy is handled.
            Task.Run(async () =>
            {
                var chatSession = await OpenPeer2PeerChatSessionAsync(peerJabberId.asBareJid(), isInitializing: false);
                if (chatSession == null)
                {
                    return;
                }

                _logger.Trace($"Received carbon copy. Peer: {peerJabberId}, direction: {direction}");
                chatSession.OnCarbonCopyReceived(forwardedMessage, direction == CarbonExtension.Direction.Sent);
            });
        }

        /// <summary>
        /// Sends the request that enables carbon copies, with OwnJid as sender. A failure is logged
        /// and the login continues.
        /// </summary>
        private void EnableCarbonCopies()
        {
            try
            {
                var enableCarbon = new IqCarbonRequest(true);
                enableCarbon.setFrom(OwnJid);

                LogPacket(true, enableCarbon, "EnableCarbonCopies");
                OpenFireConnection?.sendStanza(enableCarbon);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Only a loaded roster matters. Session names are then filled in and group rooms joined,
        /// because both need roster data.
        /// </summary>
        private void OnRosterLoaded(bool loaded)
        {
            _logger.Trace($"{loaded}");

            if (!loaded)
            {
                return;
            }

            _logger.Trace("Roster loaded");
            Enqueue(UpdatePeer2PeerChatSessionNamesAsync);
            Enqueue(LoadAllDefaultPersistentMultiUserSessionsAsync);
        }

        #endregion

        #region Received Carbon Copy

        public List<ChatParticipant> GetAllAvailableChatParticipants()
        {
            // Roster entries ordered by display name.
            return RosterController.GetRosterEntries().OrderBy(s => s.DisplayName).ToList();
        }

        /// <summary>
        /// String overload that parses the id into a bare JID first.
        /// </summary>
        public string GetDisplayNameForJabberIdFromRoster(string bareJabberId)
        {
            var bareJid = JidCreate.bareFrom(bareJabberId);

            return GetDisplayNameForJabberIdFromRoster(bareJid);
        }

        private readonly object _peer2PeerSessionsLock = new();
        /// <summary>
        /// Cache of non-empty roster names by bare JID; it is cleared on logout.
        /// </summary>
        private readonly ConcurrentDictionary<BareJid, string> _cachedDisplayNames = new();

        /// <summary>
        /// Empty names are not cached, so a contact missing from the roster is looked up again on
        /// later calls, for example after the roster has loaded.
        /// </summary>
        public string GetDisplayNameForJabberIdFromRoster(BareJid bareJid)
        {
            if (_cachedDisplayNames.TryGetValue(bareJid, out var cachedDisplayName))
            {
                return cachedDisplayName;
            }

            var displayName = RosterController.GetRosterEntryForJabberId(bareJid)?.DisplayName ?? string.Empty;
            if (string.IsNullOrEmpty(displayName))
            {
                return displayName;
            }

            _cachedDisplayNames.TryAdd(bareJid, displayName);
            return displayName;
        }

        #endregion

        #region Log

        /// <summary>
        /// Shared by all instances; it supplies the ids of built presence stanzas.
        /// </summary>
        internal static readonly StanzaIdSource StanzaIdSource = new StandardStanzaIdSource();

        /// <summary>
        /// Writes the stanza XML at trace level with the chat body stripped. A failure in rendering
        /// or logging is ignored and does not reach the caller.
        /// </summary>
        internal void LogPacket(bool outbound, Stanza packet, string location = "")
        {
            var direction = outbound ? "OUT =>" : "IN <=";
            try
            {
                var content = packet.toXML().toString().StripChatMessageBody();
                _logger.Trace($"{location}\r\n--- XMPP --- {direction}\r\n{content}\r\n");
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
