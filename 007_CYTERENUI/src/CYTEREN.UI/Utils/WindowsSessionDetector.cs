/*
 * Tracks whether the Windows session is usable and whether it is locked. It listens to
 * SystemEvents session switches, session endings and PowerStateDetector power events. Three
 * private flags (computer running, console connected, logged on) start true; each setter ignores
 * unchanged values and otherwise recomputes their AND into WindowsSessionActive. That property,
 * and WindowsSessionLocked separately, publish to their subject only on a real change. Dispose
 * detaches the static event handlers, which otherwise keep the instance referenced.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Microsoft.Win32;

using NLog;

namespace CYTEREN.UI.Utils;

/// <summary>
/// Cares about locking screens, suspending, etc.
/// </summary>
public class WindowsSessionDetector : IDisposable
{
    private readonly Logger _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
    /// <summary>
    /// An unbounded ReplaySubject replays every earlier change, in order, to late subscribers. No
    /// initial value is pushed, so subscribers see nothing until the first change.
    /// </summary>
    private readonly ISubject<bool> _windowsSessionActiveChanged =
        new ReplaySubject<bool>();

    /// <summary>
    /// Is raised as soon as the session becomes active or inactive (suspend, disconnect, logoff).
    /// </summary>
    public IObservable<bool> WindowsSessionActiveChanged =>
        _windowsSessionActiveChanged.AsObservable();

    /// <summary>
    /// Starts true to match the three flags, so the first notification is always a change to false.
    /// </summary>
    private bool _windowsSessionActive = true;

    /// <summary>
    /// True if the computer is running, the console is connected and the user is logged on.
    /// </summary>
    public bool WindowsSessionActive
    {
        get => _windowsSessionActive;
        private set
        {
            // Suppresses duplicates, so two suspend events in a row publish only once.
            if (value == _windowsSessionActive)
            {
                return;
            }

            _windowsSessionActive = value;

            _logger.Info($"Windows session active: {_windowsSessionActive}");

            _windowsSessionActiveChanged.OnNext(value);
        }
    }

    private bool _computerRunning = true;

    private bool ComputerRunning
    {
        get => _computerRunning;
        set
        {
            if (value == _computerRunning)
            {
                return;
            }

            _computerRunning = value;

            _logger.Info($"Computer running: {_computerRunning}");
            SetCombinedWindowsSessionState();
        }
    }

    private bool _consoleConnected = true;

    private bool ConsoleConnected
    {
        get => _consoleConnected;
        set
        {
            if (value == _consoleConnected)
            {
                return;
            }

            _consoleConnected = value;

            _logger.Info($"Windows console connected: {_consoleConnected}");
            SetCombinedWindowsSessionState();
        }
    }

    private bool _windowsLoggedOn = true;

    private bool WindowsLoggedOn
    {
        get => _windowsLoggedOn;
        set
        {
            if (value == _windowsLoggedOn)
            {
                return;
            }

            _windowsLoggedOn = value;

            _logger.Info($"Windows logged on: {_windowsLoggedOn}");
            SetCombinedWindowsSessionState();
        }
    }

    /// <summary>
    /// Example: a suspend publishes false. A remote disconnect during suspend changes a flag but
    /// publishes nothing. A resume still yields false until the console reconnects, and only then
    /// is true published.
    /// </summary>
    private void SetCombinedWindowsSessionState()
    {
        _logger.Trace($"ComputerRunning: {ComputerRunning}; ConsoleConnected: {ConsoleConnected}; WindowsLoggedOn: {WindowsLoggedOn}");

        WindowsSessionActive = ComputerRunning && ConsoleConnected && WindowsLoggedOn;

        _logger.Trace($"--> WindowsSessionActive: {WindowsSessionActive}");
    }

    private readonly ISubject<bool> _windowsSessionLockedChanged =
        new ReplaySubject<bool>();

    /// <summary>
    /// Is raised as soon as the session is locked or unlocked.
    /// </summary>
    public IObservable<bool> WindowsSessionLockedChanged =>
        _windowsSessionLockedChanged.AsObservable();

    /// <summary>
    /// Defaults to unlocked at construction.
    /// </summary>
    private bool _windowsSessionLocked;

    /// <summary>
    /// True if the session is locked.
    /// </summary>
    public bool WindowsSessionLocked
    {
        get => _windowsSessionLocked;
        private set
        {
            if (value == _windowsSessionLocked)
            {
                return;
            }

            _windowsSessionLocked = value;

            _logger.Info($"Windows session locked: {_windowsSessionLocked}");

            _windowsSessionLockedChanged.OnNext(value);
        }
    }

    public WindowsSessionDetector()
    {
        SystemEvents.SessionSwitch += OnSessionSwitch;
        SystemEvents.SessionEnded += OnSessionEnded;

        PowerStateDetector.PowerEvent += OnPowerEvent;
    }

    private bool _disposed;
    /// <summary>
    /// Idempotent. The subjects are left open, so subscribers get no completion signal.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;

        SystemEvents.SessionSwitch -= OnSessionSwitch;
        SystemEvents.SessionEnded -= OnSessionEnded;

        PowerStateDetector.PowerEvent -= OnPowerEvent;
    }

    /// <summary>
    /// Only the two codes below change state; every other power event value is ignored.
    /// </summary>
    private void OnPowerEvent(int powerEvent)
    {
        switch (powerEvent)
        {
            // computer is resuming
            case 7: // resume from suspend
                _logger.Debug("Power resume");
                ComputerRunning = true;
                break;

            case 4: // suspend
                _logger.Debug("Power suspend");
                ComputerRunning = false;
                break;
        }
    }

    /// <summary>
    /// Remote connect and disconnect share the ConsoleConnected flag with the console ones. Lock
    /// and unlock touch only the lock state, never WindowsSessionActive. Unlisted reasons are
    /// ignored.
    /// </summary>
    private void OnSessionSwitch(object sender, SessionSwitchEventArgs eventArgs)
    {
        _logger.Trace($"Reason: {eventArgs.Reason}");

        switch (eventArgs.Reason)
        {
            case SessionSwitchReason.ConsoleConnect:
                _logger.Trace("ConsoleConnect");
                ConsoleConnected = true;
                break;

            case SessionSwitchReason.ConsoleDisconnect:
                _logger.Trace("ConsoleDisconnect");
                ConsoleConnected = false;
                break;

            case SessionSwitchReason.RemoteConnect:
                _logger.Trace("RemoteConnect");
                ConsoleConnected = true;
                break;

            case SessionSwitchReason.RemoteDisconnect:
                _logger.Trace("RemoteDisconnect");
                ConsoleConnected = false;
                break;

            case SessionSwitchReason.SessionLogon:
                _logger.Trace("SessionLogon");
                WindowsLoggedOn = true;
                break;

            case SessionSwitchReason.SessionLogoff:
                _logger.Trace("SessionLogoff");
                WindowsLoggedOn = false;
                break;

            case SessionSwitchReason.SessionLock:
                _logger.Trace("SessionLock");
                WindowsSessionLocked = true;
                break;

            case SessionSwitchReason.SessionUnlock:
                _logger.Trace("SessionUnlock");
                WindowsSessionLocked = false;
                break;
        }
    }

    /// <summary>
    /// Only sets flags to false. The reverse comes from SessionLogon in OnSessionSwitch, and
    /// ComputerRunning is set true again only by a power resume event.
    /// </summary>
    private void OnSessionEnded(object sender, SessionEndedEventArgs eventArgs)
    {
        _logger.Trace($"Reason: {eventArgs.Reason}");

        switch (eventArgs.Reason)
        {
            case SessionEndReasons.Logoff:
                WindowsLoggedOn = false;
                break;

            case SessionEndReasons.SystemShutdown:
                ComputerRunning = false;
                break;
        }
    }
}
