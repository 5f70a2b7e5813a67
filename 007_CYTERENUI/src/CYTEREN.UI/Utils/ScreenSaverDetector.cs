/*
 * Polls Windows once a second for whether the screen saver is running and, when it starts, whether
 * it is password protected. Each change is published through an observable that replays past
 * values. The constructor starts the timer, and each tick runs OnTimeout, which updates the
 * running flag first and reads the secure flag only when the saver has just started. Dispose stops
 * the timer and releases it.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using CYTEREN.Utils;

namespace CYTEREN.UI.Utils
{
    /// <summary>
    /// Determines the state of the current user session
    /// </summary>
    public class ScreenSaverDetector : IDisposable
    {
        private bool _disposed;
        private readonly Timer _timer;
        /// <summary>
        /// A ReplaySubject without a buffer size replays every value published so far, so a late
        /// subscriber receives the whole history of changes.
        /// </summary>
        private readonly ISubject<bool> _isScreenSaverRunningChanged = new ReplaySubject<bool>();
        private readonly ISubject<bool> _isScreenSaverSecureChanged = new ReplaySubject<bool>();

        /// <summary>
        /// Both flags start false, and the setters publish only on a change. The initial false is
        /// therefore never published, and subscribers see nothing until the screen saver first
        /// runs.
        /// </summary>
        private bool _isScreenSaverRunning;
        private bool _isScreenSaverSecure;

        public IObservable<bool> IsScreenSaverRunningChanged => _isScreenSaverRunningChanged.AsObservable();
        public bool IsScreenSaverRunning
        {
            get => _isScreenSaverRunning;
            private set
            {
                if (value == _isScreenSaverRunning) return;
                
                _isScreenSaverRunning = value;
                _isScreenSaverRunningChanged.OnNext(value);
            }
        }
        
        public IObservable<bool> IsScreenSaverSecureChanged => _isScreenSaverSecureChanged.AsObservable();
        public bool IsScreenSaverSecure
        {
            get => _isScreenSaverSecure;
            private set
            {
                if (value == _isScreenSaverSecure) return;
                
                _isScreenSaverSecure = value;
                _isScreenSaverSecureChanged.OnNext(value);
            }
        }

        
        public ScreenSaverDetector()
        {
            // A due time of 0 runs the first check at once, then again every 1000 ms on a
            // thread-pool thread.
            _timer = new Timer(OnTimeout, null, 0, 1000);
        }

        
        /// <summary>
        /// The secure flag is refreshed only when the saver goes from not running to running. It
        /// keeps its last value while the saver runs and after it stops.
        /// </summary>
        private void OnTimeout(object? sender)
        {
            bool wasScreensaverRunning = IsScreenSaverRunning;                      // current state
            IsScreenSaverRunning = IsScreensaverRunning();                          // get new state
            if (IsScreenSaverRunning == wasScreensaverRunning) return;              // no change so no need for secure check
            if (!IsScreenSaverRunning) return;                                      // not running so no need for secure check
            IsScreenSaverSecure = IsScreensaverSecure();                            // screen saver just started running, get secure state
        }
        
        public void Dispose()
        {
            if (_disposed) return;

            _disposed = true;

            _timer.Change(Timeout.Infinite, Timeout.Infinite);
            _timer.Dispose();
        }


        private static bool IsScreensaverRunning()
        {
            var runningFlag = false;
            // A failed SystemParametersInfo call counts as not running. The secure query below
            // treats failure the same way, as not secure.
            bool success = NativeUtils.SystemParametersInfo(NativeUtils.Spi_GetScreensaverrunning, 0, ref runningFlag, 0);
            bool isRunning = success && runningFlag;
            return isRunning;
        }

        private static bool IsScreensaverSecure()
        {
            var secureFlag = false;
            bool success = NativeUtils.SystemParametersInfo(NativeUtils.SpiGetscreensavesecure, 0, ref secureFlag, 0);
            bool isSecure = success && secureFlag;
            return isSecure;
        }
    }
}
