/*
 * Brings application windows back to the foreground, tells whether the foreground window belongs
 * to this process, and attaches per-window message hooks that turn window messages into
 * command-line arguments for a caller's handler. AddHwndHook wraps the handler in a hook delegate,
 * stores it keyed by source and handler, and attaches it. RemoveHwndHook looks up that same
 * delegate to detach it, so both calls must pass the same pair. Each hooked message first passes
 * the hit-test guard, then is parsed and handed to the handler.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using NLog;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.Utils;
using CYTEREN.Utils.AppBar;
using CYTEREN.Utils.CommandLine;
using CYTEREN.Utils.Extensions;
using CYTEREN.Utils.Helper;
using WindowState = System.Windows.WindowState;

namespace CYTEREN.UI.Services.Windows;

public class WindowInteropService : IWindowInteropService
{
    private const int WM_NCHITTEST = 0x0084;
    
    private readonly Logger _logger;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// Keeps the exact hook delegate made for each source/handler pair, because RemoveHook needs
    /// that instance; a freshly built lambda would not match the one attached.
    /// </summary>
    private readonly Dictionary<(HwndSource?, Func<CommandLineArgs, bool>), HwndSourceHook> _hooks = new();

    public WindowInteropService(IDialogService? dialogService = null)
    {
        _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
        _dialogService = dialogService.EnsureService<IDialogService>();
    }

    public async Task ReactivateAsync(Window? window)
    {
        _logger.Trace($"ReactiveAsync({window?.Title})");

        // All window calls run through the dispatcher, and a null window still costs the dispatch
        // but does nothing. Showing comes before restoring, and restoring before activation, so a
        // hidden minimized window ends visible, normal and focused.
        await DispatcherUtils.InvokeAsync(() =>
        {
            if (window == null)
            {
                return;
            }

            if (!window.IsVisible)
            {
                window.Show();
            }

            if (window.WindowState == WindowState.Minimized)
            {
                SystemCommands.RestoreWindow(window);
            }

            window.TryActivateWindow();
        });
    }

    public async Task ReactivateMainAsync()
    {
        await ReactivateAsync(_dialogService.MainWindow);
    }

    public bool IsApplicationActivated()
    {
        var foregroundWindow = NativeUtils.GetForegroundWindow();
        if (foregroundWindow == IntPtr.Zero)
        {
            // With no foreground window at all, the application counts as not activated.
            return false;
        }

        NativeUtils.GetWindowThreadProcessId(foregroundWindow, out var activeProcessId);
        // The window counts as ours only when its owning process id equals this process's id.
        bool isActivated = activeProcessId == Environment.ProcessId;

        _logger.Debug($"Application is activated: {isActivated}");

        return isActivated;
    }

    public void AddHwndHook(HwndSource? hWndSource, Func<CommandLineArgs, bool> hWndHandler)
    {
        try
        {
            HwndSourceHook hook = (nint _, int msg, nint _, nint lParam, ref bool handled) =>
                WndProc(msg, lParam, hWndHandler, ref handled);
            // Indexer assignment means that adding the same pair again replaces the stored
            // delegate.
            _hooks[(hWndSource, hWndHandler)] = hook;
            hWndSource?.AddHook(hook);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    public void RemoveHwndHook(HwndSource? hWndSource, Func<CommandLineArgs, bool> hWndHandler)
    {
        try
        {
            if (_hooks.Remove((hWndSource, hWndHandler), out var hook))
            {
                hWndSource?.RemoveHook(hook);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    private nint WndProc(int msg, nint lParam, Func<CommandLineArgs, bool> hWndHandler, ref bool handled)
    {
        PreventMouseWheelCrash(msg, lParam, ref handled);

        // A message already marked handled by the guard is not parsed or passed to the handler.
        if (handled)
        {
            return nint.Zero;
        }

        var commandLineArgs = CommandLineArgsUtils.CreateCommandLineArgs(msg, lParam);
        if (commandLineArgs == null)
        {
            // Messages that yield no arguments are left unhandled for the rest of the hook chain.
            return nint.Zero;
        }

        var result = hWndHandler.Invoke(commandLineArgs);

        if (!result)
        {
            return nint.Zero;
        }

        // The return value is always zero; a true result from the handler only marks the message
        // handled, so WPF stops passing it on.
        handled = true;

        return nint.Zero;
    }

    private void PreventMouseWheelCrash(int msg, nint lParam, ref bool handled)
    {
        if (msg != WM_NCHITTEST)
        {
            return;
        }

        try
        {
            // The hit-test lParam packs screen coordinates, and in a 64-bit process the value can
            // exceed Int32. ToInt32 then throws, and the message is marked handled so it goes no
            // further.
            _ = lParam.ToInt32();
        }
        catch (OverflowException)
        {
            handled = true;
        }
    }
}
