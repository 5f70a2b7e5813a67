/*
 * Exposes the voicemail list as a DynamicData change-set stream of voice list entries, filled by
 * filter or cleared; single entries move between UCI voice folders by id.
 */
using DynamicData;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;

namespace CYTEREN.Domain.Services.Various.Proxies.Interfaces;

public interface IVoicemailListService : IDisposable
{
    IObservable<IChangeSet<UciVoiceListEntry>> Connect();
    void Load(VoicemailListFilter listFilter, bool reload);
    void Clear();
    Task MoveEntryAsync(string voicemailId, UciVoiceFolder uciVoiceFolder);
}
