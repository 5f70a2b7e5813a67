/*
 * Maintains the client's single connection to a UCI server over an XMPP transport and publishes
 * its state to the rest of the application. Public calls (Login, Logout) and callbacks from the
 * proxy (connection state, connection errors, line configuration changes) do not act directly;
 * they enqueue async delegates that HandleQueuedObjectAsync later awaits. After the proxy reports
 * a connection, the system request interface is attached and used to read server version, web
 * server settings, timezone, permissions and line configuration, and the results go to the event
 * service as events. Every state change goes through SetAndSendUciConnectionState, which updates
 * ConnectionState, pushes the connected flag to an observable, enqueues a UciConnectionStateEvent
 * and signals the wait handle used by WaitForUciConnectionState. Settings that last reached the
 * logged-in state are kept so SilentLogin can reuse them.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using de.cyteren.com.rpc;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.v30.client;
using de.cyteren.integration.uci.v30.client.transport;
using de.cyteren.integration.uci.v30.client.transport.xmpp;
using java.lang;
using NLog;
using org.jivesoftware.smack;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.Localization;
using CYTEREN.Utils;
using Exception = System.Exception;
using UcpConnectionFailedException = de.cyteren.integration.uci.v30.client.UcpConnectionFailedException;

namespace CYTEREN.Domain.Services.Uci
{
    /// <summary>
    /// Serves as both the work queue for connection tasks and the listener the proxy calls for
    /// connection and system events; the listener methods only enqueue work, and the handling runs
    /// when the queue invokes the delegate.
    /// </summary>
    public class UciConnectionService : AsyncQueue<Func<Task>>, IUciConnectionService, UciConnectionEvents, UciSystemEvents
    {
        #region private members

        /// <summary>
        /// Created per instance; the optional agent name is passed to the logger factory.
        /// </summary>
        private readonly Logger _logger;
        private readonly IEventService _eventService;
        /// <summary>
        /// A replay subject holding one value, so a new subscriber immediately receives the most
        /// recent connected flag.
        /// </summary>
        private readonly ISubject<bool> _isUciConnectedChanged;
        /// <summary>
        /// Assigned by CreateUciConnection and set back to null in the finally block of
        /// DestroyUciConnection.
        /// </summary>
        private UciProxy _uciProxy;
        /// <summary>
        /// Changed only through SetUciConnected, so the observable fires only when the value
        /// actually flips.
        /// </summary>
        private bool UciConnected { get; set; }
        /// <summary>
        /// Signalled by SetAndSendUciConnectionState after each real state change; waited on by
        /// WaitForUciConnectionState.
        /// </summary>
        private readonly AutoResetEvent _uciConnectionStateChangedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Holds defaults until CreateUciConnection stores the caller's settings once a proxy has
        /// been created.
        /// </summary>
        private ConnectionSettings _connectionSettings = new ConnectionSettings();
        /// <summary>
        /// Set only when a login reaches LoggedIn; cleared by Logout(true); read by SilentLogin.
        /// </summary>
        private ConnectionSettings? _lastWorkingConnectionSettings = null;
        /// <summary>
        /// Non-null only between ConnectSystemRequests and DisconnectSystemRequests; every server
        /// query below returns early when it is null.
        /// </summary>
        private UciSystemRequests? _uciSystemRequests;
        /// <summary>
        /// Null until the first fetch; IsPermissionGranted treats null as no permission granted.
        /// </summary>
        private HashSet<string>? Permissions { get; set; }

        #endregion

        public UciProxy? UciProxy => _uciProxy;

        /// <summary>
        /// Needs both the user setting and the server permission; the setting itself is switched
        /// off during login when the permission request is refused.
        /// </summary>
        public bool SoftPhoneEnabled => _connectionSettings.UseSoftPhone && IsPermissionGranted("uci_autoprovisioning");

        public bool InstantMessagingGranted => IsPermissionGranted("instant_messaging");

        public string? NetworkHost => _connectionSettings.NetworkHost;

        public string LoginId => _connectionSettings.LoginId;

        public int UciPort => _connectionSettings.UciPort;

        public bool IsActiveDirectoryLogin => _connectionSettings.IsActiveDirectoryLogin;

        public UciConnectionState ConnectionState { get; private set; }

        public Version? ServerVersion { get; private set; }

        public string? ProtocolPrefix { get; private set; }

        /// <summary>
        /// Reset to 0, together with an empty ProtocolPrefix, whenever the connection is destroyed.
        /// </summary>
        public int WebPort { get; private set; }

        public IObservable<bool> IsUciConnectedChanged => _isUciConnectedChanged.AsObservable();

        /// <summary>
        /// Falls back to the Splat service locator when no event service is passed; Smack is
        /// initialised before any proxy exists, and queue processing starts last, once all fields
        /// are set.
        /// </summary>
        public UciConnectionService(IEventService? eventService = null, string? agentName = null)
        {
            _logger = NLogConfigurator.GetLogger4CurrentClass(agentName);
            _eventService = eventService ?? Splat.Locator.Current.GetService<IEventService>()!;

            _isUciConnectedChanged = new ReplaySubject<bool>(1);

            SmackUtils.Initialize();

            BeginQueueing();
        }

        #region public interface

        /// <summary>
        /// Returns false when no earlier login succeeded or when the stored settings now fail
        /// validation; true only means a login was enqueued, not that it will succeed.
        /// </summary>
        public bool SilentLogin()
        {
            if (_lastWorkingConnectionSettings is null)
            {
                return false;
            }

            try
            {
                ValidateConnectionSettings(_lastWorkingConnectionSettings);
            }
            catch (Exception)
            {
                return false;
            }

            Login(_lastWorkingConnectionSettings);

            return true;
        }

        /// <summary>
        /// Validation throws synchronously to the caller, while the connection itself is built
        /// later when the queue runs CreateUciConnection.
        /// </summary>
        public void Login(ConnectionSettings connectionSettings)
        {
            ValidateConnectionSettings(connectionSettings);
            TrackingUtils.TrackEvent(TrackedEvent.LoggedIn, "UseSoftPhone", connectionSettings.UseSoftPhone);

            Enqueue(() => CreateUciConnection(connectionSettings));
        }

        /// <summary>
        /// Throws ArgumentException for null settings and otherwise leaves the checks to the
        /// settings object's own validation.
        /// </summary>
        public static void ValidateConnectionSettings(ConnectionSettings connectionSettings)
        {
            if (connectionSettings is null)
            {
                throw new ArgumentException("Connection settings undefined.");
            }

            connectionSettings.ValidateConnectionSettings();
        }

        /// <summary>
        /// With userChanged true the stored settings are dropped, so a later SilentLogin returns
        /// false; the flag is also passed on to the event service cleanup.
        /// </summary>
        public void Logout(bool userChanged)
        {
            if (userChanged)
            {
                _lastWorkingConnectionSettings = null;
            }

            TrackingUtils.TrackEvent(TrackedEvent.LoggedOut, "UserChanged", userChanged);
            Enqueue(() => DestroyUciConnection(userChanged));
        }

        #endregion

        /// <summary>
        /// Returns true once ConnectionState equals the target, false once the time budget is used
        /// up. Each pass blocks on the wait handle for the remaining time and subtracts the time
        /// actually waited. Example: a 10 s budget, a change to another state after 4 s wakes the
        /// loop, the check fails, 6 s remain; if nothing else happens the next wait times out and
        /// the remainder falls to zero or below, which ends the loop with false.
        /// </summary>
        public async Task<bool> WaitForUciConnectionState(UciConnectionState uciConnectionState, TimeSpan timeSpan)
        {
            _logger.Trace($"{uciConnectionState}, {timeSpan}");

            bool reachedState = false;
            // The blocking WaitOne calls run on the thread pool, so the caller's thread is not
            // blocked.
            await Task.Run(() =>
            {
                TimeSpan waitTime = timeSpan;
                while (true)
                {
                    // Checked before any wait, so a state that already matches returns true at
                    // once.
                    reachedState = ConnectionState == uciConnectionState;
                    if (reachedState)
                    {
                        _logger.Trace($"Reached state {uciConnectionState}");
                        break;
                    }

                    if (waitTime < TimeSpan.Zero)
                    {
                        _logger.Trace($"Did not reache state {uciConnectionState} in {timeSpan}");
                        break;
                    }

                    _logger.Trace($"Wait max {waitTime}");
                    DateTime waitStart = DateTime.Now;
                    // The return value is ignored because the loop re-reads ConnectionState; a
                    // timeout and a signal are handled the same way.
                    _uciConnectionStateChangedEvent.WaitOne(waitTime);
                    TimeSpan waitSpan = DateTime.Now - waitStart;
                    _logger.Trace($"Waited {waitSpan}");

                    // A remainder of exactly zero still allows one more WaitOne(0), which returns
                    // at once and drives the remainder negative.
                    waitTime -= waitSpan;
                }
            });

            return reachedState;
        }

        #region UciConnectionEvents

        /// <summary>
        /// Called by the proxy; the handling is enqueued so it runs in queue order with login and
        /// logout work.
        /// </summary>
        public void receiveConnectionState(bool isConnected)
        {
            _logger.Trace($"{isConnected}");

            Enqueue(() => HandleUciConnectionState(isConnected));
        }

        public void receiveConnectionError(UcpConnectionFailedException uciConnectionFailedException)
        {
            _logger.Trace(uciConnectionFailedException.Message ?? "");

            Enqueue(() => HandleUciConnectionError(uciConnectionFailedException));
        }

        #endregion

        /// <summary>
        /// Also called directly by ReadGlobalLineConfiguration, so the initial read and later
        /// pushed changes take the same queued path.
        /// </summary>
        public void receiveGlobalLineConfigChange(GlobalLineConfiguration globalLineConfiguration)
        {
            Enqueue(() => HandleGlobalLineConfigChange(globalLineConfiguration));
        }

        /// <summary>
        /// Each dequeued delegate is awaited before this handler returns.
        /// </summary>
        protected override async Task HandleQueuedObjectAsync(Func<Task> queuedObject)
        {
            await queuedObject();
        }

        /// <summary>
        /// Makes up to two attempts to tear down any previous connection, publish Connecting, build
        /// a proxy and start connecting. LoggedIn is not set here; it follows later when the proxy
        /// calls receiveConnectionState(true).
        /// </summary>
        private async Task CreateUciConnection(ConnectionSettings connectionSettings)
        {
            _logger.Trace("");

            // Counts as a user change when the login id or host differs from the current settings;
            // the result decides how much data DestroyUciConnection has the event service clean
            // up.
            bool userChanged = _connectionSettings is null
                               || (!connectionSettings.LoginId.Equals(_connectionSettings.LoginId) || !connectionSettings.NetworkHost.Equals(_connectionSettings.NetworkHost));

            // A second pass happens only after an InvalidProgramException; success and any other
            // exception leave the loop via break.
            int iTry = 0;
            while (iTry < 2)
            {
                try
                {
                    if (iTry > 0)
                    {
                        _logger.Info("Retry login");
                    }

                    await DestroyUciConnection(userChanged);

                    SetAndSendUciConnectionState(UciConnectionState.ConnectionStateConnecting);

                    // A new GUID for each attempt is appended to the application name, so each
                    // attempt's transport gets a distinct name.
                    string connectionToken = Guid.NewGuid().ToString();

                    string applicationName = $"CyterenWindows_v8.0.0.446-{connectionToken}";

                    // A port of 0 is replaced by 5222, and this is written back into the caller's
                    // settings object.
                    if (connectionSettings.UciPort is 0)
                    {
                        connectionSettings.UciPort = 5222;
                    }

                    _logger.Trace($"Create XMPP transport for {applicationName}. Host: {connectionSettings.NetworkHost} on port {connectionSettings.UciPort}.");

                    // Building the factory and proxy runs on the thread pool.
                    _uciProxy = await Task.Run(() =>
                                               {
                                                   var uciProxyFactory = UciProxyFactory.createWithTransportFactory(
                                                       new XmppUcpTransportFactory(applicationName, connectionSettings.NetworkHost, connectionSettings.UciPort, true));

                                                   _logger.Trace("Create proxy for login id " + connectionSettings.LoginId);

                                                   // The password is not passed as given;
                                                   // PasswordEncryption.GetXmppSecret derives the
                                                   // secret from the login id, password and Active
                                                   // Directory flag.
                                                   return uciProxyFactory.createUciProxy(connectionSettings.LoginId,
                                                                                         PasswordEncryption.GetXmppSecret(connectionSettings.LoginId,
                                                                                                                        connectionSettings.Password,
                                                                                                                        connectionSettings.IsActiveDirectoryLogin));
                                               });

                    _logger.Info($"Uci login to server: {connectionSettings.NetworkHost}, port: {connectionSettings.UciPort}, login id: {connectionSettings.LoginId}");
                    // The new settings are stored only after the proxy was created, so a failed
                    // creation keeps the previous ones.
                    _connectionSettings = connectionSettings;

                    // The listener is registered before connectAsync so that the first connection
                    // callbacks reach this instance.
                    UciProxy.addConnectionEventListener(this);
                    // Returns without the outcome; success or failure arrives later through
                    // receiveConnectionState or receiveConnectionError.
                    UciProxy.connectAsync();

                    break;
                }
                catch (InvalidProgramException classNotFoundException)
                {
                    _logger.Debug(classNotFoundException, "Could not load UCI, cleanup and retry...");
                    // Cleans up without treating it as a user change, then falls through to iTry++
                    // for the retry.
                    await DestroyUciConnection(false);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Could not initialize UCI proxy");
                    await DestroyUciConnection(false);
                    break;
                }

                iTry++;
            }
        }

        /// <summary>
        /// Tears down in a fixed order: event data cleanup, then system requests, whose unsubscribe
        /// still needs the proxy, then listener removal and disconnect. Errors are only logged; the
        /// finally block clears the proxy and the connected flag in any case. Web settings are then
        /// reset and LoggedOut is published as a manual logout, which does nothing when the state
        /// is already LoggedOut.
        /// </summary>
        private async Task DestroyUciConnection(bool userChanged)
        {
            try
            {
                _logger.Info("");

                await _eventService.CleanUpData(userChanged);

                // Must run while _uciProxy is still set, because the unsubscribe goes through the
                // proxy.
                await DisconnectSystemRequests();

                if (_uciProxy is not null)
                {
                    _logger.Trace("");
                    // The removal is skipped if the proxy was already null; the finally block
                    // below clears it regardless.
                    _uciProxy?.removeConnectionEventListener(this);

                    _logger.Info("Disconnect UCI proxy");
                    _uciProxy?.disconnect();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Clean up uci proxy failed");
            }
            finally
            {
                _uciProxy = null;
                SetUciConnected(false);
            }

            ProtocolPrefix = string.Empty;
            WebPort = 0;

            // Because SetAndSendUciConnectionState skips unchanged states, repeated teardowns
            // publish LoggedOut only once.
            SetAndSendUciConnectionState(UciConnectionState.ConnectionStateLoggedOut, 0, string.Empty, true);
        }

        /// <summary>
        /// Ignores a report that matches the current connected flag. A disconnect only publishes
        /// LoggedOut and keeps the proxy. A connect runs the setup steps in order and publishes
        /// LoggedIn only after the license and softphone checks pass.
        /// </summary>
        private async Task HandleUciConnectionState(bool isConnected)
        {
            if (isConnected == UciConnected)
            {
                return;
            }

            _logger.Info($"IsConnected: {isConnected}");

            if (!isConnected)
            {
                SetAndSendUciConnectionState(UciConnectionState.ConnectionStateLoggedOut);
                return;
            }

            // Must come first: every read below returns early while _uciSystemRequests is null.
            await ConnectSystemRequests();

            ServerVersion = GetServerVersion();
            TrackingUtils.TrackEvent(TrackedEvent.LoggedInServerVersion, "ServerVersion", ServerVersion);

            ReadAndSendHttpConfiguration();
            GetAndApplyServerTimezoneId();
            // Fetched before the license and softphone checks, which read the cached set.
            Permissions = await GetPermissions();
            ReadGlobalLineConfiguration();

            // check license
            if (RdpUtils.IsRunningOnTerminalServer())
            {
                _logger.Info("Client is running on Terminal Server");
                // When running on a terminal server, the terminal server permission is mandatory.
                // Logout(true) only enqueues the teardown, so Failed with code 10000 is published
                // at once, and the teardown that runs later from the queue then moves the state on
                // to LoggedOut.
                if (!await RequestPermissionIfRequiredAsync("winclient_terminal_server"))
                {
                    _logger.Warn("Terminal server not licensed");
                    Logout(true);
                    SetAndSendUciConnectionState(UciConnectionState.ConnectionStateFailed, 10000, LocalizationResource.ErrorTerminalServerNotLicensed, true);
                    return;
                }
            }

            if (InstantMessagingGranted)
            {
                // The XMPP configuration event is sent only with the instant messaging permission.
                _eventService?.Enqueue(new XmppConfigurationEvent(_connectionSettings));
            }
            
            if (_connectionSettings.UseSoftPhone)
            {
                // Refusal does not fail the login; it only turns the softphone setting off, which
                // also makes SoftPhoneEnabled false.
                if (!await RequestPermissionIfRequiredAsync("uci_autoprovisioning"))
                {
                    _logger.Warn("No permission for SoftPhone");
                    _connectionSettings.UseSoftPhone = false;
                }
            }
            
            SetAndSendUciConnectionState(UciConnectionState.ConnectionStateLoggedIn);
            // Reached only after all checks, so SilentLogin can reuse only settings that fully
            // logged in.
            _lastWorkingConnectionSettings = _connectionSettings;
        }

        /// <summary>
        /// Attaches the request interface and subscribes to system events on the thread pool.
        /// Failures are only logged, which can leave _uciSystemRequests null so that the later
        /// reads do nothing.
        /// </summary>
        private async Task ConnectSystemRequests()
        {
            if (_uciProxy is null)
            {
                return;
            }

            await Task.Run(() => {
                try
                {
                    _logger.Trace("");
                    _uciSystemRequests = (UciSystemRequests) _uciProxy.getRequests(typeof(UciSystemRequests));
                    _uciProxy.subscribeEvents(this, typeof(UciSystemEvents));
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Connecting system requests / events");
                }
            });
        }

        /// <summary>
        /// Returns null when no request interface is attached or the call fails; the failure is
        /// logged without the exception.
        /// </summary>
        public Version? GetServerVersion()
        {
            if (_uciSystemRequests is null)
            {
                return null;
            }

            try
            {
                string? serverVersionString = _uciSystemRequests.getServerVersion();

                _logger.Info("Server: " + serverVersionString);

                return ParseServerVersion(serverVersionString);
            }
            catch (Exception)
            {
                _logger.Error("Cannot get server version.");
            }

            return null;
        }

        /// <summary>
        /// Parsing is left to the ParseVersion string extension.
        /// </summary>
        public static Version? ParseServerVersion(string? serverVersion)
        {
            return serverVersion.ParseVersion();
        }

        /// <summary>
        /// Passes the server's IANA timezone id to TimeUtils; a failure is logged and the previous
        /// timezone setting is left unchanged.
        /// </summary>
        private void GetAndApplyServerTimezoneId()
        {
            if (_uciSystemRequests is null)
            {
                return;
            }

            try
            {
                string ianaid = _uciSystemRequests.getTimeZoneId();
                TimeUtils.SetServerTimezoneByIanaId(ianaid);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Could not get server timezone");
            }
        }

        /// <summary>
        /// Always returns a set, never null: empty when no request interface is attached, and
        /// holding the entries gathered so far when the call or iteration throws. Null list entries
        /// are skipped.
        /// </summary>
        private async Task<HashSet<string>> GetPermissions()
        {
            HashSet<string> permissionsSet = new HashSet<string>();
            if (_uciSystemRequests is null)
            {
                return permissionsSet;
            }

            await Task.Run(() =>
            {
                try
                {
                    _logger.Trace("");
                    // The Java list is walked by index because it is a java.util.List, not a .NET
                    // collection.
                    java.util.List permissions = _uciSystemRequests.getPermissions("");

                    for (int i = 0; i < permissions.size(); i++)
                    {
                        string? permission = (string?) permissions.get(i);
                        if (permission is not null)
                        {
                            permissionsSet.Add(permission);
                            _logger.Trace(permission);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Could not get permissions");
                }
            });

            return permissionsSet;
        }

        public bool IsPermissionGranted(string permission)
        {
            // HashSet with the default comparer, so the match is exact and case-sensitive.
            return Permissions is not null && Permissions.Contains(permission);
        }

        /// <summary>
        /// Returns true immediately when the cached set already contains the permission. Otherwise
        /// it asks the server; an explicit refusal returns false, while an exception is logged and
        /// the code still goes on. In both the grant and exception cases the cached set is
        /// refreshed, and the refreshed set decides the result.
        /// </summary>
        public async Task<bool> RequestPermissionIfRequiredAsync(string permission)
        {
            if (IsPermissionGranted(permission))
            {
                return true;
            }

            if (_uciSystemRequests is null)
            {
                return false;
            }

            return await Task.Run(async () =>
            {
                _logger.Trace("Request permission: " + permission);
                try
                {
                    if (!_uciSystemRequests.requestPermission(permission))
                    {
                        _logger.Warn("Permission not granted: " + permission);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }

                // Replaces the cached set as a side effect, so later IsPermissionGranted calls see
                // the server's current list.
                Permissions = await GetPermissions();
                if (!IsPermissionGranted(permission))
                {
                    return false;
                }

                _logger.Trace("Permission granted: " + permission);
                return true;
            });
        }

        /// <summary>
        /// False for a null or empty id; otherwise the user part taken by GetUserIdFromJabberId
        /// must equal LoginId exactly, using ordinal and case-sensitive comparison.
        /// </summary>
        public bool IsOwnJabberId(string jabberId)
        {
            if (string.IsNullOrEmpty(jabberId))
            {
                return false;
            }

            var userId = jabberId.GetUserIdFromJabberId();

            return !string.IsNullOrEmpty(userId) && LoginId.Equals(userId);
        }

        private void ReadAndSendHttpConfiguration()
        {
            _logger.Trace("");
            if (!TryGetWebServerConfiguration(out string protocolPrefix, out int webPort))
            {
                return;
            }

            string restApiBasePath = $"{protocolPrefix}//{_connectionSettings?.NetworkHost}:{webPort}/rest/";
            _logger.Info("REST API base path: " + restApiBasePath);
            ProtocolPrefix = protocolPrefix;
            WebPort = webPort;
            _eventService?.Enqueue(new RestHttpConfigurationEvent(restApiBasePath, _connectionSettings?.LoginId, _connectionSettings?.Password));
        }

        /// <summary>
        /// Takes HTTPS or HTTP, and the matching port, from the server's flag. A manual override
        /// replaces the port only when it parses as an integer; text that is not a number is
        /// ignored. The caller ignores the out values when false is returned.
        /// </summary>
        private bool TryGetWebServerConfiguration(out string protocolPrefix, out int webPort)
        {
            protocolPrefix = string.Empty;
            webPort = 0;

            if (_uciSystemRequests is null)
            {
                return false;
            }

            try
            {
                WebServerConfiguration webServerConfiguration = _uciSystemRequests.getWebServerConfiguration();
                protocolPrefix = webServerConfiguration.isHttpsActive() ? "https:" : "http:";
                webPort = webServerConfiguration.isHttpsActive() ? webServerConfiguration.getHttpsPort() : webServerConfiguration.getHttpPort();

                string? manualWebPortOverride = _connectionSettings?.ManualWebPortOverride;
                if (!string.IsNullOrEmpty(manualWebPortOverride))
                {
                    if (int.TryParse(manualWebPortOverride, out int customWebPort))
                    {
                        webPort = customWebPort;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the current configuration once at login and passes it through
        /// receiveGlobalLineConfigChange, so the processing itself happens in a later queued task.
        /// </summary>
        private void ReadGlobalLineConfiguration()
        {
            if (_uciSystemRequests is null)
            {
                return;
            }

            try
            {
                _logger.Trace("");
                var glc = _uciSystemRequests.getGlobalLineConfiguration();
                receiveGlobalLineConfigChange(glc);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Unsubscribes on the thread pool; the finally block clears _uciSystemRequests even if the
        /// unsubscribe throws or the proxy is already null.
        /// </summary>
        private async Task DisconnectSystemRequests()
        {
            if (_uciSystemRequests is null)
            {
                return;
            }

            _logger.Debug("");
            await Task.Run(() =>
            {
                try
                {
                    _uciProxy?.unsubscibeEvents(this, typeof(UciSystemEvents));
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Unsubscribing system events");
                }
                finally
                {
                    _uciSystemRequests = null;
                }
            });
        }

        /// <summary>
        /// Codes 5 and 401 count as authentication failures: the connection is torn down and
        /// FailedAuthentication is published after the LoggedOut the teardown produced. Any other
        /// code publishes Failed and keeps the proxy.
        /// </summary>
        private async Task HandleUciConnectionError(UcpConnectionFailedException uciConnectionFailedException)
        {
            SetUciConnected(false);

            ExtractErrorCodeAndMessage(uciConnectionFailedException, out int errorCode, out string errorMessage);
            _logger.Error($"UCI connection error: {errorMessage}, error code: {errorCode}");

            bool isAuthenticationFailed;
            switch (errorCode) 
            {
            case 5:
            case 401:
                isAuthenticationFailed = true;
                break;
            default:
                isAuthenticationFailed = false;
                break;
            }

            if (isAuthenticationFailed)
            {
                _logger.Error("Authentication error. Disconnect from server, prevent retries.");
                await DestroyUciConnection(false);
                SetAndSendUciConnectionState(UciConnectionState.ConnectionStateFailedAuthentication, errorCode, errorMessage, true);
                return;
            }

            SetAndSendUciConnectionState(UciConnectionState.ConnectionStateFailed, errorCode, errorMessage);
        }

        /// <summary>
        /// Starts from the exception's own code and message and lets the cause's message replace
        /// it. An RpcException cause supplies the code, and known RPC texts map to localized
        /// messages. Otherwise the inner exception's message is appended, and known authentication
        /// texts set code 401. Any exception here is swallowed, leaving the values set up to that
        /// point.
        /// </summary>
        private static void ExtractErrorCodeAndMessage(UcpConnectionFailedException uciConnectionFailedException, out int errorCode, out string errorMessage)
        {
            errorCode = 0;
            errorMessage = string.Empty;

            try
            {
                errorCode = uciConnectionFailedException.getCode();
                errorMessage = uciConnectionFailedException.getMessage();

                Exception? exception = uciConnectionFailedException.getCause();
                if (exception is not null)
                {
                    errorMessage = exception.Message;
                    bool isRpcMessageResolved = false;

                    if (exception is RpcException rpcException)
                    {
                        errorCode = rpcException.getCode();
                        string? rpcMessage = rpcException.getMessage();
                        switch (rpcMessage)
                        {
                            case "No response from XML-RPC server.":
                            case "XMPP error while sending XMl-RPC call: service-unavailable(503)":
                                errorMessage = LocalizationResource.XmppErrorConnectionLost;
                                isRpcMessageResolved = true;
                                break;
                            case "No processor found for the identifier ucp.v30.requests.connection.login":
                                errorMessage = LocalizationResource.XmppErrorIncompatibleServer;
                                isRpcMessageResolved = true;
                                break;
                        }
                    }

                    // The combined message is built before the switch, and a matching case then
                    // replaces it entirely with the localized text.
                    if (!isRpcMessageResolved && exception.InnerException is not null)
                    {
                        errorMessage += ", " + exception.InnerException.Message;

                        switch (exception.InnerException)
                        {
                            case { Message: "SASL authentication PLAIN failed: not-authorized" }:
                                errorMessage = LocalizationResource.XmppErrorAuthenticationFailed;
                                errorCode = 401;
                                break;
                            case { Message: "Not connected to server." }:
                                errorMessage = LocalizationResource.XmppErrorConnectionLost;
                                break;
                            // Any of the three substrings in an XMPPException message counts as an
                            // authentication failure, in addition to the exact SASL text above.
                            case XMPPException xmppException when xmppException.Message.Contains("Authentication failed") ||
                                                                  xmppException.Message.Contains("MD5 failed") ||
                                                                  xmppException.Message.Contains("not-authorized"):
                                errorCode = 401;
                                errorMessage = LocalizationResource.XmppErrorAuthenticationFailed;
                                break;
                        }
                    }
                }

                // Codes outside 0 to 999 are reported as 0; for example -1 and 1200 both become 0.
                if (errorCode < 0)
                {
                    errorCode = 0;
                }

                if (errorCode >= 1000)
                {
                    errorCode = 0;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Does nothing when the state is unchanged, so the error code and message of a repeated
        /// state are not published. Otherwise it sets the connected flag (true only for LoggedIn),
        /// enqueues the state event and signals waiters.
        /// </summary>
        private void SetAndSendUciConnectionState(UciConnectionState uciConnectionState, int errorCode = 0, string? errorMessage = "", bool isManualLogout = false)
        {
            if (uciConnectionState == ConnectionState)
            {
                return;
            }

            if (errorCode is not 0)
            {
                _logger.Error($"{uciConnectionState}, errorCode: {errorCode}");
            }
            else
            {
                _logger.Info($"{uciConnectionState}");
            }

            _logger.Info($"{ConnectionState} -> {uciConnectionState}");
            ConnectionState = uciConnectionState;

            SetUciConnected(uciConnectionState == UciConnectionState.ConnectionStateLoggedIn);

            _eventService?.Enqueue(new UciConnectionStateEvent
                                  {
                                      ConnectionState = uciConnectionState,
                                      UciConnected = uciConnectionState == UciConnectionState.ConnectionStateLoggedIn,
                                      ErrorCode = errorCode,
                                      ErrorMessage = errorMessage,
                                      IsManualLogout = isManualLogout
                                  });
            // Signalled after ConnectionState is assigned, so a woken waiter reads the new state.
            _uciConnectionStateChangedEvent.Set();
        }

        /// <summary>
        /// Runs on the thread pool and builds a configuration event from the line configuration:
        /// service numbers without nulls, local number ranges followed by federation ranges, and
        /// the longest internal number length. Any exception is logged and no event is sent.
        /// </summary>
        private async Task HandleGlobalLineConfigChange(GlobalLineConfiguration glc)
        {
            await Task.Run(() =>
            {
                try
                {
                    _logger.Info($"CountryCode: {glc.getCountryCode()}, AreaCode: {glc.getAreaCode()}, Public Access Prefix: {glc.getDeposit()}");

                    List<string> serviceNumberList = new List<string>();
                    java.util.List servieNumberList = glc.getServiceNumbers();
                    string appendix = "\n";
                    // A null or empty service number list leaves both the list and the logged text
                    // empty.
                    if (servieNumberList != null && servieNumberList.size() > 0)
                    {
                        for (int i = 0; i < servieNumberList.size(); i++)
                        {
                            string? servieNumber = (string?) servieNumberList.get(i);
                            if (servieNumber is not null)
                            {
                                serviceNumberList.Add(servieNumber);
                                appendix += servieNumber + "\n";
                            }
                        }
                    }

                    _logger.Info("Service numbers: " + appendix);

                    var uciNumberRanges = new List<UciNumberRange>();
                    int maxLength = 0;
                    AddNumberRanges(glc.getLocalInternalNumberBlocks(), uciNumberRanges, false, ref maxLength);
                    AddNumberRanges(glc.getFederationInternalNumberBlocks(), uciNumberRanges, true, ref maxLength);
                    // The fallback of 3 applies only when there are no blocks at all; blocks whose
                    // range end and prefix are all empty leave the length at 0.
                    if (uciNumberRanges.Count == 0)
                    {
                        maxLength = 3;
                    }

                    var uciGlcEvent = new UciGlobalLineConfigurationEvent(
                                                 glc.getCountryCode(), 
                                                 glc.getAreaCode(), 
                                                 glc.getExternalPrefix(), 
                                                 maxLength,
                                                 serviceNumberList,
                                                 uciNumberRanges
                                                 );
                    _eventService?.Enqueue(uciGlcEvent);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            });
        }

        /// <summary>
        /// Appends a range for each non-null block and raises internalNumberLength to the largest
        /// prefix length plus range end length; the range start does not count. Example: prefix "9"
        /// and range end "4999" give 5, which replaces a current value of 4 but not one of 6.
        /// </summary>
        private void AddNumberRanges(java.util.List? numberBlockList, List<UciNumberRange> uciNumberRanges, bool fromFederation, ref int internalNumberLength)
        {
            if (numberBlockList is null)
            {
                return;
            }

            for (int i = 0; i < numberBlockList.size(); i++)
            {
                var numberBlock = (InternalNumberBlock?) numberBlockList.get(i);
                if (numberBlock is not null)
                {
                    string? rangeStart = numberBlock.getInternalNumberRangeStart();
                    string? rangeEnd = numberBlock.getInternalNumberRangeEnd();
                    string? prefix = numberBlock.getPrefix();

                    var totalLength = (rangeEnd?.Length ?? 0) + (prefix?.Length ?? 0);
                    if (totalLength > internalNumberLength)
                    {
                        internalNumberLength = totalLength;
                    }

                    _logger.Info($"Number block: {rangeStart} - {rangeEnd}, prefix {prefix}, federation: {fromFederation}");
                    uciNumberRanges.Add(new UciNumberRange
                                        {
                                            Prefix = prefix,
                                            FirstNumber = rangeStart,
                                            LastNumber = rangeEnd,
                                            IsFederation = fromFederation
                                        });
                }
            }
        }

        /// <summary>
        /// Emits only when the value actually changes; the replay subject keeps the last value for
        /// later subscribers.
        /// </summary>
        private void SetUciConnected(bool isUciConnected)
        {
            if (isUciConnected == UciConnected)
            {
                return;
            }

            UciConnected = isUciConnected;
            _isUciConnectedChanged.OnNext(UciConnected);
        }
    }
}
