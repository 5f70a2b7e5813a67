/*
 * A contract for one disposable voicemail list: a keyed, observable set of entries, loading by
 * filter, and looking up, moving and deleting entries by voicemail id.
 */
using CYTEREN.Domain.Services.Voicemail.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Voicemail;

public interface IVoicemailService : IDisposable
{
    IReadOnlyList<OneHubVoicemailEntry> Items { get; }
    IObservable<IChangeSet<OneHubVoicemailEntry, string>> Connect();
    void DeleteCachedEntry(string voicemailId);
    Task DeleteEntryAsync(string voicemailId);
    OneHubVoicemailFolder? GetVoiceMailFolder(string voicemailId);
    void Load(VoicemailsFilter? voicemailsFilter, bool reload);
    Task MoveEntryAsync(string voicemailId, OneHubVoicemailFolder voicemailFolder);
}
