/*
 * Runs the Jabra SDK behind the work queue it inherits: SDK startup and every ringer or hook
 * command are enqueued as delegates that HandleQueuedObjectAsync awaits. Startup subscribes to the
 * SDK's log, device-added and device-removed streams. Each added device that supports call control
 * is wrapped and kept in _knownDevices under its id. Ringer and hook commands fan out to every
 * known device, while the Send methods raise this class's events so HeadsetWrapper sees button
 * presses. Commands issued before startup has set _jabraApi are dropped rather than queued.
 */
using NLog;
using Jabra.NET.Sdk.Core;
using Jabra.NET.Sdk.Core.Types;
using Jabra.NET.Sdk.Modules.CallControl;
using SolvaRia.Utils.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Config = Jabra.NET.Sdk.Core.Config;

namespace SolvaRia.Headsets.Headsets
{
    internal class JabraDeviceServiceWrapper : AsyncQueue<Func<Task>>
    {
        private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

        private IApi _jabraApi;
        private const string PartnerKey = "YOUR-JABRA-PARTNER-KEY";

        internal event EventHandler HookOffPressed;
        internal event EventHandler HookOnPressed;
        internal event EventHandler RedialPressed;
        internal event EventHandler RejectCallPressed;
        /// <summary>
        /// The number and DTMF events reuse the delegate type declared on PolyHeadsetWrapper, which
        /// takes the digit string.
        /// </summary>
        internal event PolyHeadsetWrapper.PolyHeadsetDialPhoneNumberHandler DialPhoneNumber;
        internal event PolyHeadsetWrapper.PolyHeadsetDialPhoneNumberHandler DialDtmf;

        internal CallControlFactory CallControlFactory { get; private set; }
        /// <summary>
        /// Recomputed from _knownDevices on each add and remove. HeadsetWrapper reads it to skip
        /// state pushes when no device is present.
        /// </summary>
        internal bool AnyDeviceConnected { get; private set; }
        /// <summary>
        /// Keyed by the SDK device id string. It is a concurrent dictionary because device-added
        /// work runs on thread-pool tasks while commands iterate its values.
        /// </summary>
        private readonly ConcurrentDictionary<string, JabraDeviceWrapper> _knownDevices = new();

        internal JabraDeviceServiceWrapper(string applicationName)
        {
            // Starts the queue, then enqueues SDK startup as its first item.
            BeginQueueing();
            Enqueue(() =>
            {
                return InitializeAsync(applicationName);
            });
        }

        private async Task InitializeAsync(string applicationName)
        {
            try
            {
                await Task.Run(() =>
                {
                    try
                    {
                        // Spaces in the application name become hyphens for the second Config
                        // argument, so "My Phone" gives "My-Phone"; the unchanged name goes in the
                        // third.
                        _jabraApi = Init.InitSdk(new Config(PartnerKey, applicationName.Replace(" ", "-"), applicationName));
                        // CallControlFactory stays null until this line succeeds, which makes
                        // OnDeviceAdded ignore devices that arrive earlier.
                        CallControlFactory = new CallControlFactory(_jabraApi);
                        Logger.Info($"Jabra SDK {_jabraApi.GetSdkVersion()}");

                        _jabraApi.LogEvents.Subscribe(JabraLog);
                        // Each added device is handled on its own thread-pool task, so the awaited
                        // call-control creation does not hold up the SDK stream. OnDeviceAdded
                        // catches its own errors.
                        _jabraApi.DeviceAdded.Subscribe(device => { Task.Run(async () => await OnDeviceAdded(device)); });
                        _jabraApi.DeviceRemoved.Subscribe(OnDeviceRemoved);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                });
            }
            catch (FileNotFoundException)
            {
                Logger.Info("Jabra SDK not installed, Jabra headsets not supported");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Maps the four SDK levels onto NLog levels and drops any other level and any empty
        /// message. Failures while logging are swallowed.
        /// </summary>
        private static void JabraLog(LogEvent logEvent)
        {
            try
            {
                string message = logEvent.Message;

                NLog.LogLevel logLevel;

                switch (logEvent.Level)
                {
                    case Jabra.NET.Sdk.Core.Types.LogLevel.Error:
                        logLevel = NLog.LogLevel.Error;
                        break;
                    case Jabra.NET.Sdk.Core.Types.LogLevel.Warning:
                        logLevel = NLog.LogLevel.Warn;
                        break;
                    case Jabra.NET.Sdk.Core.Types.LogLevel.Information:
                        logLevel = NLog.LogLevel.Info;
                        break;
                    case Jabra.NET.Sdk.Core.Types.LogLevel.Debug:
                        logLevel = NLog.LogLevel.Debug;
                        break;
                    default:
                        return;
                }

                if (string.IsNullOrEmpty(message))
                    return;

                Logger.Log(logLevel, "Jabra SDK: " + message);
            }
            catch (Exception)
            {
            }
        }

        private async Task OnDeviceAdded(IDevice device)
        {
            try
            {
                if (device == null)
                    return;

                var id = device.Id.Id;
                try
                {
                    Logger.Info($"DeviceId: {id}, Name: {device.Name ?? string.Empty}, Product ID: {device.ProductId}, Serial: {device.SerialNumber ?? string.Empty}");
                }
                catch (Exception)
                {
                    Logger.Trace($"Key: {id}");
                }

                // Skips ids that are already known, devices that arrive before the factory exists,
                // and devices without call control support.
                if (_knownDevices.ContainsKey(id))
                    return;
                if (CallControlFactory == null)
                    return;

                if (!CallControlFactory.SupportsCallControl(device))
                    return;

                var callControl = await CallControlFactory.CreateCallControl(device);
                // The wrapper receives this service alongside the device and its call control
                // object.
                _knownDevices.TryAdd(id, new JabraDeviceWrapper(this, device, callControl));

                AnyDeviceConnected = !_knownDevices.IsEmpty;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void OnDeviceRemoved(IDevice device)
        {
            try
            {
                var id = device.Id.Id;
                try
                {
                    Logger.Info($"DeviceId: {id}, Name: {device.Name ?? string.Empty}, Product ID: {device.ProductId}, Serial: {device.SerialNumber ?? string.Empty}");
                }
                catch (Exception)
                {
                    Logger.Trace($"Key: {id}");
                }

                // Unknown ids are ignored. AnyDeviceConnected turns false once the last device is
                // removed.
                if (!_knownDevices.ContainsKey(id))
                    return;
                _knownDevices.TryRemove(id, out _);

                AnyDeviceConnected = _knownDevices.Count != 0;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// The Send methods raise the matching events for HeadsetWrapper, which maps hook off to
        /// answer, hook on to end, reject to reject and redial to redial.
        /// </summary>
        internal void SendHardwareHookOffEvent()
        {
            HookOffPressed?.Invoke(this, EventArgs.Empty);
        }

        internal void SendHardwareHookOnEvent()
        {
            HookOnPressed?.Invoke(this, EventArgs.Empty);
        }

        internal void SendHardwareRedialEvent()
        {
            RedialPressed?.Invoke(this, EventArgs.Empty);
        }

        internal void SendHardwareRejectCallEvent()
        {
            RejectCallPressed?.Invoke(this, EventArgs.Empty);
        }

        internal void SendDialDtmfEvent(string dtmfString)
        {
            DialDtmf?.Invoke(dtmfString);
        }

        internal void SendDialPhoneNumberEvent(string phoneNumber)
        {
            DialPhoneNumber?.Invoke(phoneNumber);
        }

        /// <summary>
        /// Returns without queueing while the SDK is not initialized, so commands sent during
        /// startup or after a failed start are dropped.
        /// </summary>
        internal void SetRinger(bool ringing)
        {
            if (_jabraApi == null)
                return;

            Enqueue(() =>
            {
                return SetRingerAsync(ringing);
            });
        }

        /// <summary>
        /// Awaits each device in turn. ConcurrentDictionary.Values is a snapshot, so a device added
        /// mid-loop waits for the next command.
        /// </summary>
        private async Task SetRingerAsync(bool ringing)
        {
            await Task.Run(async () =>
            {
                foreach (var device in _knownDevices.Values)
                    await device.SetRinger(ringing);
            });
        }

        internal void SetHookState(bool hookState)
        {
            if (_jabraApi == null)
                return;

            Enqueue(() =>
            {
                return SetHookStateAsync(hookState);
            });
        }

        /// <summary>
        /// Same pattern as the ringer. The second argument is always false here.
        /// </summary>
        private async Task SetHookStateAsync(bool hookState)
        {
            await Task.Run(async () =>
            {
                foreach (var device in _knownDevices.Values)
                    await device.SetHookState(hookState, false);
            });
        }

        /// <summary>
        /// The manufacturer is fixed text, and the product name comes from each device wrapper.
        /// </summary>
        internal IEnumerable<ConnectedHeadset> GetConnectedHeadsets()
        {
            var result = new List<ConnectedHeadset>();
            foreach (var jabraDevice in _knownDevices.Values)
            {
                result.Add(new ConnectedHeadset
                {
                    ManufacturerName = "Jabra",
                    ProductName = jabraDevice.Name
                });
            }
            return result;
        }

        /// <summary>
        /// Each queued item is a delegate that produces the actual work, so awaiting it here runs
        /// that work.
        /// </summary>
        protected override async Task HandleQueuedObjectAsync(Func<Task> queuedObject)
        {
            await queuedObject();
        }

        /// <summary>
        /// Device wrappers are disposed before the base queue.
        /// </summary>
        public override void Dispose()
        {
            foreach (var device in _knownDevices.Values)
                device.Dispose();
            base.Dispose();
        }
    }
}
