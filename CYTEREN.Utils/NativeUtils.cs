// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace CYTEREN.Utils;

/// <summary>
/// The folders GetKnownFolderPath can return; every value other than Windows is looked up as the
/// Downloads folder.
/// </summary>
public enum KnownFolder
{
    Downloads,
    Windows
}

public static class NativeUtils
{
    /// <summary>
    /// Values for PowerRegisterSuspendResumeNotification: DEVICE_NOTIFY_CALLBACK goes in its flags,
    /// and the PBT_ codes are the type a DeviceNotifyCallbackRoutine receives.
    /// </summary>
    public const int DEVICE_NOTIFY_CALLBACK = 2;
    public const int PBT_APMSUSPEND = 0x0004;
    public const int PBT_APMRESUMESUSPEND = 0x0007;
    public const int PBT_APMPOWERSTATUSCHANGE = 0x000A;
    public const int PBT_APMRESUMEAUTOMATIC = 0x0012;
    public const int PBT_POWERSETTINGCHANGE = 0x8013;
    /// <summary>
    /// Action codes for SystemParametersInfo, which writes its answer into the ref bool.
    /// </summary>
    public const int Spi_GetScreensaverrunning = 0x0072;
    public const int SpiGetscreensavesecure = 0x0076;

    /// <summary>
    /// SetWindowPos flags, combined by the bool overload below.
    /// </summary>
    private const int SwpNoSize = 0x0001;
    private const int SwpNoMove = 0x0002;
    private const int SwpNoZOrder = 0x0004;
    private const int SwpNoActivate = 0x0010;
    private const int SwpShowWindow = 0x0040;
    private static readonly Guid DownloadsFolderId = new("374DE290-123F-4565-9164-39C4925E467B");

    /// <summary>
    /// SetThreadExecutionState flags: with EsContinuous the requested state holds until the next
    /// call, instead of only resetting the idle timers once.
    /// </summary>
    private const uint EsContinuous = 0x80000000;
    private const uint EsSystemRequired = 0x00000001;
    private const uint EsDisplayRequired = 0x00000002;
    /// <summary>
    /// CoRegisterClassObject arguments: the class object is offered to other processes and serves
    /// any number of their requests.
    /// </summary>
    private const uint ClsctxLocalServer = 4;
    private const uint RegclsMultipleUse = 1;

    /// <summary>Keeps the display on (no screensaver, no sleep) while true.</summary>
    public static void PreventScreensaver(bool prevent)
    {
        if (OperatingSystem.IsWindows())
        {
            // EsContinuous alone clears the display and system requirements that an earlier call
            // with true set.
            SetThreadExecutionState(prevent ? EsContinuous | EsDisplayRequired | EsSystemRequired : EsContinuous);
        }
    }

    /// <summary>Makes <paramref name="instance"/> the class object of <paramref name="classId"/> for other processes (COM local server).</summary>
    public static void RegisterComObject(object instance, Guid classId, Type interfaceType)
    {
        // A failing HRESULT from CoRegisterClassObject is thrown as an exception; the registration
        // cookie is not kept.
        Marshal.ThrowExceptionForHR(CoRegisterClassObject(ref classId, new ClassFactory(instance, interfaceType), ClsctxLocalServer, RegclsMultipleUse, out _));
    }

    /// <summary>True when the machine is a Parallels Desktop virtual machine (its BIOS names the maker).</summary>
    public static bool IsRunningOnParallels()
    {
        if (!OperatingSystem.IsWindows())
        {
            return false;
        }

        // A missing key, a missing value or a value that is not a string gives an empty maker, and
        // so false.
        using var bios = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS");
        var manufacturer = bios?.GetValue("SystemManufacturer") as string ?? string.Empty;
        return manufacturer.Contains("Parallels", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>True when the window in the foreground belongs to this process.</summary>
    public static bool IsApplicationActivated()
    {
        // A zero handle means no window has the foreground, so it cannot be this process's.
        var foregroundWindow = GetForegroundWindow();
        if (foregroundWindow == IntPtr.Zero)
        {
            return false;
        }

        // The returned thread id is ignored; only the owning process id is compared with this
        // process's id.
        GetWindowThreadProcessId(foregroundWindow, out var processId);
        return processId == Environment.ProcessId;
    }

    public static string GetKnownFolderPath(KnownFolder knownFolder)
    {
        // The Windows folder needs no native call; every other value falls through to the
        // Downloads lookup.
        if (knownFolder == KnownFolder.Windows)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        }

        // SHGetKnownFolderPath returns 0 on success; any other result, or a non-Windows system,
        // falls back to a guessed path.
        if (OperatingSystem.IsWindows() && SHGetKnownFolderPath(DownloadsFolderId, 0, IntPtr.Zero, out var path) == 0)
        {
            return path;
        }

        // Example: with a user profile of C:\Users\a this gives C:\Users\a\Downloads, whether or
        // not that folder exists.
        return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
    }

    public static bool SetWindowPos(IntPtr windowHandle, IntPtr insertAfter, int x, int y, int width, int height,
        bool noMove, bool noSize, bool noZOrder, bool showWindow, bool noActivate)
    {
        // Example: noMove and noSize true and the rest false give 0x0002 | 0x0001 = 0x0003.
        var flags = (noMove ? SwpNoMove : 0) | (noSize ? SwpNoSize : 0) | (noZOrder ? SwpNoZOrder : 0) |
                    (showWindow ? SwpShowWindow : 0) | (noActivate ? SwpNoActivate : 0);
        return SetWindowPos(windowHandle, insertAfter, x, y, width, height, flags);
    }

    /// <summary>
    /// Passes the handle on to the private import by value, so this call does not change the
    /// caller's variable.
    /// </summary>
    public static uint PowerUnregisterSuspendResumeNotification(ref IntPtr registrationHandle)
    {
        return PowerUnregisterSuspendResumeNotification(registrationHandle);
    }

    [DllImport("user32.dll")]
    public static extern bool SetForegroundWindow(IntPtr windowHandle);

    [DllImport("user32.dll")]
    public static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll")]
    public static extern IntPtr GetFocus();

    [DllImport("user32.dll")]
    public static extern IntPtr SendMessage(IntPtr windowHandle, int message, int wParam, int lParam);

    [DllImport("user32.dll")]
    public static extern uint GetWindowThreadProcessId(IntPtr windowHandle, out int processId);

    [DllImport("user32.dll")]
    public static extern bool SetWindowPos(IntPtr windowHandle, IntPtr insertAfter, int x, int y, int width, int height, int flags);

    [DllImport("user32.dll")]
    public static extern bool GetLastInputInfo(ref LastInputInfo lastInputInfo);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool SystemParametersInfo(int action, int parameter, ref bool value, int winIni);

    [DllImport("kernel32.dll")]
    public static extern uint GetTickCount();

    [DllImport("powrprof.dll", SetLastError = true)]
    public static extern uint PowerRegisterSuspendResumeNotification(int flags, ref DeviceNotifySubscribeParameters recipient, ref IntPtr registrationHandle);

    [DllImport("powrprof.dll", SetLastError = true)]
    private static extern uint PowerUnregisterSuspendResumeNotification(IntPtr registrationHandle);

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid folderId, uint flags, IntPtr token, out string path);

    [DllImport("user32.dll")]
    public static extern bool ShowWindowAsync(IntPtr windowHandle, int showCommand);

    [DllImport("kernel32.dll")]
    private static extern uint SetThreadExecutionState(uint flags);

    [DllImport("ole32.dll")]
    private static extern int CoRegisterClassObject(ref Guid classId, [MarshalAs(UnmanagedType.IUnknown)] object classFactory, uint context, uint flags, out uint cookie);

    /// <summary>
    /// The COM class-factory interface, declared so that ClassFactory can be handed to
    /// CoRegisterClassObject; PreserveSig keeps HRESULTs as int return values.
    /// </summary>
    [ComImport, Guid("00000001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IClassFactory
    {
        [PreserveSig]
        int CreateInstance(IntPtr outer, ref Guid interfaceId, out IntPtr result);

        [PreserveSig]
        int LockServer(bool doLock);
    }

    /// <summary>
    /// Every CreateInstance call hands out the one given instance, never a new object; the outer
    /// (aggregation) argument is ignored.
    /// </summary>
    private sealed class ClassFactory(object instance, Type interfaceType) : IClassFactory
    {
        public int CreateInstance(IntPtr outer, ref Guid interfaceId, out IntPtr result)
        {
            // A request for the registered interface gets its COM interface pointer directly, with
            // HRESULT 0.
            if (interfaceId == interfaceType.GUID)
            {
                result = Marshal.GetComInterfaceForObject(instance, interfaceType);
                return 0;
            }

            // Any other interface id is answered by QueryInterface on the object's IUnknown, which
            // gives its HRESULT and pointer; the temporary IUnknown reference is released
            // afterwards, while the result holds its own.
            var unknown = Marshal.GetIUnknownForObject(instance);
            try
            {
                return Marshal.QueryInterface(unknown, in interfaceId, out result);
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        /// <summary>
        /// Lock requests are accepted and do nothing.
        /// </summary>
        public int LockServer(bool doLock) => 0;
    }

    /// <summary>
    /// The callback that PowerRegisterSuspendResumeNotification calls; type carries one of the PBT_
    /// codes.
    /// </summary>
    public delegate int DeviceNotifyCallbackRoutine(IntPtr context, int type, IntPtr setting);

    /// <summary>
    /// Sequential layout matches the native structure: the callback pointer, then the context
    /// passed back to it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DeviceNotifySubscribeParameters
    {
        public DeviceNotifyCallbackRoutine Callback;
        public IntPtr Context;
    }

    /// <summary>
    /// For GetLastInputInfo: CbSize must hold the struct size (8 bytes) before the call; DwTime
    /// then holds a tick count comparable with GetTickCount.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LastInputInfo
    {
        public uint CbSize;
        public uint DwTime;
    }
}
