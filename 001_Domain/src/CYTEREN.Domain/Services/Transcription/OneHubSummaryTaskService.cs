/*
 * Maps the REST transcription tasks to OneHubSummaryTask and passes completion changes back to the
 * REST service by session and task id.
 */
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Services.Transcription.Models;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.Transcription;

/// <summary>The summary tasks that the PBX made of a transcribed call.</summary>
public class OneHubSummaryTaskService : IOneHubSummaryTaskService
{
    private IRestCallsService? _restCallsService;

    public OneHubSummaryTaskService(IRestCallsService? restCallsService = null)
    {
        _restCallsService = restCallsService;
    }

    public async Task<List<OneHubSummaryTask>> GetSummaryTasks(string transcriptionId)
    {
        // Resolved on each call through EnsureService and stored back into the field.
        _restCallsService = _restCallsService.EnsureService();
        // A null result becomes an empty list, so the method then returns an empty list.
        var tasks = await _restCallsService.GetTranscriptionTasksAsync(transcriptionId) ?? [];
        return tasks.Select(task => new OneHubSummaryTask { Id = task.Id, Description = task.Description, IsCompleted = task.IsCompleted }).ToList();
    }

    public async Task UpdateSummaryTask(string transcriptionId, string taskId, bool isCompleted)
    {
        _restCallsService = _restCallsService.EnsureService();
        await _restCallsService.SetTranscriptionTaskCompletedAsync(transcriptionId, taskId, isCompleted);
    }
}
