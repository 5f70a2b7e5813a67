// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace CYTEREN.Utils.Helper;

/// <summary>A monitor: its bounds in pixels, its working area and centre in WPF units (1/96 inch at its DPI).</summary>
public class ScreenHelper
{
    /// <summary>
    /// These are the Win32 values of MONITOR_DEFAULTTONEAREST, MONITOR_DEFAULTTOPRIMARY,
    /// MONITORINFOF_PRIMARY and MDT_EFFECTIVE_DPI.
    /// </summary>
    private const int MonitorDefaultToNearest = 2;
    private const int MonitorDefaultToPrimary = 1;
    private const uint MonitorInfoPrimary = 1;
    private const int EffectiveDpi = 0;
    private const double WpfDpi = 96d;

    private ScreenHelper(IntPtr monitorHandle)
    {
        // GetMonitorInfo reads the size to tell MONITORINFOEX from MONITORINFO; without it the
        // call fails and DeviceName stays empty.
        var monitorInfo = new MonitorInfoEx { Size = Marshal.SizeOf<MonitorInfoEx>() };
        GetMonitorInfo(monitorHandle, ref monitorInfo);
        DeviceName = monitorInfo.DeviceName;
        IsPrimary = (monitorInfo.Flags & MonitorInfoPrimary) != 0;
        Bounds = monitorInfo.Monitor.ToRect();
        WorkingArea = monitorInfo.Work.ToRect();
        // A failed query or a zero DPI falls back to 96, so ToWpf never divides by zero and then
        // scales 1:1.
        Dpi = GetDpiForMonitor(monitorHandle, EffectiveDpi, out var dpiX, out _) == 0 && dpiX > 0 ? dpiX : WpfDpi;
    }

    public static IEnumerable<ScreenHelper> AllScreens
    {
        get
        {
            var screens = new List<ScreenHelper>();
            // The callback runs for each monitor before EnumDisplayMonitors returns, so the list
            // is complete here.
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (IntPtr monitorHandle, IntPtr _, ref NativeRect _, IntPtr _) =>
            {
                screens.Add(new ScreenHelper(monitorHandle));
                return true;
            }, IntPtr.Zero);
            return screens;
        }
    }

    /// <summary>
    /// The point (0,0) lies on the primary monitor; each read builds a new instance and queries
    /// Windows again.
    /// </summary>
    public static ScreenHelper PrimaryScreen => new(MonitorFromPoint(new NativePoint(), MonitorDefaultToPrimary));

    public string DeviceName { get; }

    public bool IsPrimary { get; }

    public double Dpi { get; }

    /// <summary>The monitor's bounds in pixels.</summary>
    public Rect Bounds { get; }

    /// <summary>The monitor's working area (without task bar and app bars) in pixels.</summary>
    public Rect WorkingArea { get; }

    public Rect WpfWorkingArea => ToWpf(WorkingArea);

    public Point WpfCenter
    {
        get
        {
            var bounds = ToWpf(Bounds);
            // The centre uses this monitor's own DPI: 1920x1080 pixels at 120 DPI is 1536x864
            // units, centre (768, 432).
            return new Point(bounds.Left + bounds.Width / 2, bounds.Top + bounds.Height / 2);
        }
    }

    public static ScreenHelper FromHandle(IntPtr windowHandle)
    {
        return new ScreenHelper(MonitorFromWindow(windowHandle, MonitorDefaultToNearest));
    }

    public static ScreenHelper FromWindow(Window window)
    {
        return FromHandle(new WindowInteropHelper(window).Handle);
    }

    /// <summary>The monitor that holds the point (in WPF units of the primary monitor), or the nearest.</summary>
    public static ScreenHelper FromWpfPoint(Point point)
    {
        // The point is taken as WPF units of the primary monitor: (800, 600) at 144 DPI becomes
        // pixel (1200, 900).
        var scale = PrimaryScreen.Dpi / WpfDpi;
        var nativePoint = new NativePoint { X = (int)Math.Round(point.X * scale), Y = (int)Math.Round(point.Y * scale) };
        return new ScreenHelper(MonitorFromPoint(nativePoint, MonitorDefaultToNearest));
    }

    /// <summary>The height (WPF units) the content of a window below its title bar can take on the window's monitor.</summary>
    public static double GetMaxContentHeight(WindowInteropHelper interopHelper, double titleBarHeight)
    {
        // Clamped so a title bar taller than the working area gives 0, not a negative height; 1040
        // pixels at 96 DPI minus 30 gives 1010.
        return Math.Max(0, FromHandle(interopHelper.Handle).WpfWorkingArea.Height - titleBarHeight);
    }

    private Rect ToWpf(Rect pixels)
    {
        // At 144 DPI the scale is 96/144, so a 1920-pixel width becomes 1280 units.
        var scale = WpfDpi / Dpi;
        return new Rect(pixels.Left * scale, pixels.Top * scale, pixels.Width * scale, pixels.Height * scale);
    }

    /// <summary>
    /// Must match the Win32 MONITORENUMPROC signature; returning true continues the enumeration.
    /// </summary>
    private delegate bool MonitorEnumProcedure(IntPtr monitorHandle, IntPtr deviceContext, ref NativeRect rect, IntPtr data);

    [DllImport("user32.dll")]
    private static extern bool EnumDisplayMonitors(IntPtr deviceContext, IntPtr clip, MonitorEnumProcedure callback, IntPtr data);

    [DllImport("user32.dll")]
    private static extern IntPtr MonitorFromWindow(IntPtr windowHandle, int flags);

    [DllImport("user32.dll")]
    private static extern IntPtr MonitorFromPoint(NativePoint point, int flags);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool GetMonitorInfo(IntPtr monitorHandle, ref MonitorInfoEx monitorInfo);

    [DllImport("shcore.dll")]
    private static extern int GetDpiForMonitor(IntPtr monitorHandle, int dpiType, out uint dpiX, out uint dpiY);

    [StructLayout(LayoutKind.Sequential)]
    internal struct NativePoint
    {
        public int X;
        public int Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        /// <summary>
        /// Right and Bottom are the edges, not sizes: Left 1920 and Right 3840 give a width of
        /// 1920.
        /// </summary>
        public Rect ToRect() => new(Left, Top, Right - Left, Bottom - Top);
    }

    /// <summary>
    /// Field order and types must match the native MONITORINFOEX layout for marshalling.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct MonitorInfoEx
    {
        public int Size;
        public NativeRect Monitor;
        public NativeRect Work;
        public uint Flags;

        /// <summary>
        /// 32 characters is the native CCHDEVICENAME buffer; a different size shifts the layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DeviceName;
    }
}
