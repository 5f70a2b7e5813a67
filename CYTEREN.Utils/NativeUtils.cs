// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Runtime.InteropServices;

namespace CYTEREN.Utils;

public static class NativeUtils
{
    private const uint EsContinuous = 0x80000000;
    private const uint EsSystemRequired = 0x00000001;
    private const uint EsDisplayRequired = 0x00000002;
    private const uint ClsctxLocalServer = 4;
    private const uint RegclsMultipleUse = 1;

    /// <summary>Keeps the display on (no screensaver, no sleep) while true.</summary>
    public static void PreventScreensaver(bool prevent)
    {
        if (OperatingSystem.IsWindows())
        {
            SetThreadExecutionState(prevent ? EsContinuous | EsDisplayRequired | EsSystemRequired : EsContinuous);
        }
    }

    /// <summary>Makes <paramref name="instance"/> the class object of <paramref name="classId"/> for other processes (COM local server).</summary>
    public static void RegisterComObject(object instance, Guid classId, Type interfaceType)
    {
        Marshal.ThrowExceptionForHR(CoRegisterClassObject(ref classId, new ClassFactory(instance, interfaceType), ClsctxLocalServer, RegclsMultipleUse, out _));
    }

    [DllImport("user32.dll")]
    public static extern bool SetForegroundWindow(IntPtr windowHandle);

    [DllImport("user32.dll")]
    public static extern bool ShowWindowAsync(IntPtr windowHandle, int showCommand);

    [DllImport("kernel32.dll")]
    private static extern uint SetThreadExecutionState(uint flags);

    [DllImport("ole32.dll")]
    private static extern int CoRegisterClassObject(ref Guid classId, [MarshalAs(UnmanagedType.IUnknown)] object classFactory, uint context, uint flags, out uint cookie);

    [ComImport, Guid("00000001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IClassFactory
    {
        [PreserveSig]
        int CreateInstance(IntPtr outer, ref Guid interfaceId, out IntPtr result);

        [PreserveSig]
        int LockServer(bool doLock);
    }

    private sealed class ClassFactory(object instance, Type interfaceType) : IClassFactory
    {
        public int CreateInstance(IntPtr outer, ref Guid interfaceId, out IntPtr result)
        {
            if (interfaceId == interfaceType.GUID)
            {
                result = Marshal.GetComInterfaceForObject(instance, interfaceType);
                return 0;
            }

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

        public int LockServer(bool doLock) => 0;
    }
}
