// Replaces the maker's SolvaRia.Utils library (not served): written from its callers in this repository only.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace SolvaRia.Utils.Utils;

public static class NLogConfigurator
{
    /// <summary>
    /// Logs to a file under the local application data folder (company\application\Logs), one file per start,
    /// keeping <paramref name="maxArchiveFiles"/> older ones. <paramref name="traceEnabled"/> logs every level, else Info and above.
    /// </summary>
    public static void Configure(string company, string application, bool traceEnabled, int maxArchiveFiles)
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), company, application, "Logs");
        var fileTarget = new FileTarget("file")
        {
            FileName = Path.Combine(folder, application + ".log"),
            Layout = "${longdate}|${level:uppercase=true}|${threadid}|${logger}|${callsite:className=false}|${message}${onexception:|${exception:format=tostring}}",
            ArchiveOldFileOnStartup = true,
            ArchiveAboveSize = 10 * 1024 * 1024,
            ArchiveNumbering = ArchiveNumberingMode.Rolling,
            MaxArchiveFiles = maxArchiveFiles
        };
        var configuration = new LoggingConfiguration();
        configuration.AddRule(traceEnabled ? LogLevel.Trace : LogLevel.Info, LogLevel.Fatal, fileTarget);
        LogManager.Configuration = configuration;
    }

    /// <summary>
    /// Changes the levels of the configured rules at run time: <paramref name="logLevel"/> is that of the SIP stack
    /// (from 5 on every message is logged, else Info and above), as in <see cref="Configure"/>.
    /// </summary>
    public static void SetLogLevel(int logLevel)
    {
        var configuration = LogManager.Configuration;
        if (configuration == null)
        {
            return;
        }

        foreach (var rule in configuration.LoggingRules)
        {
            rule.SetLoggingLevels(logLevel >= 5 ? LogLevel.Trace : LogLevel.Info, LogLevel.Fatal);
        }

        LogManager.ReconfigExistingLoggers();
    }

    /// <summary>
    /// The logger of the calling class; <paramref name="agentName"/> (a user of several in one process) and
    /// <paramref name="type"/> (the type argument of a generic caller) make it the logger of that instance.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Logger GetLogger4CurrentClass(string agentName = null, Type type = null)
    {
        return LogManager.GetLogger(GetLoggerName(GetCallerType(), agentName, type));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Logger GetLogger4CurrentClass(Type type)
    {
        return LogManager.GetLogger(GetLoggerName(GetCallerType(), null, type));
    }

    internal static string GetLoggerName(Type callerType, string agentName, Type type)
    {
        var name = callerType?.FullName ?? callerType?.Name ?? "Unknown";
        var genericMark = name.IndexOf('`');
        if (genericMark > 0)
        {
            name = name.Substring(0, genericMark);
        }

        if (type != null)
        {
            name += "<" + type.Name + ">";
        }

        return string.IsNullOrEmpty(agentName) ? name : name + "[" + agentName + "]";
    }

    // frame 0: this method, 1: GetLogger4CurrentClass, 2: its caller
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Type GetCallerType()
    {
        var type = new StackFrame(2, false).GetMethod()?.DeclaringType;
        while (type?.DeclaringType != null && type.Name.StartsWith('<'))
        {
            type = type.DeclaringType; // lambdas and async state machines belong to their class
        }

        return type;
    }
}
