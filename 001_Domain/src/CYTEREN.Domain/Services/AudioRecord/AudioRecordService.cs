/*
 * Presents the entries of a monitor list service as audio records. The constructor builds one
 * observable cache that turns each entry into a OneHubAudioRecord keyed by its Id, and Items and
 * Connect both read from that cache. Load and DeleteEntryAsync go straight to the list service,
 * and its changes then flow back into the cache.
 */
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.AudioRecord.Models;
using CYTEREN.Domain.Services.Various.Proxies;
using DynamicData;

namespace CYTEREN.Domain.Services.AudioRecord;

/// <summary>
/// The recorded calls of one widget: the entries of the older monitor list proxy as audio records.
/// </summary>
public class AudioRecordService : IAudioRecordService
{
    private readonly MonitorListService _monitorListService;
    private readonly IObservableCache<OneHubAudioRecord, string> _audioRecords;

    public AudioRecordService(MonitorListService? monitorListService = null)
    {
        _monitorListService = monitorListService ?? new MonitorListService();
        // The pipeline is built once here, so any subscriber to Connect sees every later Load or
        // deletion without further wiring.
        _audioRecords = _monitorListService.Connect()
            .Transform(ToAudioRecord)
            .AddKey(audioRecord => audioRecord.Id)
            .AsObservableCache();
    }

    public IEnumerable<OneHubAudioRecord> Items => _audioRecords.Items;

    public IObservable<IChangeSet<OneHubAudioRecord, string>> Connect() => _audioRecords.Connect();

    public Task DeleteEntryAsync(string audioRecordId) => _monitorListService.DeleteEntryAsync(audioRecordId);

    public void Load(AudioRecordFilter? audioRecordFilter = null, bool reload = false) => _monitorListService.Load(audioRecordFilter, reload);

    public void Dispose()
    {
        _audioRecords.Dispose();
        // The cache is disposed first, which ends its subscription to the list service before that
        // service is disposed.
        _monitorListService.Dispose();
    }

    private static OneHubAudioRecord ToAudioRecord(UciVoiceListEntry uciVoiceListEntry) => new()
    {
        Id = uciVoiceListEntry.Id,
        Description = uciVoiceListEntry.Name,
        HasDistinctPhoneNumber = uciVoiceListEntry.HasName,
        PhoneNumber = uciVoiceListEntry.PhoneNumber,
        StartTimestamp = uciVoiceListEntry.StartTime
    };
}
