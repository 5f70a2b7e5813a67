// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using NLog;
using SolvaRia.Utils.Utils;
using CYTEREN.Utils.Helper;

namespace CYTEREN.Utils.AppBar;

/// <summary>
/// Its value goes into the Edge field of every app bar message.
/// </summary>
public enum AppBarEdge
{
    Top = 1
}

/// <summary>
/// Docks one window as an application desktop toolbar (Win32 app bar) to an edge of its monitor: Windows keeps the
/// other windows out of the strip it takes, as it does for the task bar.
/// </summary>
public static class AppBarHelper
{
    private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    private const int AbmNew = 0;
    private const int AbmRemove = 1;
    private const int AbmQueryPos = 2;
    private const int AbmSetPos = 3;
    /// <summary>
    /// Notification code in wParam of the callback message when the system asks app bars to recheck
    /// their position.
    /// </summary>
    private const int AbnPosChanged = 1;

    /// <summary>
    /// One app bar at a time: Register, Unregister, SetPosition and the hook all share these
    /// statics.
    /// </summary>
    private static Window _window;
    private static HwndSource _source;
    private static AppBarEdge _edge;
    private static int _callbackMessage;

    public static void Register(Window window, AppBarEdge edge)
    {
        // A second Register first removes the earlier bar and hook before the statics are
        // overwritten.
        Unregister();

        try
        {
            _window = window;
            _edge = edge;
            // EnsureHandle creates the Win32 window even before it is shown, so the messages below
            // have a handle.
            _source = HwndSource.FromHwnd(new WindowInteropHelper(window).EnsureHandle());
            // The same name yields the same message id in every process; the shell sends position
            // notifications with it.
            _callbackMessage = RegisterWindowMessage("CYTEREN.AppBarMessage");
            var data = NewData();
            data.CallbackMessage = _callbackMessage;
            SHAppBarMessage(AbmNew, ref data);
            _source?.AddHook(WndProc);
            SetPosition();
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
        }
    }

    public static void Unregister()
    {
        if (_window == null)
        {
            return;
        }

        try
        {
            // The finally clears the window even when removal throws, so the next Register starts
            // fresh.
            _source?.RemoveHook(WndProc);
            var data = NewData();
            SHAppBarMessage(AbmRemove, ref data);
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
        }
        finally
        {
            _window = null;
            _source = null;
        }
    }

    private static AppBarData NewData()
    {
        // NewData reads _window, so it only works between Register and the clearing in Unregister.
        return new AppBarData
        {
            Size = Marshal.SizeOf<AppBarData>(),
            WindowHandle = new WindowInteropHelper(_window).Handle,
            Edge = (int)_edge
        };
    }

    private static void SetPosition()
    {
        var screen = ScreenHelper.FromWindow(_window);
        // WPF units are 1/96 inch; at 144 dpi the scale is 1.5, so a window 40 units high asks for
        // 60 pixels.
        var scale = screen.Dpi / 96d;
        var data = NewData();
        data.Rect = new ScreenHelper.NativeRect
        {
            Left = (int)screen.Bounds.Left,
            Right = (int)screen.Bounds.Right,
            Top = (int)screen.Bounds.Top,
            Bottom = (int)screen.Bounds.Top + (int)Math.Round(_window.ActualHeight * scale)
        };
        // ABM_QUERYPOS may move the proposed rect clear of other app bars; only the bottom is then
        // recomputed, keeping the window's height below the adjusted top.
        SHAppBarMessage(AbmQueryPos, ref data);
        data.Rect.Bottom = data.Rect.Top + (int)Math.Round(_window.ActualHeight * scale);
        // ABM_SETPOS reserves the final rect; the window is then placed from what the system
        // returned.
        SHAppBarMessage(AbmSetPos, ref data);

        // Back to WPF units: a left edge of 1920 pixels at scale 1.5 becomes 1280.
        _window.Left = data.Rect.Left / scale;
        _window.Top = data.Rect.Top / scale;
        _window.Width = (data.Rect.Right - data.Rect.Left) / scale;
    }

    private static IntPtr WndProc(IntPtr windowHandle, int message, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        // Only this bar's callback with the position-changed code repositions; the null check
        // ignores callbacks arriving after Unregister.
        if (message == _callbackMessage && (int)wParam == AbnPosChanged && _window != null)
        {
            SetPosition();
            handled = true;
        }

        return IntPtr.Zero;
    }

    [DllImport("shell32.dll")]
    private static extern IntPtr SHAppBarMessage(int message, ref AppBarData data);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int RegisterWindowMessage(string name);

    /// <summary>
    /// Mirrors APPBARDATA; field order and the pointer-sized fields must match native layout for
    /// SHAppBarMessage to read it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct AppBarData
    {
        public int Size;
        public IntPtr WindowHandle;
        public int CallbackMessage;
        public int Edge;
        public ScreenHelper.NativeRect Rect;
        public IntPtr Parameter;
    }
}
