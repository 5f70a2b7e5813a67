/*
 * Only CallJournal has its own permission; every other value checks transcription.
 */
namespace CYTEREN.Domain.Services.Capability.Models;

public enum OneHubServiceCapability
{
    CallJournal,
    OneHubTranscription,
    Transcription,
    Transcriptions
}
