/*
 * Transcription sessions as a keyed change set, with start by UCI call id, pause and resume of a
 * session, and a stream that announces content that is ready, possibly null.
 */
using CYTEREN.Domain.Services.Transcription.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Transcription;

public interface IOneHubTranscriptionSessionService
{
    IObservable<OneHubTranscriptionContent?> TranscriptionReady { get; }
    IObservable<IChangeSet<OneHubTranscriptionSession, string>> Connect();
    Task PauseTranscriptionAsync(OneHubTranscriptionSession transcriptionSession);
    Task ResumeTranscriptionAsync(OneHubTranscriptionSession transcriptionSession);
    Task<OneHubTranscriptionSession> StartTranscriptionAsync(string uciCallId);
}
