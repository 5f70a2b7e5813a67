using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.AudioRecord;

/// <summary>
/// The audio of the recorded calls, fetched from the PBX into a local file.
/// </summary>
public class OneHubAudioRecordService : IOneHubAudioRecordService
{
    private readonly IUciMonitorListService? _uciMonitorListService;

    public OneHubAudioRecordService(IUciMonitorListService? uciMonitorListService = null)
    {
        _uciMonitorListService = uciMonitorListService;
    }

    public async Task<string> DownloadAudioRecordFileAsync(string audioRecordId) =>
        await _uciMonitorListService.EnsureService().GetMonitorFileAsync(audioRecordId) ?? string.Empty;
}
