/*
 * Transcription states; the session service maps server state strings onto these.
 */
namespace CYTEREN.Domain.Services.Transcription.Models;

public enum OneHubTranscriptionState
{
    Aborted,
    None,
    Paused,
    Processing
}
