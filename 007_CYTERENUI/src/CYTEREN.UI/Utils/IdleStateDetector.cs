using CYTEREN.Utils;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Threading;

namespace CYTEREN.UI.Utils
{
    /// <summary>
    /// Determines the idle state of the current user session after a configured idle time
    /// </summary>
    public class IdleStateDetector : IDisposable
    {
        private bool _disposed;
        private readonly Timer _timer;
        /// <summary>
        /// A ReplaySubject replays every past value to late subscribers. The constructor's IsIdle =
        /// false emits nothing because the field already holds false.
        /// </summary>
        private readonly ISubject<bool> _isIdleChanged = new ReplaySubject<bool>();
        public IObservable<bool> IsIdleChanged => _isIdleChanged.AsObservable();

        private int _configuredIdleTimeSeconds;
        private uint _configuredIdleMilliseconds;
        private bool _isIdle;

        public bool IsIdle
        {
            get => _isIdle;
            private set
            {
                if (value == _isIdle) return;
                
                _isIdle = value;
                _isIdleChanged.OnNext(value);
            }
        }

        public IdleStateDetector()
        {
            // Created stopped. Polling only starts once IdleTimeSeconds is set above zero.
            _timer = new Timer(OnTimeout, null, Timeout.Infinite, Timeout.Infinite);
            IsIdle = false;
        }

        public void Dispose()
        {
            if (_disposed) return;

            _disposed = true;

            _timer.Change(Timeout.Infinite, Timeout.Infinite);
            _timer.Dispose();
        }

        private void OnTimeout(object? sender)
        {
            // Get idle time since last Windows action such as mouse movement or keypress
            uint idleMilliseconds = GetIdleMilliseconds();
            // idle once the configured idle time of inactivity is exceeded
            bool isIdle = (_configuredIdleMilliseconds != 0) && (idleMilliseconds > _configuredIdleMilliseconds);
            IsIdle = isIdle;
        }

        /// <summary>
        /// Configured idle time of inactivity
        /// </summary>
        public int IdleTimeSeconds
        {
            get => _configuredIdleTimeSeconds;
            set
            {
                if (value == _configuredIdleTimeSeconds) return;
                // Negative values are ignored and keep the previous setting.
                if (value < 0) return;

                _configuredIdleTimeSeconds = value;

                if (_configuredIdleTimeSeconds == 0)
                {
                    _configuredIdleMilliseconds = 0;
                    _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    IsIdle = false;
                }
                else
                {
                    // Example: 300 seconds gives 300000 ms, checked once per second after a
                    // one-second delay.
                    _configuredIdleMilliseconds = (uint)(_configuredIdleTimeSeconds * 1000);
                    // Reset before restarting so a new threshold starts from not idle.
                    IsIdle = false;
                    _timer.Change(1000, 1000);
                }
            }
        }
        
        private static uint GetIdleMilliseconds()
        {
            var lastInputInfo = default(NativeUtils.LastInputInfo);
            lastInputInfo.CbSize = (uint)Marshal.SizeOf(lastInputInfo);
            // The tick count is read before the last input time, so input arriving in between
            // makes DwTime larger. That case and a failed call both return 0, which reads as not
            // idle.
            uint currentTickCount = NativeUtils.GetTickCount();
            
            if (!NativeUtils.GetLastInputInfo(ref lastInputInfo)) return 0;
            if (lastInputInfo.DwTime > currentTickCount) return 0;
            
            // see: https://learn.microsoft.com/de-de/windows/win32/api/winuser/ns-winuser-lastinputinfo
            // Be aware of DWORD overflow, which will occur if the system has been running continuously for 49.7 days.
            return currentTickCount - lastInputInfo.DwTime;
        }
    }
}
