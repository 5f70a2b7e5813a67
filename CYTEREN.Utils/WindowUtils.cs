// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using NLog;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Utils;

public static class WindowUtils
{
    private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    private const uint FlashwStop = 0;
    private const uint FlashwAll = 3;
    private const uint FlashwTimerNoForeground = 12;

    /// <summary>Brings the window to the foreground and gives it the focus; false if Windows refused.</summary>
    public static bool TryActivateWindow(this Window window)
    {
        if (window == null)
        {
            return false;
        }

        try
        {
            return window.Activate() || NativeUtils.SetForegroundWindow(new WindowInteropHelper(window).Handle);
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
            return false;
        }
    }

    /// <summary>Flashes the window's task bar button until the window comes to the foreground.</summary>
    public static void TryFlashWindow(IntPtr windowHandle)
    {
        TryFlash(windowHandle, FlashwAll | FlashwTimerNoForeground);
    }

    public static void TryStopFlashWindow(IntPtr windowHandle)
    {
        TryFlash(windowHandle, FlashwStop);
    }

    private static void TryFlash(IntPtr windowHandle, uint flags)
    {
        if (windowHandle == IntPtr.Zero)
        {
            return;
        }

        try
        {
            var flashInfo = new FlashWindowInfo
            {
                Size = (uint)Marshal.SizeOf<FlashWindowInfo>(),
                WindowHandle = windowHandle,
                Flags = flags,
                Count = uint.MaxValue
            };
            FlashWindowEx(ref flashInfo);
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
        }
    }

    [DllImport("user32.dll")]
    private static extern bool FlashWindowEx(ref FlashWindowInfo flashInfo);

    [StructLayout(LayoutKind.Sequential)]
    private struct FlashWindowInfo
    {
        public uint Size;
        public IntPtr WindowHandle;
        public uint Flags;
        public uint Count;
        public uint Timeout;
    }
}
