namespace CYTEREN.Domain.Services.Transcription;

/// <summary>Transcriptions of the own calls; their sessions are in <see cref="OneHubTranscriptionSessionService"/>.</summary>
public class OneHubTranscriptionService : IOneHubTranscriptionService
{
}
