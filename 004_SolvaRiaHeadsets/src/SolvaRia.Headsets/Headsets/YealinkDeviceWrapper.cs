/*
 * Wraps one Yealink SDK device. The constructor moves a device with an invalid HID working state
 * to the Yealink mode, then reads the id, name, product id and capability flags that the service
 * wrapper filters on. Button input from the service wrapper's queue arrives in OnButtonInput,
 * which turns hook, end, redial and keypad presses into calls back to that service. Keypad digits
 * are collected into a dial string while idle and sent as a number on hook-off, or sent one at a
 * time as DTMF during a call. SetRinger, SetHookState and SetBusyLight push the softphone's state
 * to the device.
 */
using NLog;
using SolvaRia.Utils.Utils;
using YealinkUsbSDK;

// ReSharper disable InconsistentNaming

namespace SolvaRia.Headsets.Headsets {

    /// <summary>
    /// Yealink device wrapper
    /// </summary>
    internal class YealinkDeviceWrapper {
        private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();
        /// <summary>
        /// Back reference used to raise events. The service wrapper holds this object in its device
        /// dictionary.
        /// </summary>
        private readonly YealinkDeviceServiceWrapper _deviceService;
        private readonly IDevice _device;
        private readonly int _productId;
        /// <summary>
        /// Read once at construction. SetBusyLight checks this field rather than
        /// IsSetBusyLightSupported, although both are read from the same SDK call.
        /// </summary>
        private readonly bool _supportsSetBusyLight;

        /// <summary>
        /// Digits typed while idle, waiting for a hook-off to dial them. Cleared by ringing, the
        /// clear key, a gap of over 15 seconds between digits, or a dial attempt.
        /// </summary>
        private string _collectedDialString = string.Empty;
        /// <summary>
        /// MinValue marks that no input is pending.
        /// </summary>
        private DateTime _lastKeyInputTimeStamp = DateTime.MinValue;
        /// <summary>
        /// Last name and number pushed to the device. SetRinger and SetHookState share them to
        /// detect requests that change nothing.
        /// </summary>
        private string _talkingNumber = string.Empty;
        private string _talkingName = string.Empty;
        /// <summary>
        /// Set only by software hook-state changes in SetHookState. It decides whether a keypad
        /// digit is sent as DTMF.
        /// </summary>
        private bool _isInCall;

        internal int DeviceId { get; }
        internal string Name { get; } = string.Empty;
        internal bool IsRinging { get; private set; }
        internal bool IsOffHook { get; private set; }
        internal bool IsBusyLightOn { get; private set; }
        internal bool IsHookStateSupported { get; private set; }
        internal bool IsSetBusyLightSupported { get; private set; }
        internal bool IsSetRingerSupported { get; private set; }
        internal bool IsDeviceRemoved { get; private set; }
        internal bool IsUsbDevice { get; private set; }

        /// <summary>
        /// Every SDK failure is caught and logged, so construction always completes. If reading the
        /// name fails, Name stays empty and IsValid rejects the wrapper. If reading capabilities
        /// fails, those flags stay false and the service skips this device for ringer, hook and
        /// busy-light updates.
        /// </summary>
        internal YealinkDeviceWrapper(IDevice device, YealinkDeviceServiceWrapper deviceService) {
            _device = device;
            _deviceService = deviceService;

            try {
                // The library might be inconsistent, so work around it

                if (!((ICallControl)device).IsYlHidStdHidSupported()) {
                    Logger.Trace(device.Name + " YlHidStdHidSupported not supported");
                }
                else {
                    var hidState = ((ICallControl)device).GetHidWorkingState();
                    Logger.Trace($"{device.Name} HidWorkingState: {hidState}");

                    // Std and Yealink states are kept. Invalid or any other state is switched to
                    // Yealink.
                    switch (hidState) {
                        case HidStateDef.Std:
                        case HidStateDef.Yealink:
                            break;
                        case HidStateDef.Invalid:
                        default:
                            Logger.Trace("Set device " + device.Name + " to use Yealink HID working state");
                            ((ICallControl)device).SetHidWorkingState(HidStateDef.Yealink);
                            break;
                    }
                }
            }
            catch (Exception ex) {
                Logger.Error(ex);
            }

            try {
                DeviceId = device.DeviceId;
                Name = device.Name;
                _productId = device.ProductId;

                Logger.Info($"Name: {Name}, Device ID: {DeviceId}, Product ID: {_productId}");

                try {
                    _supportsSetBusyLight = _device.IsBusylightSupported();
                    IsHookStateSupported = ((ICallControl)_device).IsOffHookSupported();
                    IsSetRingerSupported = ((ICallControl)_device).IsRingSupported();
                    IsUsbDevice = _device.DeviceConnectionType == DeviceConnectionType.UsbDevice;
                    IsSetBusyLightSupported = _device.IsBusylightSupported();
                    IsOffHook = false;
                    IsRinging = false;

                    Logger.Trace($"IsHookStateSupported: {IsHookStateSupported}");
                    Logger.Trace($"IsSetRingerSupported: {IsSetRingerSupported}");
                    Logger.Trace($"IsSetBusylightSupported: {IsSetBusyLightSupported}");
                    Logger.Trace($"IsDongleDevice: {_device.IsDongleDevice}");
                    Logger.Trace($"DeviceConnectionType: {_device.DeviceConnectionType}");
                    Logger.Trace($"IsUsbDevice: {IsUsbDevice}");

                    var pairedList = ((IBluetooth)_device).GetPairedList();
                    foreach (var bluetoothDevice in pairedList) {
                        Logger.Trace($"Paired with: {bluetoothDevice.Name}, {bluetoothDevice.IsConnected}");
                    }
                }
                catch (Exception ex) {
                    Logger.Error(ex, "Get supported parameters");
                }
            }
            catch (Exception ex) {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Example: Name "A" with product id 0 fails. Any non-empty name with a non-zero product id
        /// passes.
        /// </summary>
        internal bool IsValid() {
            if (string.IsNullOrEmpty(Name)) {
                return false;
            }

            return _productId != 0;
        }

        /// <summary>
        /// Hook, End and Redial act on every event value. Keypad keys act only when Value is true,
        /// so a key release is ignored. Buttons not listed here are ignored.
        /// </summary>
        internal void OnButtonInput(TranslatedButtonInputEventArgs eventArgs) {
            switch (eventArgs.ButtonId) {
                case HidInputDef.PhoneHook:
                    OnHookButtonPressed(eventArgs.Value);
                    break;

                case HidInputDef.End:
                    _deviceService.SendHardwareRejectCallEvent();
                    break;

                case HidInputDef.Flash:
                    Logger.Debug("Ignore flash button pressed");
                    break;

                case HidInputDef.Key0:
                case HidInputDef.Key1:
                case HidInputDef.Key2:
                case HidInputDef.Key3:
                case HidInputDef.Key4:
                case HidInputDef.Key5:
                case HidInputDef.Key6:
                case HidInputDef.Key7:
                case HidInputDef.Key8:
                case HidInputDef.Key9:
                    if (!eventArgs.Value) {
                        return;
                    }
                    // The key's offset from Key0 is added to 48, the character code of '0', to get
                    // the digit. For example, an offset of 7 gives '7'.
                    OnDtmfPadInput((char)(eventArgs.ButtonId - HidInputDef.Key0 + 48));
                    break;

                case HidInputDef.PhoneStar:
                    if (!eventArgs.Value) {
                        return;
                    }
                    OnDtmfPadInput('*');
                    break;
                case HidInputDef.PhonePound:
                    if (!eventArgs.Value) {
                        return;
                    }
                    OnDtmfPadInput('#');
                    break;
                case HidInputDef.PhoneClear:
                    OnDtmfPadClearInput();
                    break;

                case HidInputDef.Redial:
                    _deviceService.SendHardwareRedialEvent();
                    break;
            }
        }

        /// <summary>
        /// While ringing, the digit is discarded and the buffer is reset. During a call, each digit
        /// is sent on its own as DTMF. Otherwise the digit is appended, after first clearing a
        /// buffer whose last digit is more than 15 seconds old. Example: "12" is typed, then "3"
        /// follows 20 seconds later, which leaves "3".
        /// </summary>
        private void OnDtmfPadInput(char dtmfPadInput) {
            Logger.Trace($"Input: {dtmfPadInput}");
            if (IsRinging) {
                _collectedDialString = string.Empty;
                _lastKeyInputTimeStamp = DateTime.MinValue;
                return;
            }

            if (_isInCall) {
                string dtmfString = string.Empty;
                dtmfString += dtmfPadInput.ToString();

                _deviceService.SendDialDtmfEvent(dtmfString);
                return;
            }

            var timeStamp = DateTime.Now;
            if (!string.IsNullOrEmpty(_collectedDialString)) {
                var timeSpan = timeStamp - _lastKeyInputTimeStamp;
                if (timeSpan.TotalSeconds > 15) {
                    Logger.Trace($"Clear cached dialstring {_collectedDialString}, last received input is too old ({timeSpan.TotalSeconds} seconds)");
                    _collectedDialString = string.Empty;
                }
            }
            _collectedDialString += dtmfPadInput.ToString();
            _lastKeyInputTimeStamp = timeStamp;
        }

        private void OnDtmfPadClearInput() {
            Logger.Trace("");
            _collectedDialString = string.Empty;
            _lastKeyInputTimeStamp = DateTime.MinValue;
        }

        /// <summary>
        /// Returns early when ringing, name and number are all unchanged. Any change stores the new
        /// name and number and resends SetRing, even if ringing itself did not change. The contact
        /// is shown only when ringing starts with a name or a number.
        /// </summary>
        internal void SetRinger(bool ringing, string number, string name) {
            try {
                if (IsDeviceRemoved) {
                    return;
                }

                if ((IsRinging == ringing) &&
                    !(_talkingName != name) &&
                    !(_talkingNumber != number)) {
                    return;
                }
                _talkingName = name;
                _talkingNumber = number;

                IsRinging = ringing;
                Logger.Info($"{ringing}, device id {DeviceId}");
                ((ICallControl)_device).SetRing(ringing);

                if (!ringing) {
                    return;
                }

                if (String.IsNullOrEmpty(name) && String.IsNullOrEmpty(number)) {
                    return;
                }
                _device.SetCurrentTalkContact(new ContactInfo() {
                    Name = name,
                    Number = number
                });
            }
            catch (Exception ex) {
                // ignored
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// A true isButtonInputAcknowledge forces a write even when nothing changed. Otherwise an
        /// unchanged hook state, name and number return early. _isInCall follows only real,
        /// non-acknowledge state changes. Example: already off-hook, same name and number,
        /// acknowledge false, so nothing is sent.
        /// </summary>
        internal void SetHookState(bool hookState, bool isButtonInputAcknowledge, string number, string name) {
            try {
                if (IsDeviceRemoved) {
                    return;
                }

                bool isStateChanged = (hookState != IsOffHook);
                if (isButtonInputAcknowledge) {
                    Logger.Info($"Acknowledge YealinkHookState --> {hookState}, device id {DeviceId}");
                }
                else if (isStateChanged) {
                    Logger.Info($"YealinkHookState --> {hookState}, device id {DeviceId}");
                    _isInCall = hookState;
                }

                if (!isButtonInputAcknowledge && 
                    !isStateChanged &&
                    !(_talkingName != name) &&
                    !(_talkingNumber != number)) {
                    return;
                }
                _talkingName = name;
                _talkingNumber = number;

                IsOffHook = hookState;
                ((ICallControl)_device).SetOffHook(hookState);

                if (!hookState) {
                    return;
                }

                if (String.IsNullOrEmpty(name) && String.IsNullOrEmpty(number)) {
                    return;
                }
                _device.SetCurrentTalkContact(new ContactInfo() {
                    Name = name,
                    Number = number
                });
            }
            catch (Exception ex) {
                // ignored
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Repeated reports of the current hook state are ignored. IsOffHook is compared but not
        /// changed here. It changes only through SetHookState.
        /// </summary>
        private void OnHookButtonPressed(bool hookState) {
            Logger.Info($"YealinkHookState <-- {hookState}, device id {DeviceId}");
            bool stateChanged = hookState != IsOffHook;
            if (stateChanged) {
                Logger.Info($"YealinkHookState changed: {IsOffHook} -> {hookState}, device id {DeviceId}");
            }

            if (!stateChanged) {
                return;
            }

            if (hookState) {
                OnHookOffPressed();
            }
            else {
                OnHookOnPressed();
            }
        }

        /// <summary>
        /// While ringing, hook-off raises the hook-off event. While idle, a pending dial string
        /// whose last digit is under 30 seconds old is sent as a number and cleared, and an older
        /// one is discarded. With no pending string, nothing is sent.
        /// </summary>
        private void OnHookOffPressed() {
            if (IsRinging) {
                Logger.Info($"SendHardwareHookEvent: HookOff, device id {DeviceId}");
                _deviceService.SendHardwareHookOffEvent();
                return;
            }

            if (string.IsNullOrEmpty(_collectedDialString)) {
                return;
            }

            var timeSpan = DateTime.Now - _lastKeyInputTimeStamp;
            if (timeSpan.TotalSeconds > 30) {
                Logger.Trace($"Clear cached dial string {_collectedDialString}, last received input is too old ({timeSpan.TotalSeconds} seconds)");
                _collectedDialString = string.Empty;
                return;
            }

            _deviceService.SendDialPhoneNumberEvent(_collectedDialString);
            _collectedDialString = string.Empty;
        }

        /// <summary>
        /// Hook-on is ignored while ringing. Otherwise the hook-on event is raised.
        /// </summary>
        private void OnHookOnPressed() {
            if (IsRinging) {
                return;
            }

            Logger.Info($"SendHardwareHookEvent: HookOn, device id {DeviceId}");
            _deviceService.SendHardwareHookOnEvent();
        }

        /// <summary>
        /// Records the requested state before the SDK call. On maps to the white busy-light setting
        /// and off maps to Off.
        /// </summary>
        internal void SetBusyLight(bool newBusyLightState) {
            try {
                if (!_supportsSetBusyLight) {
                    return;
                }

                if (IsDeviceRemoved) {
                    return;
                }

                Logger.Trace($"Set busylight state: {newBusyLightState}, device id {DeviceId}");
                IsBusyLightOn = newBusyLightState;
                _device.SetBusylightStatus(newBusyLightState ? UsbBusylight.OnWhite : UsbBusylight.Off);
            }
            catch (Exception ex) {
                // ignored
                Logger.Error(ex);
            }
        }
    }
}
