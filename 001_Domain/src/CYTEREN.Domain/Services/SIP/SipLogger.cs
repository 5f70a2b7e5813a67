/*
 * Forwards log lines from the native SIP stack to NLog, dropping empty lines and NOTIFY/OPTIONS
 * cseq traffic.
 */
using System;
using NLog;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Domain.Services.SIP;

public class SipLogger : SipLoggerBase
{
    private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    public override void Log(int level, string data, int len)
    {
        if (len <= 1 || data.Contains("NOTIFY/cseq") || data.Contains("OPTIONS/cseq"))
        {
            return;
        }

        // Keeps the first len - 1 characters, which cuts off the last one. A len larger than the
        // length of data makes Substring throw.
        var txt = data.Substring(0, len - 1);
        // Levels 0 to 5 map to Fatal through Trace; any other level logs as Trace.
        switch (level)
        {
            case 0:
                Logger.Fatal(txt);
                break;
            case 1:
                Logger.Error(txt);
                break;
            case 2:
                Logger.Warn(txt);
                break;
            case 3:
                Logger.Info(txt);
                break;
            case 4:
                Logger.Debug(txt);
                break;
            case 5:
            default:
                Logger.Trace(txt);
                break;
        }
    }
}
