// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using NLog;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Utils;

public enum TrackedEvent
{
    Call,
    ChatMessageSent,
    CreateWorkspace,
    EvtHeadsetManufacturerName,
    EvtHeadsetProductName,
    FaxSent,
    LoggedIn,
    LoggedInServerVersion,
    LoggedOut,
    PLACE_CALL,
    PlaceCall,
    SentFile
}

/// <summary>Usage events: written to the log (there is no telemetry service).</summary>
public static class TrackingUtils
{
    private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    public static void TrackEvent(TrackedEvent trackedEvent, string propertyName = null, object propertyValue = null)
    {
        Logger.Info(propertyName == null ? $"{trackedEvent}" : $"{trackedEvent} {propertyName}={propertyValue}");
    }
}
