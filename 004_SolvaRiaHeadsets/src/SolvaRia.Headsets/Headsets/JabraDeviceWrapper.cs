/*
 * Wraps one Jabra headset, turning its call-control signals into events on the device service and
 * driving its ringer and hook state from the application. Digit keys pressed while on hook and not
 * ringing are collected into a dial string, which is sent on hook-off or a Dial signal unless it
 * is too old. While off hook, each key is sent at once as DTMF. SetRinger and SetHookState first
 * take the SDK call lock, which is kept while ringing or off hook and released otherwise. On
 * disconnect, a fresh call control is created and wired again through InitCallControl.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using Jabra.NET.Sdk.Core.Types;
using Jabra.NET.Sdk.Modules.CallControl;
using Jabra.NET.Sdk.Modules.CallControl.Signals;
using NLog;
using SolvaRia.Utils.Utils;

namespace SolvaRia.Headsets.Headsets
{
    internal class JabraDeviceWrapper : IDisposable
    {
        private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();
        /// <summary>
        /// Set to null by Dispose, after which the null-checked forwarding paths stop sending
        /// events.
        /// </summary>
        private JabraDeviceServiceWrapper? _deviceService;

        internal string Name { get; } = string.Empty;
        private string DeviceId { get; } = string.Empty;
        /// <summary>
        /// True while this wrapper holds the call lock on the current call control instance.
        /// </summary>
        private bool LockSet { get; set; }
        private ICallControl? _callControl;
        private readonly IDevice _device;
        /// <summary>
        /// Digits pressed while idle. It is cleared after a gap of more than 15 seconds between
        /// keys, once it is sent, or when a key is pressed while ringing.
        /// </summary>
        private string _collectedDialString = string.Empty;
        /// <summary>
        /// DateTime.MinValue whenever no digits are collected.
        /// </summary>
        private DateTime _lastKeyInputTimeStamp = DateTime.MinValue;
        private bool IsRinging { get; set; }
        private bool IsOffHook { get; set; }
        private bool IsDeviceRemoved { get; set; }

        internal JabraDeviceWrapper(JabraDeviceServiceWrapper deviceService, IDevice device, ICallControl callControl)
        {
            _device = device;
            _deviceService = deviceService;
            // Signals are wired before the identifying properties are read, so a failure reading
            // them, which is only logged below, still leaves call handling in place.
            InitCallControl(callControl);

            try
            {
                DeviceId = device.Id.Id;
                Name = device.Name;
                int productId = device.ProductId;
                DeviceType deviceType = device.Type;
                Logger.Trace($"Name: {Name}, Device ID: {DeviceId}, Product ID: {productId}, Device Type: {deviceType}");
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Stores the call control and subscribes to it. It is called again from its own disconnect
        /// handler with a new instance, which has taken no lock yet, so LockSet starts false.
        /// </summary>
        private void InitCallControl(ICallControl callControl)
        {
            _callControl = callControl;
            LockSet = false;

            // Without a service or factory, the call control is stored but no signal is handled.
            if (_deviceService == null) return;
            if (_deviceService.CallControlFactory == null) return;

            // The handler is async inside Subscribe, so its exceptions are caught and logged here
            // rather than surfacing to the observable.
            _callControl.OnDisconnect.Subscribe(async _ =>
            {
                try
                {
                    if (!_deviceService.CallControlFactory.SupportsCallControl(_device)) return;

                    InitCallControl(await _deviceService.CallControlFactory.CreateCallControl(_device));
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            });

            _callControl.DeviceSignals.Subscribe(callControlSignal =>
            {
                switch (callControlSignal.Type)
                {
                    case SignalType.HookSwitch:
                        OnHookButtonPressed(callControlSignal.Value);
                        break;

                    // These signals are received but have no effect.
                    case SignalType.CallEnd:
                    case SignalType.CallStart:
                    case SignalType.Mute:
                    case SignalType.MuteOff:
                    case SignalType.MuteOn:
                    case SignalType.Flash:
                        break;

                    case SignalType.RejectCall:
                        _deviceService.SendHardwareRejectCallEvent();
                        break;

                    case SignalType.LastNumberRedial:
                        _deviceService.SendHardwareRedialEvent();
                        break;

                    case SignalType.Dial:
                        SendDialString();
                        break;

                    case SignalType.Dtmf0:
                    case SignalType.Dtmf1:
                    case SignalType.Dtmf2:
                    case SignalType.Dtmf3:
                    case SignalType.Dtmf4:
                    case SignalType.Dtmf5:
                    case SignalType.Dtmf6:
                    case SignalType.Dtmf7:
                    case SignalType.Dtmf8:
                    case SignalType.Dtmf9:
                        // Only a Value of true, a key press, produces input.
                        if (!callControlSignal.Value) return;
                        // Relies on Dtmf0 to Dtmf9 being consecutive enum values. For example,
                        // Dtmf7 minus Dtmf0 is 7, and 7 plus 48 is 55, the ASCII code for '7'.
                        OnDtmfPadInput((char) (callControlSignal.Type - SignalType.Dtmf0 + 48));
                        break;

                    case SignalType.DtmfAsterisk:
                        if (!callControlSignal.Value) return;
                        OnDtmfPadInput('*');
                        break;

                    case SignalType.DtmfPound:
                        if (!callControlSignal.Value) return;
                        OnDtmfPadInput('#');
                        break;
                }
            });
        }

        /// <summary>
        /// Handles a key in one of three modes: ringing discards the collected digits, off hook
        /// sends the key immediately, and idle appends it to the dial string.
        /// </summary>
        private void OnDtmfPadInput(char dtmfPadInput)
        {
            Logger.Trace($"Input: {dtmfPadInput}");
            if (_deviceService == null) return;

            if (IsRinging)
            {
                ClearDtmfPatInput();
                return;
            }

            if (IsOffHook)
            {
                // Wraps the single key as a one-character DTMF event string; it is not added to
                // the collected string.
                var eventString = string.Empty;
                eventString += dtmfPadInput;
                _deviceService.SendDialDtmfEvent(eventString);
                return;
            }

            var timeStamp = DateTime.Now;

            // Example: a key at t=0 and the next at t=20 gives a gap of 20 seconds, over 15, so
            // the old digits are dropped and the string becomes just the new key.
            if (!string.IsNullOrEmpty(_collectedDialString))
            {
                var diffToLastKeyPress = timeStamp - _lastKeyInputTimeStamp;

                if (diffToLastKeyPress.TotalSeconds > 15)
                {
                    Logger.Trace(
                        $"Clear cached dial string {_collectedDialString}, last received input is too old ({diffToLastKeyPress.TotalSeconds} seconds)");
                    ClearDtmfPatInput();
                }
            }

            _collectedDialString += dtmfPadInput;
            _lastKeyInputTimeStamp = timeStamp;
        }

        private void ClearDtmfPatInput()
        {
            Logger.Trace("");
            _collectedDialString = string.Empty;
            _lastKeyInputTimeStamp = DateTime.MinValue;
        }

        /// <summary>
        /// Does nothing if the state is unchanged or the lock cannot be taken. Turning the ringer
        /// off while on hook also releases the lock.
        /// </summary>
        internal async Task SetRinger(bool ringing)
        {
            try
            {
                if (IsDeviceRemoved) return;
                if (IsRinging == ringing) return;

                if (!await LockAcquire())
                {
                    Logger.Trace("Could not lock device, could not set ringing state, device id " + DeviceId);
                    return;
                }

                // Set only after the lock is held, so a failed attempt leaves IsRinging unchanged
                // and a later call with the same value retries.
                IsRinging = ringing;

                Logger.Info($"{ringing}, device id {DeviceId}");

                _callControl?.Ring(ringing);
                LockReleaseIfUnused();
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// With isButtonInputAcknowledge, the hook state is written back to the device even when
        /// unchanged, echoing the headset's own switch. Otherwise unchanged states return early.
        /// </summary>
        internal async Task SetHookState(bool hookState, bool isButtonInputAcknowledge)
        {
            try
            {
                if (IsDeviceRemoved) return;

                var isStateChanged = hookState != IsOffHook;

                if (isButtonInputAcknowledge)
                {
                    Logger.Info($"Acknowledge JabraHookState --> {hookState}, device id {DeviceId}");
                }
                else if (isStateChanged)
                {
                    Logger.Info($"JabraHookState --> {hookState}, device id {DeviceId}");
                }
                else
                {
                    return;
                }

                if (!await LockAcquire())
                {
                    Logger.Trace("Could not lock device, could not set hook state, device id " + DeviceId);
                    return;
                }

                IsOffHook = hookState;
                _callControl?.OffHook(hookState);
                LockReleaseIfUnused();
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Runs on a thread-pool task that is not awaited, so the signal subscription returns
        /// without waiting for the lock.
        /// </summary>
        private void OnHookButtonPressed(bool hookState)
        {
#pragma warning disable CS4014
            Task.Run(async () =>
#pragma warning restore CS4014
            {
                Logger.Info($"JabraHookState <-- {hookState}, device id {DeviceId}");

                // Computed before SetHookState, because SetHookState sets IsOffHook to hookState
                // and a later comparison would always be false.
                var isNewHookState = hookState != IsOffHook;

                if (isNewHookState)
                {
                    Logger.Info($"JabraHookState changed: {IsOffHook} -> {hookState}, device id {DeviceId}");
                }

                await SetHookState(hookState, true);

                // A repeated press of the current state is only acknowledged to the device; no
                // event is sent to the service.
                if (!isNewHookState) return;

                if (hookState)
                    OnHookOffPressed();
                else
                    OnHookOnPressed();
            });
        }

        /// <summary>
        /// Lifting the hook while ringing answers the call. Otherwise, any collected digits are
        /// dialled.
        /// </summary>
        private void OnHookOffPressed()
        {
            if (IsRinging)
            {
                Logger.Info("SendHardwareHookEvent: HookOff, device id " + DeviceId);
                _deviceService?.SendHardwareHookOffEvent();
                return;
            }

            SendDialString();
        }

        /// <summary>
        /// Uses a 30-second age limit measured from the last key, looser than the 15-second gap
        /// between keys. A last key 25 seconds ago is sent, while one 35 seconds ago is cleared
        /// without sending.
        /// </summary>
        private void SendDialString()
        {
            if (string.IsNullOrEmpty(_collectedDialString)) return;

            var diffToLastKeyPress = DateTime.Now - _lastKeyInputTimeStamp;

            if (diffToLastKeyPress.TotalSeconds > 30)
            {
                Logger.Trace(
                    $"Clear cached dial string {_collectedDialString}, last received input is too old ({diffToLastKeyPress.TotalSeconds} seconds)");
                ClearDtmfPatInput();
                return;
            }

            _deviceService?.SendDialPhoneNumberEvent(_collectedDialString);
            ClearDtmfPatInput();
        }

        /// <summary>
        /// Hanging up while ringing sends nothing.
        /// </summary>
        private void OnHookOnPressed()
        {
            if (IsRinging) return;

            Logger.Info("SendHardwareHookEvent: HookOn, device id " + DeviceId);
            _deviceService?.SendHardwareHookOnEvent();
        }

        /// <summary>
        /// Returns true without an SDK call if the lock is already held. A refused lock or an
        /// exception returns false and leaves LockSet false.
        /// </summary>
        private async Task<bool> LockAcquire()
        {
            try
            {
                if (IsDeviceRemoved) return false;
                if (LockSet) return true;
                if (_callControl == null) return false;

                var res = await _callControl?.TakeCallLock();
                LockSet = res;

                if (!LockSet)
                {
                    Logger.Warn("Could not lock device " + DeviceId);
                    return false;
                }

                Logger.Info("Locked device " + DeviceId);
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Could not lock device " + DeviceId);
                return false;
            }
        }

        private void LockReleaseIfUnused()
        {
            try
            {
                if (IsDeviceRemoved) return;
                if (!LockSet) return;
                // The lock stays held while a call is ringing or off hook.
                if (IsRinging || IsOffHook) return;

                _callControl?.ReleaseCallLock();
                LockSet = false;
                Logger.Info("Unlocked device " + DeviceId);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Could not unlock device " + DeviceId);
            }
        }

        /// <summary>
        /// Releases the lock only if the device is idle, then drops the service reference so the
        /// null-checked paths stop forwarding.
        /// </summary>
        public void Dispose()
        {
            LockReleaseIfUnused();
            _deviceService = null;
        }
    }
}
