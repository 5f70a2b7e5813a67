/*
 * Adapts the UCI voicemail list service to OneHub types. New-voicemail events are filtered to
 * those that carry a NewEntry and converted into entries. Every other member gets the UCI service
 * through EnsureService when it is called, then maps mailboxes and folders. Finding a folder
 * fetches whole lists, one folder after another. The static mappers are internal so that
 * VoicemailService can use the same conversions.
 */
using System.Reactive.Linq;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.Voicemail.Models;
using CYTEREN.Domain.Utils;
using DynamicData;

namespace CYTEREN.Domain.Services.Voicemail;

/// <summary>
/// The voicemails of the PBX: new ones as they come, the mailboxes, the audio of a message and the folder it lies in.
/// </summary>
public class OneHubVoicemailService : IOneHubVoicemailService
{
    private readonly IUciVoicemailListService? _uciVoicemailListService;

    public OneHubVoicemailService(IUciVoicemailListService? uciVoicemailListService = null, IEventService? eventService = null)
    {
        _uciVoicemailListService = uciVoicemailListService;
        // The observable is built once here. Events whose NewEntry is null are dropped before
        // conversion.
        VoiceMailCreated = EventReceiverObservable.Of<UciVoicemailListChangedEvent>(EventType.UciVoicemailListChangedEvent, eventService)
            .Where(voicemailListChanged => voicemailListChanged.NewEntry != null)
            .Select(voicemailListChanged => ToVoicemailEntry(voicemailListChanged.NewEntry));
    }

    public IObservable<OneHubVoicemailEntry> VoiceMailCreated { get; }

    public Task CallVoicemailViaPhoneAsync(string voicemailId) =>
        Task.Run(() => _uciVoicemailListService.EnsureService().CallVoicemailWithPhone(voicemailId, string.Empty));

    public IObservable<IChangeSet<OneHubMailbox, string>> ConnectMailboxes() =>
        _uciVoicemailListService.EnsureService().Connect()
            .Transform(ToMailbox)
            .AddKey(mailbox => mailbox.Id);

    public async Task<string> DownloadVoiceMailFileAsync(string voicemailId) =>
        await _uciVoicemailListService.EnsureService().GetVoiceMailFileAsync(voicemailId) ?? string.Empty;

    public List<OneHubMailbox> GetMailboxes() =>
        _uciVoicemailListService.EnsureService().GetCachedMailboxes().Select(ToMailbox).ToList();

    public async Task<OneHubVoicemailFolder?> GetVoiceMailFolderAsync(string voicemailId)
    {
        var uciVoicemailListService = _uciVoicemailListService.EnsureService();
        // The folders are searched in a fixed order (inbox, old, private), and the first one that
        // contains the id wins. The range runs from tomorrow back to the Unix epoch, with offset 0
        // and count int.MaxValue, so each whole list is fetched. This makes up to three requests,
        // and the method returns null when no folder holds the id.
        foreach (var uciVoiceFolder in new[] { UciVoiceFolder.VoicemailInbox, UciVoiceFolder.VoicemailOld, UciVoiceFolder.VoicemailPrivate })
        {
            var entries = await uciVoicemailListService.GetVoiceMailListAsync(DateTime.Now.AddDays(1.0), DateTime.UnixEpoch,
                string.Empty, uciVoiceFolder, UciVoicemailListEntryProperties.VoicemailId, UciOrderDirection.OrderDescending, 0, int.MaxValue);
            if (entries.Any(entry => entry.Id == voicemailId))
            {
                return ToVoicemailFolder(uciVoiceFolder);
            }
        }

        return null;
    }

    public Task MoveVoiceMailAsync(string voicemailId, OneHubVoicemailFolder moveToFolder)
    {
        return _uciVoicemailListService.EnsureService().MoveVoiceMailListEntryAsync(voicemailId, ToUciVoiceFolder(moveToFolder));
    }

    internal static OneHubVoicemailEntry ToVoicemailEntry(UciVoiceListEntry uciVoiceListEntry) => new()
    {
        Id = uciVoiceListEntry.Id,
        Name = uciVoiceListEntry.HasName ? uciVoiceListEntry.Name : string.Empty,
        Duration = uciVoiceListEntry.FormattedDuration,
        GroupName = uciVoiceListEntry.IsGroupCall ? uciVoiceListEntry.MailboxName : string.Empty,
        IsGroupCall = uciVoiceListEntry.IsGroupCall,
        RemoteParticipant = new OneHubRemoteParticipant
        {
            Name = uciVoiceListEntry.HasName ? uciVoiceListEntry.Name : string.Empty,
            Number = uciVoiceListEntry.PhoneNumber,
            UserId = uciVoiceListEntry.CallerAccountId
        },
        StartTimestamp = uciVoiceListEntry.Timestamp,
        VoicemailFolder = ToVoicemailFolder(uciVoiceListEntry.UciVoiceFolder)
    };

    /// <summary>
    /// Any UCI folder other than old or private maps to Inbox.
    /// </summary>
    internal static OneHubVoicemailFolder ToVoicemailFolder(UciVoiceFolder uciVoiceFolder) => uciVoiceFolder switch
    {
        UciVoiceFolder.VoicemailOld => OneHubVoicemailFolder.Active,
        UciVoiceFolder.VoicemailPrivate => OneHubVoicemailFolder.Archive,
        _ => OneHubVoicemailFolder.Inbox
    };

    /// <summary>
    /// Deleted is an alias of Inbox, so moving to Deleted targets VoicemailInbox. For example,
    /// Active maps to VoicemailOld and back to Active.
    /// </summary>
    internal static UciVoiceFolder ToUciVoiceFolder(OneHubVoicemailFolder voicemailFolder) => voicemailFolder switch
    {
        OneHubVoicemailFolder.Active => UciVoiceFolder.VoicemailOld,
        OneHubVoicemailFolder.Archive => UciVoiceFolder.VoicemailPrivate,
        _ => UciVoiceFolder.VoicemailInbox
    };

    private static OneHubMailbox ToMailbox(UciMailbox uciMailbox) => new() { Id = uciMailbox.MailboxId, Name = uciMailbox.MailboxName };
}
