/*
 * Lists a transcription's summary tasks and marks one completed or open by its task id.
 */
using CYTEREN.Domain.Services.Transcription.Models;

namespace CYTEREN.Domain.Services.Transcription;

public interface IOneHubSummaryTaskService
{
    Task<List<OneHubSummaryTask>> GetSummaryTasks(string transcriptionId);
    Task UpdateSummaryTask(string transcriptionId, string taskId, bool isCompleted);
}
