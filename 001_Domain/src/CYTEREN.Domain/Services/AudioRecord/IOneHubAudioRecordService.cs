/*
 * Contract for getting the audio of a recorded call by its record id.
 */
namespace CYTEREN.Domain.Services.AudioRecord;

public interface IOneHubAudioRecordService
{
    Task<string> DownloadAudioRecordFileAsync(string audioRecordId);
}
