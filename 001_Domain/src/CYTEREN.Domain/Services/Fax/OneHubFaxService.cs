/*
 * Turns PBX fax list events into OneHubFaxEntry objects and fetches fax files, and holds the
 * static conversions between PBX fax entries and folders and their OneHub forms, which
 * FaxListService also uses.
 */
using System.Reactive.Linq;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Fax.Models;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.Utils;

namespace CYTEREN.Domain.Services.Fax;

/// <summary>
/// The faxes of the PBX: new ones as they come and the document of a fax, fetched into a local file.
/// </summary>
public class OneHubFaxService : IOneHubFaxService
{
    private readonly IUciFaxListService? _uciFaxListService;

    public OneHubFaxService(IUciFaxListService? uciFaxListService = null, IEventService? eventService = null)
    {
        _uciFaxListService = uciFaxListService;
        // Only list changes that carry a new entry become entries; all other changes are dropped.
        FaxEntryCreated = EventReceiverObservable.Of<UciFaxListChangedEvent>(EventType.UciFaxListChangedEvent, eventService)
            .Where(faxListChanged => faxListChanged.NewEntry != null)
            .Select(faxListChanged => ToFaxEntry(faxListChanged.NewEntry));
    }

    public IObservable<OneHubFaxEntry> FaxEntryCreated { get; }

    /// <summary>
    /// A null file path from the UCI service comes back as an empty string.
    /// </summary>
    public async Task<string> DownloadFaxAsync(string faxId) =>
        await _uciFaxListService.EnsureService().GetFaxFileAsync(faxId) ?? string.Empty;

    /// <summary>
    /// Names without HasName become empty for the entry and the remote participant alike; group id
    /// and name are kept only for group faxes, so a personal fax gets empty strings for both.
    /// </summary>
    internal static OneHubFaxEntry ToFaxEntry(UciFaxListEntry uciFaxListEntry) => new()
    {
        Id = uciFaxListEntry.Id,
        Name = uciFaxListEntry.Name.HasName() ? uciFaxListEntry.Name : string.Empty,
        FaxFolder = ToFaxFolder(uciFaxListEntry.UciFaxFolder),
        GroupId = uciFaxListEntry.IsGroupFax ? uciFaxListEntry.GroupId : string.Empty,
        GroupName = uciFaxListEntry.IsGroupFax ? uciFaxListEntry.GroupName : string.Empty,
        Partial = uciFaxListEntry.IsPartialFax,
        RemoteParticipant = new OneHubRemoteParticipant
        {
            Name = uciFaxListEntry.Name.HasName() ? uciFaxListEntry.Name : string.Empty,
            Number = uciFaxListEntry.PhoneNumber,
            UserId = uciFaxListEntry.CallerAccountId
        },
        Timestamp = uciFaxListEntry.Timestamp
    };

    /// <summary>
    /// Old maps to Read, private to Archive, outbox to FaxFolderOutbox; every other PBX folder,
    /// FaxNew included, counts as Unread.
    /// </summary>
    internal static OneHubFaxFolder ToFaxFolder(UciFaxFolder uciFaxFolder) => uciFaxFolder switch
    {
        UciFaxFolder.FaxOld => OneHubFaxFolder.Read,
        UciFaxFolder.FaxPrivate => OneHubFaxFolder.Archive,
        UciFaxFolder.FaxOutbox => OneHubFaxFolder.FaxFolderOutbox,
        _ => OneHubFaxFolder.Unread
    };

    /// <summary>
    /// Takes both the short and the FaxFolder-prefixed names; anything else, Trash, Inbox and
    /// Unread among them, becomes FaxNew, so moving to Unread returns a fax to the new faxes.
    /// </summary>
    internal static UciFaxFolder ToUciFaxFolder(OneHubFaxFolder faxFolder) => faxFolder switch
    {
        OneHubFaxFolder.Read or OneHubFaxFolder.FaxFolderReceived => UciFaxFolder.FaxOld,
        OneHubFaxFolder.Archive or OneHubFaxFolder.FaxFolderArchived => UciFaxFolder.FaxPrivate,
        OneHubFaxFolder.FaxFolderOutbox => UciFaxFolder.FaxOutbox,
        _ => UciFaxFolder.FaxNew
    };
}
