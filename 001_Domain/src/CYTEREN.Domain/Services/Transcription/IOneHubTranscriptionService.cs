/*
 * Marker interface with no members for the transcription service.
 */
namespace CYTEREN.Domain.Services.Transcription;

public interface IOneHubTranscriptionService
{
}
