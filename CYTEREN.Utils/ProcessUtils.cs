// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
    public static Process TryOpenProcess(string fileName, string arguments)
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
}
