using CYTEREN.Domain.Services.Voicemail.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Voicemail;

public interface IVoicemailService
{
    IReadOnlyList<OneHubVoicemailEntry> Items { get; }
    IObservable<IChangeSet<OneHubVoicemailEntry, string>> Connect();
    void DeleteCachedEntry(string voicemailId);
    Task DeleteEntryAsync(string voicemailId);
    void Dispose();
    OneHubVoicemailFolder GetVoiceMailFolder(string audioFileId);
    void Load(VoicemailsFilter? voicemailsFilter, bool enabled);
    Task MoveEntryAsync(string voicemailId, OneHubVoicemailFolder voicemailFolder);
}
