/*
 * Passes Windows suspend and resume notifications to subscribers through the static PowerEvent.
 * The static constructor checks for Parallels Desktop and then registers a native callback on a
 * thread-pool task. The callback logs the known event types and forwards every raw type to
 * subscribers. On Parallels a timer watchdog also runs. When its ticks arrive more than thirty
 * seconds apart, it raises an emulated suspend followed by a resume.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using CYTEREN.Utils;
using SolvaRia.Utils.Utils;

namespace CYTEREN.UI.Utils
{
    // https://learn.microsoft.com/de-de/windows/win32/power/power-management-events
    public static class PowerStateDetector
    {
        private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();
        /// <summary>
        /// Receives the registration handle through the ref argument of the native subscribe call.
        /// </summary>
        private static IntPtr _registrationHandle = IntPtr.Zero;

        /// <summary>
        /// Kept in a static field so the subscribe parameters, including the callback delegate,
        /// stay referenced while native code may still call back.
        /// </summary>
        private static NativeUtils.DeviceNotifySubscribeParameters _recipient;

        public static event PowerEventCallback? PowerEvent;

        #region Freeze watch dog

        private static Timer? _freezeWatchdog;
        /// <summary>
        /// Time of the previous watchdog tick. Each tick measures the gap from it and then
        /// overwrites it.
        /// </summary>
        private static DateTime _lastHeartbeatUtc = DateTime.UtcNow;
        private static readonly bool IsRunningOnParallelsDesktop = false;

        /// <summary>
        /// Ticks come every 10 seconds, and a gap of more than 30 seconds, three periods, counts as
        /// a freeze.
        /// </summary>
        private static readonly TimeSpan WatchdogPeriod = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan FreezeGapThreshold = TimeSpan.FromSeconds(30);

        #endregion

        /// <summary>
        /// Runs on first use of the type, such as the first subscription to PowerEvent.
        /// Registration then finishes later on a thread-pool thread, so events can start only after
        /// that.
        /// </summary>
        static PowerStateDetector()
        {
            IsRunningOnParallelsDesktop = NativeUtils.IsRunningOnParallels();

            // make registration async to avoid crashes in the parent process
            Task.Run(RegisterPowerNotifications);
        }

        private static void RegisterPowerNotifications()
        {
            // could not find power state notifications on Parallels
            // The power state events will never be observed - we need to fallback to a freeze detection watchdog
            if (IsRunningOnParallelsDesktop)
            {
                Logger.Debug("Running on Parallels virtualization without power state events - use watchdog");
                // The heartbeat is reset right before the timer starts, so the first tick measures
                // from here and not from type initialisation. The ??= keeps a single timer.
                _lastHeartbeatUtc = DateTime.UtcNow;
                _freezeWatchdog ??= new Timer(_ => FreezeWatchdogTick(), null, WatchdogPeriod, WatchdogPeriod);
            }

            // Native registration still runs on Parallels, so there both the system callback and
            // the watchdog can raise events.
            _recipient = new NativeUtils.DeviceNotifySubscribeParameters
            {
                Callback = DeviceNotifyCallback,
                Context = IntPtr.Zero
            };

            // Windows 10 and later support DEVICE_NOTIFY_CALLBACK 
            var result = NativeUtils.PowerRegisterSuspendResumeNotification(NativeUtils.DEVICE_NOTIFY_CALLBACK,
                ref _recipient, ref _registrationHandle);

            // Zero means success. Otherwise the last Win32 error is logged and no system events
            // arrive.
            if (result == 0)
            {
                Logger.Trace("Registered power state notifications");
            }
            else
            {
                Logger.Error($"Registering power status notifications failed with error {Marshal.GetLastWin32Error()}");
            }
        }

        private static void UnRegisterPowerNotifications()
        {
            if (_registrationHandle.Equals(IntPtr.Zero))
            {
                return;
            }

            try
            {
                _freezeWatchdog?.Dispose();
                _freezeWatchdog = null;
                
                var result = NativeUtils.PowerUnregisterSuspendResumeNotification(ref _registrationHandle);
                
                if (result == 0)
                {
                    Logger.Trace("Unregistered power state notifications");
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                _registrationHandle = IntPtr.Zero;
            }

            Logger.Error($"Unregistering power status notifications failed with error {Marshal.GetLastWin32Error()}");
        }

        /// <summary>
        /// Every type the system sends is forwarded, including types not listed in the switch; the
        /// switch only logs the known ones by name.
        /// </summary>
        private static int DeviceNotifyCallback(nint context, int type, nint setting)
        {
            switch (type)
            {
                case NativeUtils.PBT_APMPOWERSTATUSCHANGE:
                    Logger.Debug("PBT_APMPOWERSTATUSCHANGE");
                    break;
                case NativeUtils.PBT_APMRESUMEAUTOMATIC:
                    Logger.Debug("PBT_APMRESUMEAUTOMATIC");
                    break;
                case NativeUtils.PBT_APMRESUMESUSPEND:
                    Logger.Debug("PBT_APMRESUMESUSPEND");
                    break;
                case NativeUtils.PBT_APMSUSPEND:
                    Logger.Debug("PBT_APMSUSPEND");
                    break;
                case NativeUtils.PBT_POWERSETTINGCHANGE:
                    Logger.Debug("PBT_POWERSETTINGCHANGE");
                    break;
            }

            // Subscriber exceptions are caught and logged here, so they do not propagate back into
            // the native caller.
            try
            {
                PowerEvent?.Invoke(type);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            // Returns 0 whatever the event type or the subscribers' outcome.
            return 0;
        }


        // Emulates suspend/resume after a detected system freeze.
        // Some guest systems (e.g Parallels Desktop) do not detect suspend or resume properly.
        private static void FreezeWatchdogTick()
        {
            // The heartbeat is updated before the threshold check, so one freeze is reported once.
            // For example, ticks at 0 s and then 45 s give a 45 s gap, which is over 30 s; the
            // next tick measures from the 45 s mark.
            var now = DateTime.UtcNow;
            var gap = now - _lastHeartbeatUtc;
            _lastHeartbeatUtc = now;

            if (gap <= FreezeGapThreshold)
            {
                return;
            }

            // Execution paused under a debugger also produces long gaps, and these are not
            // reported.
            if (Debugger.IsAttached)
            {
                // ignore while debugger is attached
                return;
            }

            Logger.Debug($"Detected freeze gap of {gap} -> emulate suspend and resume");

            // let the listeners know that we have suspended
            PowerEvent?.Invoke(NativeUtils.PBT_APMSUSPEND);

            // Blocks the timer's thread-pool thread for five seconds between the emulated suspend
            // and resume. Subscribers run synchronously on that same thread.
            Task.Delay(5000).Wait();

            // let the listeners know that we have resumed
            PowerEvent?.Invoke(NativeUtils.PBT_APMRESUMESUSPEND);
        }

        /// <summary>
        /// Receives the raw PBT event type, either from the system callback or emulated by the
        /// watchdog.
        /// </summary>
        public delegate void PowerEventCallback(int pbtEvent);
    }
}
