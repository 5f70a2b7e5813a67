/*
 * One summary task: its id, text and whether it is done.
 */
namespace CYTEREN.Domain.Services.Transcription.Models;

public class OneHubSummaryTask
{
    public string Id { get; set; }
    public string Description { get; set; }
    public bool IsCompleted { get; set; }
}
