// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using NLog;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Utils;

public static class ProcessUtils
{
    private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    /// <summary>A running process of the given program file (name with or without ".exe"), the one with a window first; null if none.</summary>
    public static Process GetRunningNeonProcess(string exeName)
    {
        var processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName));
        return processes.FirstOrDefault(process => process.MainWindowHandle != IntPtr.Zero) ?? processes.FirstOrDefault();
    }

    /// <summary>Starts the program (its path may be quoted) with the arguments; null if it cannot be started.</summary>
    public static Process TryOpenProcess(string fileName, string arguments = null)
    {
        try
        {
            return Process.Start(new ProcessStartInfo(fileName.Trim('"'), arguments ?? string.Empty) { UseShellExecute = true });
        }
        catch (Exception exception)
        {
            Logger.Error(exception, fileName);
            return null;
        }
    }

    public static DateTime GetProcessStartTime()
    {
        return Process.GetCurrentProcess().StartTime;
    }

    public static bool IsArm64()
    {
        return RuntimeInformation.OSArchitecture == Architecture.Arm64;
    }

    /// <summary>Opens a new mail in the mail program: to the addresses (separated by commas), with subject and text.</summary>
    public static void OpenEmail(string to, string subject = null, string body = null)
    {
        var recipients = string.Join(",", (to ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(Uri.EscapeDataString));
        TryOpenProcess($"mailto:{recipients}?subject={Uri.EscapeDataString(subject ?? string.Empty)}&body={Uri.EscapeDataString(body ?? string.Empty)}");
    }

    public static void OpenExplorer(string folderPath)
    {
        TryOpenProcess("explorer.exe", "\"" + folderPath + "\"");
    }

    /// <summary>Opens the address (with "https://" if it names no scheme) in the browser.</summary>
    public static Process OpenUrl(string url)
    {
        var uri = CommonUtils.CreateValidUri(url);
        return uri == null ? null : TryOpenProcess(uri.AbsoluteUri);
    }
}
