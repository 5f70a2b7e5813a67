/*
 * Connects a softphone to a local headset SDK process over a loopback TCP socket and keeps call
 * state in step between the two. InitializeEposSdk arms a watchdog timer and a file watcher on the
 * SDK's config.dat. The watchdog finds or launches an SDK process, and both it and the watcher
 * read the listening port from that file and enqueue a socket connect. Received bytes are split
 * into XML documents; each is queued and dispatched by its root element name to handlers that
 * finish the registration handshake, track connected headsets and raise call events. Headset
 * commands are queued too and send XML requests only after the SDK has confirmed the socket and
 * registered the softphone. TerminateSdkConnection sets the shared disposed flag that the
 * callbacks and SendXmlString check before doing any work.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using SolvaRia.Utils.Utils;

namespace SolvaRia.Headsets.Headsets
{
    /// <summary>
    /// Interop with Senncom SDK headset interface.
    /// </summary>
    public class EposHeadsetWrapper : Utils.Utils.AsyncQueue<Func<Task>>
    {
        #region Constructor / instance fields

        private static readonly NLog.Logger Logger = NLogConfigurator.GetLogger4CurrentClass();
        /// <summary>
        /// Watches the SDK core folder for config.dat. Its events only restart the debounce timer,
        /// and ListenForConfigFileChanges turns them on or off.
        /// </summary>
        private readonly FileSystemWatcher _sdkFileSystemWatcher = new FileSystemWatcher();
        /// <summary>
        /// Name sent as SFName in ReqEstablishConnection once the SDK confirms the socket.
        /// </summary>
        private readonly string _softPhoneNameForEposSdk;
        /// <summary>
        /// One-shot debounce timer. Every Created or Changed event on config.dat pushes it 5
        /// seconds out, so a burst of writes leads to a single read of the port.
        /// </summary>
        private readonly Timer _timerDelayFilesystemChanged;
        /// <summary>
        /// Watchdog that finds or launches the SDK process and reconnects while the socket is not
        /// both established and registered. It first fires 2 seconds after initialisation and is
        /// then rescheduled by LaunchSdkAndConnect.
        /// </summary>
        private readonly Timer _timerSecommConnectionWatchDog;

        /// <summary>
        /// Port of the current socket. It is set only after a successful Connect and reset to 0 by
        /// CleanUpSocket, and it is compared with the port in config.dat to skip reconnecting to
        /// the same port.
        /// </summary>
        private int _connectedTcpListenerPort;
        /// <summary>
        /// True while a running SDK process was seen on the previous watchdog pass. This way the
        /// running-process line is logged once per run of that process, not on every 30-second
        /// tick.
        /// </summary>
        private bool _loggedRunningSdk;

        /// <summary>
        /// True when the bundled SDK executable exists. Without it, initialisation stops before the
        /// watcher and the watchdog are started.
        /// </summary>
        private bool _useEposSdk;
        private bool _headSetupProInstalled;
        private bool _eposConnectInstalled;
        /// <summary>
        /// Full path of config.dat inside the SDK core folder; it stays empty until
        /// InitializeEposSdk fills it in.
        /// </summary>
        private string _xmlFilePathConfigDat = string.Empty;
        private string _sdkCoreFolder = string.Empty;
        private string _eposSdkPath = string.Empty;
        private string _headSetupProPath = string.Empty;
        private string _eposConnectPath = string.Empty;

        internal
            EposHeadsetWrapper(string softPhoneNameEpos)
        {
            _softPhoneNameForEposSdk = softPhoneNameEpos;
            // Timers built with only a callback do not fire until Change is called, so nothing
            // runs before InitializeEposSdk arms them.
            _timerDelayFilesystemChanged = new Timer(HandleEposConfigFileChanged);
            _timerSecommConnectionWatchDog = new Timer(HandleEposConnectionWatchDog);
            // Zero marks that no port has been logged yet.
            // ReadTcpListeningPortFromXmlFileAndConnect logs whenever the port it reads differs
            // from this value.
            _loggedListenerPort = 0;

            // Starts the base queue. Socket connects, received messages and headset commands all
            // pass through Enqueue and reach HandleQueuedObjectAsync.
            BeginQueueing();
        }

        #endregion

        #region Public access

        /// <summary>
        /// Recomputed after each headset connect or disconnect event as whether the headset map is
        /// non-empty. It stays false until the SDK reports a headset.
        /// </summary>
        internal
            bool
            IsHeadsetConnected { get; private set; }

        /// <summary>
        /// Resolves the paths of the bundled SDK, the two companion applications and config.dat.
        /// When the bundled SDK exists, it makes sure the core folder exists, starts watching
        /// config.dat and arms the watchdog for 2 seconds later. The first connection attempt comes
        /// from the watchdog, not from this method.
        /// </summary>
        internal
            void
            InitializeEposSdk()
        {
            var localSettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            _sdkCoreFolder = Path.Combine(localSettingsPath, "Sennheiser", "SDKCore");
            // The bundled SDK is looked for in an epos subfolder of the application directory. Its
            // presence alone decides _useEposSdk.
            _eposSdkPath = Path.Combine(Utils.Utils.AssemblyUtils.ApplicationPath(), "epos", "SenncomSDK.exe");
            // The two companion applications are looked up under Program Files (x86).
            // LaunchSdkAndConnect uses them only as launch fallbacks.
            _headSetupProPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                "Sennheiser", "HeadSetup Pro", "HeadSetupPro.exe");
            _eposConnectPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "EPOS"
                , "EPOS Connect", "EPOSConnect.exe");
            _xmlFilePathConfigDat = Path.Combine(_sdkCoreFolder, ConfigFileName);
            _useEposSdk = File.Exists(_eposSdkPath);
            _headSetupProInstalled = File.Exists(_headSetupProPath);
            _eposConnectInstalled = File.Exists(_eposConnectPath);

            if (!_useEposSdk)
            {
                Logger.Info("EPOS SDK not installed, EPOS / Sennheiser headsets not supported.");
                return;
            }

            try
            {
                // The folder must exist before it is assigned to the watcher below, which rejects
                // a path to a missing directory. A failure here is logged, and the watcher setup
                // then fails into its own catch.
                if (!Directory.Exists(_sdkCoreFolder))
                {
                    Directory.CreateDirectory(_sdkCoreFolder);
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }

            try
            {
                _sdkFileSystemWatcher.Path = _sdkCoreFolder;
                _sdkFileSystemWatcher.Filter = ConfigFileName;
                _sdkFileSystemWatcher.Created += OnSdkConfigFileCreated;
                _sdkFileSystemWatcher.Changed += OnSdkConfigFileChanged;
                // Only last-write changes raise Changed; Created fires separately when the file
                // first appears.
                _sdkFileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite;
                ListenForConfigFileChanges(true);
                // Fires once after 2 seconds; LaunchSdkAndConnect switches the timer to a
                // repeating period when it runs.
                _timerSecommConnectionWatchDog?.Change(2000, Timeout.Infinite);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Shuts the bridge down. The disposed flag is set first, so timer callbacks, receive
        /// callbacks and queued work return early. Then timers and the watcher are stopped, the
        /// logout and terminate request methods are called, and the socket is closed. A process
        /// this class launched gets one second to exit before it is killed. A process that was
        /// already running when found is left alone, because _eposProcess is only set on launch.
        /// </summary>
        internal
            void
            TerminateSdkConnection()
        {
            try
            {
                _isDisposed = true;
                _timerDelayFilesystemChanged?.Change(Timeout.Infinite, Timeout.Infinite);
                _timerSecommConnectionWatchDog?.Change(Timeout.Infinite, Timeout.Infinite);
                ListenForConfigFileChanges(false);
                SendReqSfLoggedOutRequest();
                SendTerminateConnectionRequest();
                CleanUpSocket(true);

                if (!_useEposSdk)
                {
                    return;
                }

                if (_eposProcess == null)
                {
                    return;
                }

                // Returns if the launched process exits within 1000 ms; otherwise the process is
                // killed below.
                if (_eposProcess.WaitForExit(1000))
                {
                    return;
                }

                _eposProcess?.Kill();
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Returns a new list copied from the headset map at the time of the call, so callers can
        /// enumerate it while headset events keep changing the map. Null entries are skipped.
        /// </summary>
        internal
            IEnumerable<ConnectedHeadset>
            GetConnectedHeadsets()
        {
            var ret = new List<ConnectedHeadset>();
            foreach (var headsetValue in _connectedHeadsets.Values)
            {
                if (headsetValue != null)
                {
                    ret.Add(headsetValue);
                }
            }

            return ret;
        }

        /// <summary>
        /// Resets the connection state so the watchdog and the port check see the bridge as
        /// disconnected: the port goes to 0 and both handshake flags go to false. With closeSocket
        /// true the socket is also closed and disposed. In either case the finally block clears
        /// _tcpSocket.
        /// </summary>
        private
            void
            CleanUpSocket(bool closeSocket)
        {
            try
            {
                _connectedTcpListenerPort = 0;
                _socketConnectionEstablished = false;
                _softPhoneRegistered = false;

                if (!closeSocket)
                {
                    return;
                }

                _tcpSocket?.Close();
                _tcpSocket?.Dispose();
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
            finally
            {
                _tcpSocket = null;
            }
        }

        #endregion

        #region Manage socket connection to SDK

        /// <summary>
        /// These events are raised from queued message handling that runs inside Task.Run, so
        /// subscribers are called on a thread-pool thread.
        /// </summary>
        internal event EventHandler IncomingCallAccepted;
        internal event EventHandler IncomingCallRejected;
        internal event EventHandler CallEnded;

        /// <summary>
        /// InitializeEposSdk turns watcher events on and TerminateSdkConnection turns them off.
        /// </summary>
        private
            void
            ListenForConfigFileChanges(bool listen)
        {
            _sdkFileSystemWatcher.EnableRaisingEvents = listen;
        }

        private
            void
            OnSdkConfigFileCreated(object sender, FileSystemEventArgs eventArgs)
        {
            Logger.Trace("");
            TriggerDelayedHandlingOfConfigFileChange();
        }

        private
            void
            OnSdkConfigFileChanged(object sender, FileSystemEventArgs eventArgs)
        {
            TriggerDelayedHandlingOfConfigFileChange();
        }

        /// <summary>
        /// Debounces the watcher: each call restarts the 5-second one-shot. For example, writes at
        /// 0 s, 1 s and 3 s lead to one read at 8 s. After shutdown the timer is left stopped.
        /// </summary>
        private
            void
            TriggerDelayedHandlingOfConfigFileChange()
        {
            if (_isDisposed)
            {
                return;
            }

            _timerDelayFilesystemChanged?.Change(5000, Timeout.Infinite);
        }

        /// <summary>
        /// Runs on a thread-pool thread when the debounce timer expires and rereads the port. It
        /// reconnects only if the port changed or the handshake is incomplete.
        /// </summary>
        private
            void
            HandleEposConfigFileChanged(object state)
        {
            if (_isDisposed)
            {
                return;
            }

            Logger.Trace("");
            ReadTcpListeningPortFromXmlFileAndConnect();
        }

        /// <summary>
        /// Watchdog tick. A fully registered connection is left alone; otherwise it reconnects to a
        /// running SDK process or starts one.
        /// </summary>
        private
            void
            HandleEposConnectionWatchDog(object state)
        {
            if (_isDisposed)
            {
                return;
            }

            if (_socketConnectionEstablished && _softPhoneRegistered)
            {
                return;
            }

            LaunchSdkAndConnect();
        }

        /// <summary>
        /// Scans running processes for the SDK or either companion application. If one is found, it
        /// reconnects using config.dat and sets the watchdog to run every 30 seconds. If none is
        /// found, it starts the first installed candidate, in the order bundled SDK, then the two
        /// companion applications. It then waits 60 seconds before the next check so the new
        /// process can write its config file. With nothing to start, it returns without changing
        /// the timer.
        /// </summary>
        private
            void
            LaunchSdkAndConnect()
        {
            try
            {
                var processes = Process.GetProcesses();
                foreach (var process in processes)
                {
                    // Names are lowercased first. The two applications need an exact name match,
                    // while the SDK matches any name that contains the lowercase fragment.
                    var processName = process.ProcessName.ToLowerInvariant();
                    if (processName.Equals("headsetuppro") || processName.Equals("eposconnect")
                                                           || processName.Contains("senncomsdk"))
                    {
                        if (!_loggedRunningSdk)
                        {
                            Logger.Info("Is running: " + process.ProcessName);
                        }

                        _loggedRunningSdk = true;
                        ReadTcpListeningPortFromXmlFileAndConnect();
                        _timerSecommConnectionWatchDog?.Change(30000, 30000);
                        return;
                    }
                }

                _loggedRunningSdk = false;
                string path;
                if (_useEposSdk)
                {
                    path = _eposSdkPath;
                }
                else if (_eposConnectInstalled)
                {
                    path = _eposConnectPath;
                }
                else if (_headSetupProInstalled)
                {
                    path = _headSetupProPath;
                }
                else
                {
                    return;
                }

                try
                {
                    Logger.Info("Launch " + path);
                    // The Process object is kept so TerminateSdkConnection can wait for it or kill
                    // it.
                    _eposProcess = Process.Start($"\"{path}\"");
                    _timerSecommConnectionWatchDog?.Change(60000, 30000);
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// File name that is watched in the SDK core folder and read for the port.
        /// </summary>
        private const string ConfigFileName = "config.dat";

        /// <summary>
        /// Reads the SDK's listening port from the first PortNumber element of config.dat and
        /// queues a connect to it. A missing file, or an error while reading or parsing it, returns
        /// without connecting; a file without PortNumber uses 8001. A connection that is
        /// established, registered and already on that port is kept. So touching the file without
        /// changing the port does not reconnect, while a change from 8001 to 8002 does.
        /// </summary>
        private
            void
            ReadTcpListeningPortFromXmlFileAndConnect()
        {
            try
            {
                var port = 8001;

                try
                {
                    if (!File.Exists(_xmlFilePathConfigDat))
                    {
                        return;
                    }

                    // Opened read-only and disposed when the try block ends.
                    using var fs = new FileStream(_xmlFilePathConfigDat, FileMode.Open, FileAccess.Read);

                    var doc = new XmlDocument();
                    doc.Load(fs);

                    var nodeList = doc.GetElementsByTagName("PortNumber");
                    if (nodeList.Count != 0)
                    {
                        int.TryParse(nodeList[0]?.InnerText, out port);
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                    return;
                }

                if (_loggedListenerPort != port)
                {
                    Logger.Info($"Listening port: {port}");
                }

                _loggedListenerPort = port;

                if (_socketConnectionEstablished && _softPhoneRegistered && port == _connectedTcpListenerPort)
                {
                    return;
                }

                ConnectToSdkPort(port);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Queues the connect instead of running it here, so connect attempts from the timer
        /// threads go through the same queue as message handling. Nothing is queued after shutdown.
        /// </summary>
        private
            void
            ConnectToSdkPort(int port)
        {
            if (_isDisposed)
            {
                return;
            }

            Enqueue(() => { return ConnectToSdkPortAsync(port); });
        }

        /// <summary>
        /// Replaces any previous socket with a new loopback TCP connection to the given port and
        /// starts the receive loop. The handshake flags stay false until the SDK answers with
        /// EvtSocketConnected, so a successful TCP connect alone does not stop the watchdog from
        /// retrying. On failure the state is reset, so the next watchdog tick sees the bridge as
        /// disconnected.
        /// </summary>
        private
            async
            Task
            ConnectToSdkPortAsync(int port)
        {
            await Task.Run(() =>
            {
                try
                {
                    if (_isDisposed)
                    {
                        return;
                    }

                    Logger.Trace($"{port}");
                    CleanUpSocket(true);
                    _socketConnectionEstablished = false;
                    _softPhoneRegistered = false;
                    // Leftover text from the old connection must not be joined to the new stream.
                    _receivedMessages = string.Empty;
                    _tcpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
                        ProtocolType.Tcp) { DontFragment = false, NoDelay = true };
                    _tcpSocket.Connect(IPAddress.Loopback, port);
                    _connectedTcpListenerPort = port;
                    Logger.Info($"Connected to TCP port {port}");
                    // The socket is passed as the async state so OnReceivedData can tell whether a
                    // completed receive belongs to the current socket.
                    _tcpSocket.BeginReceive(_receiveBuffer, 0, MaxReceiveBuffer, SocketFlags.None,
                        OnReceivedData, _tcpSocket);
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                    CleanUpSocket(false);
                }
            });
        }

        /// <summary>
        /// Completion callback of the receive loop. It decodes the bytes as UTF-8, appends them to
        /// _receivedMessages, cuts out each complete XML document, queues it, and re-arms the
        /// receive on the same socket. Any exception ends the loop. The connection state is reset
        /// only if the failing socket is still the current one.
        /// </summary>
        private
            void
            OnReceivedData(IAsyncResult asyncResult)
        {
            try
            {
                if (_isDisposed)
                {
                    return;
                }

                if (!(asyncResult.AsyncState is Socket sock))
                {
                    Logger.Info("null socket -> done");
                    CleanUpSocket(false);
                    return;
                }

                // Number of bytes read into the shared buffer. The next BeginReceive reuses that
                // buffer, so the bytes are turned into a string before re-arming.
                var socketCount = sock.EndReceive(asyncResult);

                var message = string.Empty;
                if (socketCount > 0)
                {
                    message = Encoding.UTF8.GetString(_receiveBuffer, 0, socketCount);
                }

                if (_isDisposed)
                {
                    return;
                }

                if (string.IsNullOrEmpty(message))
                {
                    // No messages received... likely a disconnect
                    return;
                }

                // We have valid data, let's process it: each message is an XML document, and a read can end inside one or hold several.
                _receivedMessages += message;
                // Each document starts with an XML declaration, so the next declaration after
                // position 0 marks where the current document ends. Example: with '<?xml...<A/>'
                // followed by '<?xml...<B', the first document is cut at the second declaration
                // and queued. The partial second one stays buffered, because no later declaration
                // follows and it does not yet parse.
                while (_receivedMessages.Length > 0)
                {
                    var next = _receivedMessages.IndexOf("<?xml version", 1, StringComparison.Ordinal);
                    // When no further declaration follows, the buffer is passed on only if it
                    // already parses as a full document; otherwise more bytes are awaited.
                    if ((next == -1) && !IsWholeXmlDocument(_receivedMessages))
                    {
                        break;
                    }

                    OnMessageReceived(next == -1 ? _receivedMessages : _receivedMessages.Substring(0, next));
                    _receivedMessages = next == -1 ? string.Empty : _receivedMessages.Substring(next);
                }

                // Wait for new messages...
                try
                {
                    // The successful path returns here; only failures fall through to the cleanup
                    // at the end.
                    sock.BeginReceive(_receiveBuffer, 0, MaxReceiveBuffer, SocketFlags.None, OnReceivedData, sock);
                    return;
                }
                catch (SocketException socketException)
                {
                    Logger.Debug(socketException.Message);
                }
                catch (ObjectDisposedException)
                {
                    Logger.Trace("Already disposed");
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                }
            }
            catch (ObjectDisposedException)
            {
                Logger.Trace("Already disposed");
            }
            catch (SocketException socketException)
            {
                Logger.Debug(socketException.Message);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }

            // A receive from a socket that ConnectToSdkPortAsync has already replaced must not
            // reset the state of the new connection, so cleanup runs only for the current socket.
            if (ReferenceEquals(asyncResult.AsyncState, _tcpSocket))
            {
                CleanUpSocket(false);
            }
        }

        #endregion

        #region Process message received from SDK

        /// <summary>
        /// Size of the receive buffer. Messages longer than this arrive over several reads and are
        /// joined in _receivedMessages.
        /// </summary>
        private const int MaxReceiveBuffer = 2048;

        /// <summary>
        /// Set by TerminateSdkConnection and never cleared. Timer callbacks, receive callbacks,
        /// queued handlers and SendXmlString return early once it is true.
        /// </summary>
        private bool _isDisposed;
        private int _loggedListenerPort;
        /// <summary>
        /// Set only when this class starts a process; a process found already running is not
        /// stored.
        /// </summary>
        private Process _eposProcess;
        /// <summary>
        /// Connected headsets keyed by HeadsetPath. It is a concurrent map because
        /// GetConnectedHeadsets can read it while queued handlers change it.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConnectedHeadset> _connectedHeadsets = new ConcurrentDictionary<string, ConnectedHeadset>();
        private readonly byte[] _receiveBuffer = new byte[MaxReceiveBuffer];
        /// <summary>
        /// Text received but not yet split into complete XML documents.
        /// </summary>
        private string _receivedMessages = string.Empty;
        /// <summary>
        /// Current SDK socket; it is replaced on each connect and cleared by CleanUpSocket.
        /// </summary>
        private Socket _tcpSocket;

        /// <summary>
        /// A buffer counts as complete only when it starts with the XML declaration and parses
        /// without error. A document still missing its closing tag fails to load and returns false.
        /// </summary>
        private static
            bool
            IsWholeXmlDocument(string message)
        {
            if (!message.StartsWith("<?xml version", StringComparison.Ordinal))
            {
                return false;
            }

            try
            {
                new XmlDocument().LoadXml(message);
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        /// <summary>
        /// Logs the raw message and queues its handling, so dispatch runs outside the receive
        /// callback.
        /// </summary>
        private
            void
            OnMessageReceived(string message)
        {
            if (_isDisposed)
            {
                return;
            }

            Logger.Trace($"\n<<--EPOS--<<\n{message}");
            Enqueue(() => { return OnMessageReceivedAsync(message); });
        }

        /// <summary>
        /// Drops any text before the first declaration, parses the document and picks the handler
        /// by the root element name. The declaration is child 0, so the root is child 1. Unknown
        /// root names are ignored, and a parse error is logged without affecting the connection.
        /// </summary>
        private
            async
            Task
            OnMessageReceivedAsync(string message)
        {
            await Task.Run(() =>
            {
                if (_isDisposed)
                {
                    return;
                }

                var idxOfXml = message.IndexOf("<?xml version");
                if (idxOfXml == -1)
                {
                    Logger.Trace("No XML");
                    return;
                }

                if (idxOfXml != 0)
                {
                    message = message.Substring(idxOfXml);
                }

                try
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(message);
                    switch (doc.ChildNodes[1]?.Name)
                    {
                        case "EvtSocketConnected":
                            OnEvtSocketConnected(doc);
                            break;
                        case "AckEstablishConnection":
                            OnAckEstablishConnection(doc);
                            break;
                        case "AckTerminateConnection":
                            OnAckTerminateConnection(doc);
                            break;
                        case "EvtInCallAccepted":
                        case "EvtInCallAcceptedOnOffhook":
                            OnInCallAccepted(doc);
                            break;
                        case "EvtInCallRejected":
                            OnInCallRejected(doc);
                            break;
                        case "EvtCallEnded":
                            OnCallEnded(doc);
                            break;
                        case "EvtHeadsetConnected":
                            OnHeadsetConnected(doc);
                            break;
                        case "EvtHeadsetDisconnected":
                            OnHeadsetDisconnected(doc);
                            break;
                        case "EvtOffHook":
                            OnHeadsetOffHook(doc);
                            break;
                        case "EvtOnHook":
                            OnHeadsetOnHook(doc);
                            break;
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                }
            });
        }

        /// <summary>
        /// Returns the element's text only when exactly one element with that tag exists, so a
        /// missing or repeated tag gives an empty string.
        /// </summary>
        private static
            string
            GetValue(XmlDocument doc, string tagName)
        {
            var ret = string.Empty;
            try
            {
                var nodeList = doc.GetElementsByTagName(tagName);
                if (nodeList.Count == 1)
                {
                    ret = nodeList.Item(0)?.InnerText;
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }

            return ret;
        }

        /// <summary>
        /// Returns -1 for a missing or non-numeric value, so a caller comparing with 0 treats both
        /// as failure.
        /// </summary>
        private static
            int
            GetIntValue(XmlDocument doc, string tagName)
        {
            var v = GetValue(doc, tagName);
            if (string.IsNullOrEmpty(v))
            {
                return -1;
            }

            if (!int.TryParse(v, out var ret))
            {
                return -1;
            }

            return ret;
        }

        /// <summary>
        /// OnEvtSocketConnected treats 0 as success; -1 comes back when the code is absent.
        /// </summary>
        private static
            int
            GetReturnCode(XmlDocument doc)
        {
            return GetIntValue(doc, "ReturnCode");
        }


        #region Event messages received from SDK

        /// <summary>
        /// Handshake state. _socketConnectionEstablished is set by a successful EvtSocketConnected
        /// and gates every send. _softPhoneRegistered is set once an SFID arrives and gates every
        /// request except ReqEstablishConnection.
        /// </summary>
        private bool _softPhoneRegistered;
        private bool _socketConnectionEstablished;
        /// <summary>
        /// ID assigned by the SDK in AckEstablishConnection and repeated in the SFID tag of later
        /// requests. It is cleared when termination is acknowledged.
        /// </summary>
        private string _softPhoneId = string.Empty;

        /// <summary>
        /// First step of the handshake: a ReturnCode of 0 marks the socket usable and asks to
        /// register under the softphone name with no icon. Any other code, including a missing one
        /// (-1), leaves the state unchanged.
        /// </summary>
        private
            void
            OnEvtSocketConnected(XmlDocument doc)
        {
            var returnCode = GetReturnCode(doc);
            Logger.Trace($"{returnCode}");
            if (returnCode != 0)
            {
                // No good
                return;
            }

            _socketConnectionEstablished = true;
            SendEstablishConnectionRequest(_softPhoneNameForEposSdk, string.Empty);
        }

        /// <summary>
        /// Second step: stores the SFID, marks the softphone registered and reports it logged in.
        /// Without an SFID the bridge stays unregistered, and the watchdog keeps seeing an
        /// incomplete handshake and reconnects.
        /// </summary>
        private
            void
            OnAckEstablishConnection(XmlDocument doc)
        {
            try
            {
                _softPhoneId = GetValue(doc, "SFID");
                Logger.Trace("SoftPhone ID: " + _softPhoneId);
                if (string.IsNullOrEmpty(_softPhoneId))
                {
                    Logger.Error("Did not receive a SoftPhone ID.");
                    return;
                }

                _softPhoneRegistered = true;
                SendReqSfLoggedInRequest();
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Handles acceptance from the headset side, and an already connected call ignores it. A
        /// ringing call becomes the connected call under the ID the SDK sent, or 0 if that ID does
        /// not parse. IncomingCallAccepted is raised even when nothing was ringing.
        /// </summary>
        private
            void
            OnInCallAccepted(XmlDocument doc)
        {
            try
            {
                if (!int.TryParse(GetValue(doc, "CallID"), out var callId))
                {
                    callId = 0;
                }

                Logger.Info($"EPOS: Incoming call {callId} accepted");
                if (_isConnected)
                {
                    // we're already connected
                    return;
                }

                if (_isRinging)
                {
                    _connectedCallId = callId;
                    _isConnected = true;
                    _isRinging = false;
                }

                IncomingCallAccepted?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Clears ringing and raises IncomingCallRejected whether or not a call was ringing; the ID
        /// is used only for logging.
        /// </summary>
        private
            void
            OnInCallRejected(XmlDocument doc)
        {
            try
            {
                if (!int.TryParse(GetValue(doc, "CallID"), out var callId))
                {
                    callId = 0;
                }

                if (_isRinging)
                {
                    _isRinging = false;
                }

                Logger.Info($"EPOS: Incoming call {callId} rejected");
                IncomingCallRejected?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Every off-hook event is answered with ReturnCode 1 and the IDForResponse it carried. The
        /// reply is dropped if the softphone is not registered.
        /// </summary>
        private
            void
            OnHeadsetOffHook(XmlDocument doc)
        {
            try
            {
                var id = GetValue(doc, "IDForResponse");
                Logger.Trace("ID for response: " + id);
                // user does not want to use the headset. Reply accordingly to avoid unwanted start
                // of a call!
                Logger.Trace("Reject 'out of call' off hook event");
                SendRespOffHookRequest(id, 1); // reject
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// The dispatcher recognises this event, but it has no effect.
        /// </summary>
        private
            void
            OnHeadsetOnHook(XmlDocument doc)
        {
            // Do nothing
        }

        /// <summary>
        /// Only raises CallEnded; the local ringing and connected flags are unchanged and change
        /// only through the commands.
        /// </summary>
        private
            void
            OnCallEnded(XmlDocument doc)
        {
            try
            {
                Logger.Info("EPOS: Call ended");
                CallEnded?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Adds the headset under its HeadsetPath. An event without a path, or for a path already
        /// present, changes nothing. Name and type come from the event, and the manufacturer name
        /// is fixed.
        /// </summary>
        private
            void
            OnHeadsetConnected(XmlDocument doc)
        {
            try
            {
                var headsetName = GetValue(doc, "HeadsetName");
                var headsetType = GetValue(doc, "HeadsetType");
                var headsetPath = GetValue(doc, "HeadsetPath");
                Logger.Trace($"Headset connected: {headsetName}, {headsetType}, {headsetPath}");
                if (string.IsNullOrEmpty(headsetPath))
                {
                    return;
                }
                
                if (_connectedHeadsets.ContainsKey(headsetPath))
                {
                    Logger.Warn("Headset was already connected: " + headsetPath);
                    return;
                }

                Logger.Info("Headset connected: " + headsetName + ", " + headsetType);
                _connectedHeadsets.TryAdd(headsetPath,
                    new ConnectedHeadset {ProductName = headsetName, ManufacturerName = "EPOS"});
                Logger.Trace($"Connected headsets: {_connectedHeadsets.Count}");
                IsHeadsetConnected = !_connectedHeadsets.IsEmpty;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Removes the headset for HeadsetPath if present and recomputes IsHeadsetConnected;
        /// unknown or empty paths are ignored.
        /// </summary>
        private
            void
            OnHeadsetDisconnected(XmlDocument doc)
        {
            try
            {
                var headsetName = GetValue(doc, "HeadsetName");
                var headsetType = GetValue(doc, "HeadsetType");
                var headsetPath = GetValue(doc, "HeadsetPath");
                if (headsetPath == null)
                {
                    return;
                }

                Logger.Trace($"Headset disconnected: {headsetName}, {headsetType}, {headsetPath}");
                if (string.IsNullOrEmpty(headsetPath))
                {
                    return;
                }

                if (!_connectedHeadsets.ContainsKey(headsetPath))
                {
                    return;
                }

                Logger.Info("Headset disconnected: " + headsetName + ", " + headsetType);
                _connectedHeadsets.TryRemove(headsetPath, out var _);
                Logger.Trace($"Connected headsets: {_connectedHeadsets.Count}");
                IsHeadsetConnected = !_connectedHeadsets.IsEmpty;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Clears the softphone ID and registration, so request methods stop sending and the
        /// watchdog reconnects.
        /// </summary>
        private
            void
            OnAckTerminateConnection(XmlDocument doc)
        {
            try
            {
                Logger.Trace("");

                _softPhoneId = string.Empty;
                _softPhoneRegistered = false;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        #endregion

        #endregion

        #region Send messages to SDK

        /// <summary>
        /// Declaration prepended to every request. SendXmlString re-parses the result, so the
        /// request text must stay well formed.
        /// </summary>
        private const string XmlHeader = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
        /// <summary>
        /// Namespace declarations added to the root element of each request.
        /// </summary>
        private const string NamespaceSuffix = " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"";

        /// <summary>
        /// Incremented for every request that includes a ReqID, starting at 1; RespOffHook carries
        /// none.
        /// </summary>
        private int _requestId = 1;

        /// <summary>
        /// Post-increment: the first request gets ReqID 1, the next gets 2, and so on.
        /// </summary>
        private
            string
            GetRequestIdTag()
        {
            return $"<ReqID>{_requestId++}</ReqID>";
        }

        private
            string
            GetSoftPhoneIdTag()
        {
            return "<SFID>" + _softPhoneId + "</SFID>";
        }

        /// <summary>
        /// Registration request sent after EvtSocketConnected. The name and icon path are
        /// XML-escaped, and all four feature flags are declared unsupported. It has no registration
        /// check, as it runs before an SFID exists.
        /// </summary>
        private
            void
            SendEstablishConnectionRequest(string name, string iconPath)
        {
            try
            {
                var textWriter = new StringWriter();

                textWriter.WriteLine(XmlHeader);
                textWriter.WriteLine("<ReqEstablishConnection" + NamespaceSuffix + ">");
                textWriter.WriteLine(GetRequestIdTag());
                textWriter.WriteLine("<SFName>" + SecurityElement.Escape(name) + "</SFName>");
                textWriter.WriteLine("<SFIconImage>" + SecurityElement.Escape(iconPath) + "</SFIconImage>");
                textWriter.WriteLine("<OffHookSupport>No</OffHookSupport>");
                textWriter.WriteLine("<MuteSupport>No</MuteSupport>");
                textWriter.WriteLine("<HoldSupport>No</HoldSupport>");
                textWriter.WriteLine("<RedialSupport>No</RedialSupport>");
                textWriter.WriteLine("</ReqEstablishConnection>");
                SendXmlString(textWriter.ToString());
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Sent only while registered. It clears the registration flag right after the send
        /// attempt, without waiting for AckTerminateConnection.
        /// </summary>
        private
            void
            SendTerminateConnectionRequest()
        {
            try
            {
                if (!_softPhoneRegistered)
                {
                    Logger.Trace("SoftPhone not registered.");
                    return;
                }

                var textWriter = new StringWriter();
                textWriter.WriteLine(XmlHeader);
                textWriter.WriteLine("<ReqTerminateConnection" + NamespaceSuffix + ">");
                textWriter.WriteLine(GetRequestIdTag());
                textWriter.WriteLine(GetSoftPhoneIdTag());
                textWriter.WriteLine("</ReqTerminateConnection>");
                SendXmlString(textWriter.ToString());
                _softPhoneRegistered = false;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Sent once the SFID arrives. Here the SFID tag comes before ReqID, while
        /// ReqTerminateConnection puts ReqID first.
        /// </summary>
        private
            void
            SendReqSfLoggedInRequest()
        {
            try
            {
                if (!_softPhoneRegistered)
                {
                    Logger.Trace("SoftPhone not registered.");
                    return;
                }

                var textWriter = new StringWriter();
                textWriter.WriteLine(XmlHeader);
                textWriter.WriteLine("<ReqSFLoggedIn" + NamespaceSuffix + ">");
                textWriter.WriteLine(GetSoftPhoneIdTag());
                textWriter.WriteLine(GetRequestIdTag());
                textWriter.WriteLine("</ReqSFLoggedIn>");
                SendXmlString(textWriter.ToString());
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Starts ringing on the headset for the given call ID with an empty caller name. CallID is
        /// written unescaped, and callers pass the numeric ID as text.
        /// </summary>
        private
            void
            SendReqIncomingCallRequest(string callId)
        {
            try
            {
                if (!_softPhoneRegistered)
                {
                    Logger.Trace("SoftPhone not registered.");
                    return;
                }

                var textWriter = new StringWriter();
                textWriter.WriteLine(XmlHeader);
                textWriter.WriteLine("<ReqIncomingCall" + NamespaceSuffix + ">");
                textWriter.WriteLine(GetSoftPhoneIdTag());
                textWriter.WriteLine(GetRequestIdTag());
                textWriter.WriteLine("<CallID>" + callId + "</CallID>");
                textWriter.WriteLine("<CallerName></CallerName>");
                textWriter.WriteLine("</ReqIncomingCall>");
                Logger.Info("EPOS: Set ringing  " + callId);
                SendXmlString(textWriter.ToString());
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Tells the SDK that the ringing call with this ID is now connected.
        /// </summary>
        private
            void
            SendReqIncomingCallAcceptedRequest(string callId)
        {
            try
            {
                if (!_softPhoneRegistered)
                {
                    Logger.Trace("SoftPhone not registered.");
                    return;
                }

                var textWriter = new StringWriter();
                textWriter.WriteLine(XmlHeader);
                textWriter.WriteLine("<ReqInCallAccepted" + NamespaceSuffix + ">");
                textWriter.WriteLine(GetSoftPhoneIdTag());
                textWriter.WriteLine(GetRequestIdTag());
                textWriter.WriteLine("<CallID>" + callId + "</CallID>");
                textWriter.WriteLine("</ReqInCallAccepted>");
                Logger.Info("EPOS: Set connected " + callId);
                SendXmlString(textWriter.ToString());
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Ends the connected call with this ID on the SDK side.
        /// </summary>
        private
            void
            SendReqCallEndedRequest(string callId)
        {
            try
            {
                if (!_softPhoneRegistered)
                {
                    Logger.Trace("SoftPhone not registered.");
                    return;
                }

                var textWriter = new StringWriter();
                textWriter.WriteLine(XmlHeader);
                textWriter.WriteLine("<ReqCallEnded" + NamespaceSuffix + ">");
                textWriter.WriteLine(GetSoftPhoneIdTag());
                textWriter.WriteLine(GetRequestIdTag());
                textWriter.WriteLine("<CallID>" + callId + "</CallID>");
                textWriter.WriteLine("</ReqCallEnded>");
                Logger.Info("EPOS: Set call ended " + callId);
                SendXmlString(textWriter.ToString());
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Tells the SDK that the ringing call with this ID was rejected locally.
        /// </summary>
        private
            void
            SendReqInCallRejectedRequest(string callId)
        {
            try
            {
                if (!_softPhoneRegistered)
                {
                    Logger.Trace("SoftPhone not registered.");
                    return;
                }

                var textWriter = new StringWriter();
                textWriter.WriteLine(XmlHeader);
                textWriter.WriteLine("<ReqInCallRejected" + NamespaceSuffix + ">");
                textWriter.WriteLine(GetSoftPhoneIdTag());
                textWriter.WriteLine(GetRequestIdTag());
                textWriter.WriteLine("<CallID>" + callId + "</CallID>");
                textWriter.WriteLine("</ReqInCallRejected>");
                Logger.Info("EPOS: Set call rejected " + callId);
                SendXmlString(textWriter.ToString());
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Together with SendReqOutCallAcceptedRequest, sent back to back for a call that connects
        /// without ringing first.
        /// </summary>
        private
            void
            SendReqOutgoingCallRequest(string callId)
        {
            try
            {
                if (!_softPhoneRegistered)
                {
                    Logger.Trace("SoftPhone not registered.");
                    return;
                }

                var textWriter = new StringWriter();
                textWriter.WriteLine(XmlHeader);
                textWriter.WriteLine("<ReqOutgoingCall" + NamespaceSuffix + ">");
                textWriter.WriteLine(GetSoftPhoneIdTag());
                textWriter.WriteLine(GetRequestIdTag());
                textWriter.WriteLine("<CallID>" + callId + "</CallID>");
                textWriter.WriteLine("<CallerName></CallerName>");
                textWriter.WriteLine("</ReqOutgoingCall>");
                Logger.Info("EPOS: Set outgoing call  " + callId);
                SendXmlString(textWriter.ToString());
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        private
            void
            SendReqOutCallAcceptedRequest(string callId)
        {
            try
            {
                if (!_softPhoneRegistered)
                {
                    Logger.Trace("SoftPhone not registered.");
                    return;
                }

                var textWriter = new StringWriter();
                textWriter.WriteLine(XmlHeader);
                textWriter.WriteLine("<ReqOutCallAccepted" + NamespaceSuffix + ">");
                textWriter.WriteLine(GetSoftPhoneIdTag());
                textWriter.WriteLine(GetRequestIdTag());
                textWriter.WriteLine("<CallID>" + callId + "</CallID>");
                textWriter.WriteLine("</ReqOutCallAccepted>");
                Logger.Info("EPOS: Set outgoing call accepted " + callId);
                SendXmlString(textWriter.ToString());
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        private
            void
            SendReqOutCallRejectedRequest(string callId)
        {
            try
            {
                if (!_softPhoneRegistered)
                {
                    Logger.Trace("SoftPhone not registered.");
                    return;
                }

                var textWriter = new StringWriter();
                textWriter.WriteLine(XmlHeader);
                textWriter.WriteLine("<ReqOutCallRejected" + NamespaceSuffix + ">");
                textWriter.WriteLine(GetSoftPhoneIdTag());
                textWriter.WriteLine(GetRequestIdTag());
                textWriter.WriteLine("<CallID>" + callId + "</CallID>");
                textWriter.WriteLine("</ReqOutCallRejected>");
                Logger.Info("EPOS: Set outgoing call rejected  " + callId);
                SendXmlString(textWriter.ToString());
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Reports a failed call; only the reason text is escaped.
        /// </summary>
        private
            void
            SendReqCallFailedRequest(string callId, string reason)
        {
            try
            {
                if (!_softPhoneRegistered)
                {
                    Logger.Trace("SoftPhone not registered.");
                    return;
                }

                var textWriter = new StringWriter();
                textWriter.WriteLine(XmlHeader);
                textWriter.WriteLine("<ReqCallFailed" + NamespaceSuffix + ">");
                textWriter.WriteLine(GetSoftPhoneIdTag());
                textWriter.WriteLine(GetRequestIdTag());
                textWriter.WriteLine("<CallID>" + callId + "</CallID>");
                textWriter.WriteLine("<Reason>" + SecurityElement.Escape(reason) + "</Reason>");
                textWriter.WriteLine("</ReqCallFailed>");
                Logger.Info("EPOS: Set call failed " + callId);
                SendXmlString(textWriter.ToString());
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Reply to an off-hook event: IDForResponse echoes the SDK's ID, and returnCode is written
        /// as given. It carries no ReqID.
        /// </summary>
        private
            void
            SendRespOffHookRequest(string idForResponse, int returnCode)
        {
            try
            {
                if (!_softPhoneRegistered)
                {
                    Logger.Trace("SoftPhone not registered.");
                    return;
                }

                var textWriter = new StringWriter();
                textWriter.WriteLine(XmlHeader);
                textWriter.WriteLine("<RespOffHook" + NamespaceSuffix + ">");
                textWriter.WriteLine(GetSoftPhoneIdTag());
                textWriter.WriteLine("<IDForResponse>" + SecurityElement.Escape(idForResponse) + "</IDForResponse>");
                textWriter.WriteLine($"<ReturnCode>{returnCode}</ReturnCode>");
                textWriter.WriteLine("</RespOffHook>");
                Logger.Info("EPOS: Send reject 'Start call'");
                SendXmlString(textWriter.ToString());
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Logout request, the first one called during shutdown.
        /// </summary>
        private
            void
            SendReqSfLoggedOutRequest()
        {
            try
            {
                if (!_softPhoneRegistered)
                {
                    Logger.Trace("SoftPhone not registered.");
                    return;
                }

                var textWriter = new StringWriter();
                textWriter.WriteLine(XmlHeader);
                textWriter.WriteLine("<ReqSFLoggedOut" + NamespaceSuffix + ">");
                textWriter.WriteLine(GetSoftPhoneIdTag());
                textWriter.WriteLine(GetRequestIdTag());
                textWriter.WriteLine("</ReqSFLoggedOut>");
                SendXmlString(textWriter.ToString());
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Sends a request over the socket after the disposed and connection checks pass. The text
        /// is parsed and saved through an XmlTextWriter into UTF-8 bytes, so malformed request text
        /// throws before anything is sent. Any exception resets the connection state, which leads
        /// the watchdog to reconnect.
        /// </summary>
        private
            void
            SendXmlString(string xmlString)
        {
            try
            {
                if (_isDisposed)
                {
                    return;
                }

                if (!_socketConnectionEstablished)
                {
                    Logger.Trace("Socket not connected to listener port");
                    return;
                }

                Logger.Trace($"\n>>--EPOS-->>\n{xmlString}");
                var memoryStream = new MemoryStream();

                var doc = new XmlDocument();
                doc.LoadXml(xmlString);

                var writer = new XmlTextWriter(memoryStream, Encoding.UTF8);
                doc.Save(writer);
                var data = memoryStream.ToArray();
                if (_tcpSocket == null)
                {
                    return;
                }

                _tcpSocket.Send(data);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                CleanUpSocket(false);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Commands only enqueue, so call-state changes go through the same queue as the handling
        /// of SDK messages.
        /// </summary>
        internal
            void
            SetHeadsetRinging()
        {
            Enqueue(SetHeadsetRingingAsync);
        }

        /// <summary>
        /// Runs on the queue without Task.Run, and a second ring request while ringing is ignored.
        /// Any connected call is ended first, then a new call ID is taken and ringing is requested.
        /// Example: with call 4 connected and 5 next, it sends ReqCallEnded 4, then ReqIncomingCall
        /// 5.
        /// </summary>
        private
            async
            Task
            SetHeadsetRingingAsync()
        {
            if (_isRinging)
            {
                return; // Already ringing
            }

            if (_isConnected)
            {
                await SetHeadsetInactiveAsync();
            }

            _ringingCallId = GetNextCallId();
            _isRinging = true;
            SendReqIncomingCallRequest(_ringingCallId.ToString());
        }

        internal
            void
            SetHeadsetConnected()
        {
            Enqueue(SetHeadsetConnectedAsync);
        }

        /// <summary>
        /// A ringing call is accepted under its ringing ID. Otherwise a new ID is taken and an
        /// outgoing call is announced and then accepted at once, so the headset shows an active
        /// call either way. A second request while connected does nothing.
        /// </summary>
        private
            async
            Task
            SetHeadsetConnectedAsync()
        {
            await Task.Run(() =>
            {
                if (_isConnected)
                {
                    return; // Already connected
                }

                if (_isRinging)
                {
                    _connectedCallId = _ringingCallId;
                    _isConnected = true;
                    _isRinging = false;
                    SendReqIncomingCallAcceptedRequest(_connectedCallId.ToString());
                }
                else
                {
                    _connectedCallId = GetNextCallId();
                    _isConnected = true;
                    SendReqOutgoingCallRequest(_connectedCallId.ToString());
                    SendReqOutCallAcceptedRequest(_connectedCallId.ToString());
                }
            });
        }

        internal
            void
            SetHeadsetInactive()
        {
            Enqueue(SetHeadsetInactiveAsync);
        }

        /// <summary>
        /// Rejects a ringing call and ends a connected call. The two checks are independent, and
        /// when neither call is active nothing is sent. The flags are cleared even when the request
        /// is dropped because the softphone is unregistered.
        /// </summary>
        private
            async
            Task
            SetHeadsetInactiveAsync()
        {
            await Task.Run(() =>
            {
                if (_isRinging)
                {
                    _isRinging = false;
                    SendReqInCallRejectedRequest(_ringingCallId.ToString());
                }

                if (_isConnected)
                {
                    _isConnected = false;
                    SendReqCallEndedRequest(_connectedCallId.ToString());
                }
            });
        }

        /// <summary>
        /// Local call state. The commands and OnInCallAccepted keep at most one of ringing and
        /// connected true, and the IDs are the ones exchanged with the SDK.
        /// </summary>
        private bool _isRinging;
        private int _ringingCallId;
        private bool _isConnected;
        private int _connectedCallId;
        private int _nextCallId = 1;

        /// <summary>
        /// Hands out IDs 1 to 1000 in turn. After 1000 is returned the counter is 1001, so the next
        /// call resets it and returns 1.
        /// </summary>
        private
            int
            GetNextCallId()
        {
            if (_nextCallId > 1000)
            {
                _nextCallId = 1;
            }

            return _nextCallId++;
        }

        #endregion

        #region Base class overrides

        /// <summary>
        /// Each queued item is a delegate; awaiting it here runs the connect, message handling or
        /// command it wraps. Any exception not caught inside it surfaces to the base queue.
        /// </summary>
        protected
            override
            async
            Task
            HandleQueuedObjectAsync(Func<Task> queuedObject)
        {
            await queuedObject();
        }

        #endregion
    }
}
