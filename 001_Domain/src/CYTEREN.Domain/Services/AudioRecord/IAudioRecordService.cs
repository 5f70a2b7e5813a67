using CYTEREN.Domain.Services.AudioRecord.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.AudioRecord;

public interface IAudioRecordService
{
    IEnumerable<OneHubAudioRecord> Items { get; }
    IObservable<IChangeSet<OneHubAudioRecord, string>> Connect();
    Task DeleteEntryAsync(string id);
    void Dispose();
    void Load(AudioRecordFilter audioRecordFilter = default, bool enabled = default);
}
