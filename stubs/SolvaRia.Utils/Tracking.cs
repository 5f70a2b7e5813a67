// Replaces the maker's SolvaRia.Utils library (not served): written from its callers in this repository only.
using NLog;

namespace SolvaRia.Utils.Utils;

/// <summary>Usage metrics and events; written to the log (the maker's telemetry endpoint is not part of this product).</summary>
public static class Tracking
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public static void TrackMetrics(string name, object? objParameter = null)
    {
        Logger.Info(objParameter == null ? $"Metric {name}" : $"Metric {name}={objParameter}");
    }

    public static void TrackEvent(string name, string? propertyName = null, string? propertyValue = null)
    {
        Logger.Info(propertyName == null ? $"Event {name}" : $"Event {name} {propertyName}={propertyValue}");
    }
}
