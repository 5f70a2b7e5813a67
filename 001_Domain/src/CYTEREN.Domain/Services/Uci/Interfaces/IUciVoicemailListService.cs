/*
 * Handles voicemail. Mailboxes are available as a change-set stream and as a cached list. Entries
 * can be queried by mailbox and folder with ordering and paging, and one or many entries can be
 * deleted or moved. A recording can be fetched as a string or a FileStream, an entry's folder can
 * be looked up, and a voicemail can be called from a phone.
 */
using System.IO;
using DynamicData;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Events.Interfaces;

namespace CYTEREN.Domain.Services.Uci.Interfaces;

public interface IUciVoicemailListService : IEventReceiver
{
    IObservable<bool> IsConnected { get; }
    IObservable<IChangeSet<UciMailbox>> Connect();
    List<UciMailbox> GetCachedMailboxes();
    /// <summary>
    /// Takes endDate before startDate; mailboxFilter and folder narrow the entries, and startOffset
    /// with requestCount select the page.
    /// </summary>
    Task<List<UciVoiceListEntry>> GetVoiceMailListAsync(DateTime endDate, DateTime startDate, string mailboxFilter,
        UciVoiceFolder folder, UciVoicemailListEntryProperties orderBy, UciOrderDirection uciOrderDirection, int startOffset, int requestCount);

    Task DeleteVoiceMailListEntryAsync(string voiceMailId);
    Task DeleteVoiceMailEntriesAsync(List<string> voiceMailIds);
    Task MoveVoiceMailListEntryAsync(string voiceMailId, UciVoiceFolder voiceMailFolder);
    Task MoveVoiceMailListEntriesAsync(List<string> voiceMailIds, UciVoiceFolder voiceMailFolder);
    Task<string?> GetVoiceMailFileAsync(string voiceMailId);
    Task<FileStream?> GetVoiceMailFileStreamAsync(string voiceMailId);
    /// <summary>
    /// Identifies the entry by id together with a timestamp; the folder may be null.
    /// </summary>
    Task<UciVoiceFolder?> GetVoiceMailFolderAsync(string voiceMailId, DateTime timestamp);
    /// <summary>
    /// This is the only synchronous call action here; it returns void, so callers cannot await its
    /// completion.
    /// </summary>
    void CallVoicemailWithPhone(string voicemailId, string phoneId);
}
