/*
 * Contract of the audio record list: a keyed, observable set of recorded calls, loaded through a
 * filter and deleted by id.
 */
using CYTEREN.Domain.Services.AudioRecord.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.AudioRecord;

public interface IAudioRecordService : IDisposable
{
    IEnumerable<OneHubAudioRecord> Items { get; }
    IObservable<IChangeSet<OneHubAudioRecord, string>> Connect();
    Task DeleteEntryAsync(string audioRecordId);
    void Load(AudioRecordFilter? audioRecordFilter = null, bool reload = false);
}
