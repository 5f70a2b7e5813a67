/*
 * A contract for PBX voicemail operations: new-entry notifications, an observable mailbox list
 * plus a snapshot of it, downloading a message's audio, and reading or moving the folder of a
 * message by its id.
 */
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.Domain.Services.Voicemail.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Voicemail;

public interface IOneHubVoicemailService
{
    IObservable<OneHubVoicemailEntry> VoiceMailCreated { get; }
    Task CallVoicemailViaPhoneAsync(string voicemailId);
    IObservable<IChangeSet<OneHubMailbox, string>> ConnectMailboxes();
    Task<string> DownloadVoiceMailFileAsync(string voicemailId);
    List<OneHubMailbox> GetMailboxes();
    Task<OneHubVoicemailFolder?> GetVoiceMailFolderAsync(string voicemailId);
    Task MoveVoiceMailAsync(string voicemailId, OneHubVoicemailFolder moveToFolder);
}
