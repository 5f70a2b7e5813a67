// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using SolvaRia.Utils.Utils;

namespace CYTEREN.Utils;

public static class LogUtils
{
    private const int TraceLogLevel = 5;

    /// <summary>
    /// Logs to the program's log folder, keeping <paramref name="maxCountArchiveFiles"/> older files;
    /// <paramref name="logLevel"/> is the level of the settings (that of the SIP stack: from 5 on every message is logged).
    /// </summary>
    public static void ConfigureLogging(int maxCountArchiveFiles, int logLevel)
    {
        NLogConfigurator.Configure("CYTEREN", "WinApp", logLevel >= TraceLogLevel, maxCountArchiveFiles);
    }
}
