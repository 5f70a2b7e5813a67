// Stands in for Splat.NLog's UseNLogWithWrappingFullLogger: Splat's logging (this.Log(), LogHost) writes to NLog,
// through one NLog logger per type.
using System;

namespace Splat.NLog;

public static class MutableDependencyResolverExtensions
{
    public static void UseNLogWithWrappingFullLogger(this IMutableDependencyResolver instance) =>
        instance.RegisterConstant(
            new FuncLogManager(type => new WrappingFullLogger(new NLogLogger(global::NLog.LogManager.GetLogger(type.FullName)))),
            typeof(ILogManager));
}

internal sealed class NLogLogger : ILogger
{
    private readonly global::NLog.Logger _logger;

    public NLogLogger(global::NLog.Logger logger) => _logger = logger;

    public LogLevel Level =>
        _logger.IsDebugEnabled ? LogLevel.Debug
        : _logger.IsInfoEnabled ? LogLevel.Info
        : _logger.IsWarnEnabled ? LogLevel.Warn
        : _logger.IsErrorEnabled ? LogLevel.Error
        : LogLevel.Fatal;

    public void Write(string message, LogLevel logLevel) => _logger.Log(ToNLog(logLevel), message);

    public void Write(Exception exception, string message, LogLevel logLevel) =>
        _logger.Log(ToNLog(logLevel), exception, message);

    public void Write(string message, Type type, LogLevel logLevel) =>
        _logger.Log(ToNLog(logLevel), message);

    public void Write(Exception exception, string message, Type type, LogLevel logLevel) =>
        _logger.Log(ToNLog(logLevel), exception, message);

    private static global::NLog.LogLevel ToNLog(LogLevel level) => level switch
    {
        LogLevel.Debug => global::NLog.LogLevel.Debug,
        LogLevel.Info => global::NLog.LogLevel.Info,
        LogLevel.Warn => global::NLog.LogLevel.Warn,
        LogLevel.Error => global::NLog.LogLevel.Error,
        _ => global::NLog.LogLevel.Fatal,
    };
}
