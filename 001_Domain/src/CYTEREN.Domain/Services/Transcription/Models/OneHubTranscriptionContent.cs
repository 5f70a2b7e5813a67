/*
 * Session id and title of a transcription that is ready.
 */
namespace CYTEREN.Domain.Services.Transcription.Models;

public class OneHubTranscriptionContent
{
    public string SessionId { get; set; }
    public string Title { get; set; }
}
