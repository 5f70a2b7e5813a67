// Replaces the maker's SolvaRia.Utils library (not served): written from its callers in this repository only.
using System;
using System.Runtime.InteropServices;

namespace SolvaRia.Utils.Utils;

public static class RdpUtils
{
    private const int SmRemoteSession = 0x1000;

    /// <summary>True in a remote desktop (terminal server) session.</summary>
    public static bool IsRunningOnTerminalServer()
    {
        return OperatingSystem.IsWindows() && GetSystemMetrics(SmRemoteSession) != 0;
    }

    /// <summary>True at the machine's own console (no remote desktop session).</summary>
    public static bool IsRunningLocally()
    {
        return !IsRunningOnTerminalServer();
    }

    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int index);
}
