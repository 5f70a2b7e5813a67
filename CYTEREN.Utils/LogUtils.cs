// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.IO;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Utils;

public static class LogUtils
{
    private const int TraceLogLevel = 5;
    private const string Company = "CYTEREN";
    private const string Application = "WinApp";

    /// <summary>The folder the log files are written to.</summary>
    public static string LogFolderPath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Company, Application, "Logs");

    /// <summary>
    /// Logs to the program's log folder, keeping <paramref name="maxCountArchiveFiles"/> older files;
    /// <paramref name="logLevel"/> is the level of the settings (that of the SIP stack: from 5 on every message is logged).
    /// </summary>
    public static void ConfigureLogging(int maxCountArchiveFiles, int logLevel)
    {
        NLogConfigurator.Configure(Company, Application, logLevel >= TraceLogLevel, maxCountArchiveFiles);
    }
}
