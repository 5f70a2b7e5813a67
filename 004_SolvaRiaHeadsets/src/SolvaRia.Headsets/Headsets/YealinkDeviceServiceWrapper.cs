/*
 * Bridges the Yealink USB SDK to the rest of the headset code through a work queue inherited from
 * AsyncQueue. The constructor starts the queue and queues SDK initialization ahead of any other
 * job. SDK device events fill a concurrent dictionary of device wrappers keyed by device id.
 * Translated button input is queued and routed to the matching wrapper, which calls back into the
 * Send... methods to raise this class's events. Outgoing ringer, hook, busy-light and
 * softphone-ready commands are also queued, then sent on a thread-pool task to each known wrapper
 * that supports them.
 */
using NLog;
using System.Runtime.InteropServices;
using SolvaRia.Utils.Utils;
using YealinkUsbSDK;
using System.Collections.Concurrent;

namespace SolvaRia.Headsets.Headsets {

    /// <summary>
    /// Wrapper handling Yealink headsets
    /// </summary>
    internal class YealinkDeviceServiceWrapper : AsyncQueue<Func<Task>>, IDisposable {
    
        #region Private Fields

        private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();
        /// <summary>
        /// Devices accepted by AddDevice, keyed by SDK device id. The key stops a second wrapper
        /// being created for the same id, and AnyDeviceConnected is recomputed from this dictionary
        /// after each add or remove.
        /// </summary>
        private readonly ConcurrentDictionary<int, YealinkDeviceWrapper> _knownDevices = new ConcurrentDictionary<int, YealinkDeviceWrapper>();
        private IDeviceService? _deviceService;
        private IIntegrationService? _integrationService;
        private bool _isSoftPhoneReady;
        /// <summary>
        /// Client identifier passed to ConnectToYealinkConnecter together with the application
        /// name.
        /// </summary>
        private readonly string _guid = "YOUR_CONNECTER_CLIENT_GUID";
        /// <summary>
        /// Starts true so DTMF is forwarded before initialization reads the real focus. Afterwards
        /// it is updated by the focus-change event and read by SendDialDtmfEvent.
        /// </summary>
        private bool _isSoftPhoneInFocus = true;

        #endregion


        #region Internal Events

        internal event EventHandler? HookOffPressed;
        internal event EventHandler? HookOnPressed;
        internal event EventHandler? RedialPressed;
        internal event EventHandler? RejectCallPressed;
        internal event PolyHeadsetWrapper.PolyHeadsetDialPhoneNumberHandler? DialPhoneNumber;
        internal event PolyHeadsetWrapper.PolyHeadsetDialPhoneNumberHandler? DialDtmf;

        #endregion


        #region Internal Properties

        /// <summary>
        /// Set by SetRinger on the calling thread before the device work is queued, so it reflects
        /// the requested state even while device updates are still pending.
        /// </summary>
        internal bool IsRinging { get; private set; }

        internal bool AnyDeviceConnected { get; private set; }
    
        #endregion


        #region Constructor
        
        /// <summary>
        /// The initialization job is queued before any command can be, so ringer, hook, busy-light
        /// and readiness jobs sit behind it in the queue.
        /// </summary>
        internal YealinkDeviceServiceWrapper(string applicationName) {
            BeginQueueing();
            Enqueue(() => InitializeAsync(applicationName));
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Runs the SDK setup on a thread-pool task. Failures inside the task are logged there. A
        /// FileNotFoundException escaping the task is logged at info level as the SDK being absent,
        /// and any other escaping exception is logged as an error.
        /// </summary>
        private async Task InitializeAsync(string applicationName) {
            try {
                await Task.Run( () => {
                    try {
                        ServiceFactory serviceFactory = new ServiceFactory();
                        _ = serviceFactory.SetAppId("YOUR_YEALINK_APP_ID");

                        _deviceService = serviceFactory.CreateDeviceService();
                        _integrationService = serviceFactory.CreateIntegrationService();

                        Logger.Info("Yealink SDK: " + _deviceService.SdkVersion);

                        // These five handlers are detached again in Dispose before Uninitialize is
                        // called.
                        _deviceService.FirstScanDone += OnFirstScanDone;
                        _deviceService.DeviceRemoved += OnDeviceRemoved;
                        _deviceService.DeviceAdded += OnDeviceAdded;
                        _deviceService.RawButtonInput += OnRawButtonInput;
                        _deviceService.TranslatedButtonInput += OnTranslatedButtonInput;
                        // We want any button input when softphone is not in focus, so set standard hid event 'allways'
                        // while this library getting only Yealink devices should hopefully not interfer.
                        _deviceService.SetStdHIDEventsFromYealinkDevices(false);
                        _deviceService.SoftPhoneFocusChangeInput += OnSoftPhoneFocusChangeInput;

                        try {
                            // A local copy lets the null check and the following calls use the
                            // same reference, even if Dispose clears the field in the meantime.
                            var integrationService = _integrationService;
                            if (integrationService == null) {
                                return;
                            }

                            Logger.Trace($"Integration service: Connect client and set client state");
                            integrationService.ConnectToYealinkConnecter(_guid, applicationName);
                            // Readiness starts as false here, which matches the default of
                            // _isSoftPhoneReady that SetSoftPhoneReadyAsync compares against.
                            integrationService.SetSoftphoneReady(false);
                            // This might should be read on 'SetSoftphoneReady' event.
                            // But it we are NOT receiving those events, so just to keep it that way
                            // we read it once here.
                            _isSoftPhoneInFocus = integrationService.IsSoftphoneInFocus();
                            Logger.Trace($"Softphone in focus: {_isSoftPhoneInFocus}");
                            Logger.Trace($"Integration service: Connect client and set client state done");
                        } 
                        catch (Exception ex) {
                            Logger.Error(ex, "Yealink integration service");
                        }
                    } 
                    catch (Exception ex) {
                        Logger.Error(ex);
                    }
                });
            }
            catch (FileNotFoundException) {
                Logger.Info($"Yealink SDK not installed, Yealink headsets not supported");
            }
            catch (Exception ex) {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Raised by the SDK. Only DTMF forwarding in SendDialDtmfEvent depends on this flag.
        /// </summary>
        private void OnSoftPhoneFocusChangeInput(object? sender, SoftPhoneFocusChangeEventArgs e) {
            _isSoftPhoneInFocus = e.FocusChange;
            Logger.Trace($"Softphone in focus changed: {_isSoftPhoneInFocus}");
        }

        /// <summary>
        /// Disconnects the integration service first, then detaches the device handlers and
        /// uninitializes the SDK. Each step has its own catch, so a failure in the first step does
        /// not skip the second. Clearing both fields makes queued jobs that check them for null
        /// return early.
        /// </summary>
        public override void Dispose() {
            try {
                var integrationService = _integrationService;
                _integrationService = null;

                integrationService?.DisconnectFromYealinkConnecter();
            } 
            catch (Exception) {
                // ignored
            }

            try {
                if (_deviceService == null) {
                    return;
                }

                _deviceService.FirstScanDone -= OnFirstScanDone;
                _deviceService.DeviceAdded -= OnDeviceAdded;
                _deviceService.DeviceRemoved -= OnDeviceRemoved;
                _deviceService.RawButtonInput -= OnRawButtonInput;
                _deviceService.TranslatedButtonInput -= OnTranslatedButtonInput;

                _deviceService.Uninitialize();
                _deviceService = null;
            }
            catch (Exception) {
                // ignored
            }
            base.Dispose();
        }

        /// <summary>
        /// Takes the whole device list once the SDK's first scan completes. The id check in
        /// AddDevice drops any device that DeviceAdded has already registered.
        /// </summary>
        private void OnFirstScanDone(object? sender, EventArgs? eventArgs) {
            Logger.Trace("Enumerate devices");

            try {
                if (_deviceService == null) {
                    return;
                }

                foreach (var device in _deviceService.GetAllAvailableDevices()) {
                    AddDevice(device);
                }
            }
            catch (Exception ex) {
                Logger.Error(ex);
            }
            Logger.Trace("Done");
        }

        private void OnDeviceAdded(object? sender, DeviceAddedEventArgs eventArgs) {
            AddDevice(eventArgs.Device);
        }

        /// <summary>
        /// Filters a device, then registers it. A device with product id 0 and no name is skipped,
        /// a duplicate id is skipped, and a wrapper that fails IsValid is dropped. Example:
        /// ProductId 0 with Name "X" passes the first filter but fails IsValid, which requires a
        /// non-zero product id.
        /// </summary>
        private void AddDevice(IDevice device) {
            try {
                if (device == null) {
                    return;
                }

                int deviceId = device.DeviceId;

                // A failure while reading the product id or name is only logged. Execution
                // continues to the duplicate and validity checks.
                try {
                    int productId = device.ProductId;
                    string name = device.Name;
                    if (productId == 0 && String.IsNullOrEmpty(name)) {
                        // Seems to be an internal Yealink Serivce or SDK device, so let's ignore this device
                        Logger.Trace($"Ignore device with DeviceId {deviceId}, Name: {name}, Product ID: {productId}");
                        return;
                    }
                    Logger.Info($"DeviceId: {deviceId}, Name: {name}, Product ID: {productId}");
                }
                catch (Exception ex) {
                    // ignored
                    Logger.Error(ex, $"Key: {deviceId}");
                }

                if (_knownDevices.ContainsKey(deviceId)) {
                    Logger.Trace($"Device already known, ignore: {deviceId}");
                    return;
                }

                var deviceWrapper = new YealinkDeviceWrapper(device, this);
                if (!deviceWrapper.IsValid()) {
                    Logger.Trace($"Device not valid, ignore: {deviceId}");
                    return;
                }

                // TryAdd is the final guard. If another event added the same id after the
                // ContainsKey check, this add fails and the new wrapper is discarded.
                _ = _knownDevices.TryAdd(deviceId, deviceWrapper);
                AnyDeviceConnected = !_knownDevices.IsEmpty;
            }
            catch (Exception ex) {
                Logger.Error(ex);
            }
        }

        private void OnDeviceRemoved(object? sender, DeviceRemovedEventArgs eventArgs) {
            Logger.Trace("");

            try {
                int deviceId = eventArgs.DeviceId;
                Logger.Trace($"DeviceId: {eventArgs.DeviceId}");

                if (!_knownDevices.ContainsKey(deviceId)) {
                    return;
                }

                // ContainsKey is only an early exit. TryRemove decides the outcome, so if a
                // concurrent removal won, this call just returns.
                if (!_knownDevices.TryRemove(deviceId, out var deviceWrapper)) {
                    return;
                }

                Logger.Info($"DeviceId: {eventArgs.DeviceId}, Name: {deviceWrapper.Name}");
                AnyDeviceConnected = !_knownDevices.IsEmpty;
            }
            catch (Exception ex) {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Builds a new list from a snapshot of the dictionary values, so a caller can enumerate it
        /// while devices come and go. Every entry is labelled with the Yealink manufacturer name.
        /// </summary>
        internal IEnumerable<ConnectedHeadset> GetConnectedHeadsets() {
            var connectedHeadsetList = new List<ConnectedHeadset>();

            foreach (var deviceWrapper in _knownDevices.Values) {
                connectedHeadsetList.Add( new ConnectedHeadset() {ManufacturerName = "Yealink", ProductName = deviceWrapper.Name});
            }

            return connectedHeadsetList;
        }

        /// <summary>
        /// Raw input is only traced. All actions come from the translated event.
        /// </summary>
        private void OnRawButtonInput(object? sender, RawButtonInputEventArgs eventArgs) {
            Logger.Trace($"DeviceId: {eventArgs.DeviceId}, UsagePage: {eventArgs.UsagePage}, Usage: {eventArgs.Usage}, Value: {eventArgs.Value}");
        }

        private void OnTranslatedButtonInput(object? sender, TranslatedButtonInputEventArgs eventArgs) {
            // Input events should be handled on a seperate thread else YealinkSDK might throw a COM Exception
            Enqueue( () => HandleOnTranslatedButtonInputAsync(sender, eventArgs));
        }

        /// <summary>
        /// Input from an id that is not in _knownDevices is dropped, whether it was ignored at add
        /// time or has been removed. Otherwise the wrapper decodes the button and may call the
        /// Send... methods on this thread-pool thread.
        /// </summary>
        private async Task HandleOnTranslatedButtonInputAsync(object? sender, TranslatedButtonInputEventArgs eventArgs) {
            await Task.Run(() => {
                if (!_knownDevices.TryGetValue(eventArgs.DeviceId, out var deviceWrapper)) {
                    Logger.Trace($"Ignore event from DeviceId: {eventArgs.DeviceId}");
                    return;
                }

                Logger.Trace($"DeviceId: {eventArgs.DeviceId}, ButtonId: {eventArgs.ButtonId}, Value: {eventArgs.Value}");
                deviceWrapper.OnButtonInput(eventArgs);
            });
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// The Send... methods are called by YealinkDeviceWrapper while it handles button input.
        /// Event handlers run synchronously on that queued worker.
        /// </summary>
        internal void SendHardwareHookOffEvent() {
            HookOffPressed?.Invoke(this, EventArgs.Empty);
        }

        internal void SendHardwareHookOnEvent() {
            HookOnPressed?.Invoke(this, EventArgs.Empty);
        }

        internal void SendHardwareRedialEvent() {
            RedialPressed?.Invoke(this, EventArgs.Empty);
        }

        internal void SendHardwareRejectCallEvent() {
            RejectCallPressed?.Invoke(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Digits are dropped while the softphone is not in focus. Dial-number and hook events are
        /// not gated this way.
        /// </summary>
        internal void SendDialDtmfEvent(string dtmfString) {
            if (!_isSoftPhoneInFocus) {
                return;
            }

            DialDtmf?.Invoke(dtmfString);
        }

        internal void SendDialPhoneNumberEvent(string phoneNumber) {
            DialPhoneNumber?.Invoke(phoneNumber);
        }

        /// <summary>
        /// Returns before IsRinging is touched when no device service exists, so IsRinging stays
        /// unchanged in that case.
        /// </summary>
        internal void SetRinger(bool ringing, string number, string name) {
            if (_deviceService == null) {
                return;
            }

            IsRinging = ringing;
            Enqueue( () => SetRingerAsync(ringing, number, name));

        }

        /// <summary>
        /// Only USB-connected wrappers that report ring support receive the call. Each wrapper
        /// skips its SDK call when the ringing state, name and number are all unchanged.
        /// </summary>
        private async Task SetRingerAsync(bool ringing, string number, string name) {
            await Task.Run(() => {
                if (_deviceService == null) {
                    return;
                }
                foreach (var deviceWrapper in _knownDevices.Values) {
                    if (deviceWrapper is { IsUsbDevice: true, IsSetRingerSupported: true }) {
                        deviceWrapper.SetRinger(ringing, number, name);
                    }
                }

            });
        }

        internal void SetHookState(bool hookState, string number, string name) {
            if (_deviceService == null) {
                return;
            }

            Enqueue(() => SetHookStateAsync(hookState, number, name));
        }

        /// <summary>
        /// Passes false as the acknowledge flag, so a wrapper writes to the device only when the
        /// hook state, name or number differ.
        /// </summary>
        private async Task SetHookStateAsync(bool hookState, string number, string name) {
            await Task.Run(() => {
                if (_deviceService == null) {
                    return;
                }
                foreach (var deviceWrapper in _knownDevices.Values) {
                    if (deviceWrapper is { IsUsbDevice: true, IsHookStateSupported: true} ) {
                        deviceWrapper.SetHookState(hookState, false, number, name);
                    }
                }
            });
        }

        internal void SetHeadsetBusyLight(bool busyLightOn) {
            if (_deviceService == null) {
                return;
            }

            Enqueue( () => SetHeadsetBusyLightAsync(busyLightOn));
        }
        
        /// <summary>
        /// Uses the same filter as the ringer and hook jobs: only USB devices that report
        /// busy-light support are updated.
        /// </summary>
        private async Task SetHeadsetBusyLightAsync(bool busyLightOn) {
            await Task.Run(() => {
                if (_deviceService == null) {
                    return;
                }
                foreach (var deviceWrapper in _knownDevices.Values) {
                    if (deviceWrapper is { IsUsbDevice: true, IsSetBusyLightSupported: true } ) {
                        deviceWrapper.SetBusyLight(busyLightOn);
                    }
                }
            });
        }

        /// <summary>
        /// Skips queueing when the integration service was never created or has already been
        /// disposed.
        /// </summary>
        internal void SetSoftPhoneReady(bool isReady) {
            if (_integrationService == null) {
                return;
            }

            Enqueue( () => SetSoftPhoneReadyAsync(isReady));
        }

        /// <summary>
        /// Compares against the last value sent, so a repeated request for the same readiness never
        /// reaches the SDK. The field is updated before the SDK call, so a call that fails is not
        /// retried on the next identical request.
        /// </summary>
        private async Task SetSoftPhoneReadyAsync(bool isReady) {
            await Task.Run(() => {
                try {
                    var integrationService = _integrationService;
                    if (integrationService == null) {
                        return;
                    }

                    if (_isSoftPhoneReady == isReady) {
                        return;
                    }
                    _isSoftPhoneReady = isReady;

                    Logger.Trace($"Integration service: Set softphone ready: {isReady}");
                    integrationService.SetSoftphoneReady(isReady);
                }
                catch (Exception ex) {
                    Logger.Error(ex, "Yealink integration service");
                }
            });
        }

        #endregion


        #region Overrides of AsyncQueue<Func<Task>>

        /// <summary>
        /// Awaits each queued delegate until it completes before returning.
        /// </summary>
        protected override async Task HandleQueuedObjectAsync(Func<Task> queuedObject) {
            await queuedObject.Invoke();
        }

        #endregion
    }
}
