using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.Domain.Services.Voicemail.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Voicemail;

public interface IOneHubVoicemailService
{
    IObservable<OneHubVoicemailEntry> VoiceMailCreated { get; }
    Task CallVoicemailViaPhoneAsync(string value);
    IObservable<IChangeSet<OneHubMailbox, string>> ConnectMailboxes();
    Task<string> DownloadVoiceMailFileAsync(string value);
    List<OneHubMailbox> GetMailboxes();
    Task<OneHubVoicemailFolder> GetVoiceMailFolderAsync(string audioFileId);
    Task MoveVoiceMailAsync(string value, OneHubVoicemailFolder moveToFolder);
}
