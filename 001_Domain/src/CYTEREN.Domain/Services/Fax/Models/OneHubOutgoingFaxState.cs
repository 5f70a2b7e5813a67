namespace CYTEREN.Domain.Services.Fax.Models;

/// <summary>
/// How far a queued fax got: sending (also while it waits its turn), sent, or given up and why.
/// </summary>
public enum OneHubOutgoingFaxState
{
    Sending,
    SentSuccessful,
    FileNotFound,
    Aborted,
    NotTransmittedFilesizeExceeded,
    NotTransmittedMaxRetriesExceeded
}
