/*
 * Calls REST API: call data is read and written by UCI call id. A transcription is started by call
 * id and then addressed by its session id. Results may be null.
 */
using IO.Swagger.Model;

namespace CYTEREN.Domain.Services.Rest.Interfaces;

using Transcription = IO.Swagger.Model.Transcription;

public interface IRestCallsService
{
	Task SetCallDataAsync(string uciCallId, string key, string value);
	Task<Dictionary<string, string>?> GetCallDataAsync(string uciCallId);
	Task<Transcription?> StartTranscriptionAsync(string uciCallId);
	Task<Transcription?> GetTranscriptionAsync(string sessionId);
	Task<Transcription?> SetTranscriptionStateAsync(string sessionId, string state);
	Task<List<TranscriptionTask>?> GetTranscriptionTasksAsync(string sessionId);
	Task SetTranscriptionTaskCompletedAsync(string sessionId, string taskId, bool isCompleted);
}
