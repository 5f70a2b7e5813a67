namespace CYTEREN.Domain.Services.Fax.Models;

public enum OneHubOutgoingFaxState
{
    Aborted,
    FileNotFound,
    NotTransmittedFilesizeExceeded,
    NotTransmittedMaxRetriesExceeded,
    Sending,
    SentSuccessful
}
