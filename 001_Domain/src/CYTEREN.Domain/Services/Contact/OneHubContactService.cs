/*
 * Serves contacts and folders through the REST contacts service, which it resolves on first use.
 * Folders are loaded into a keyed cache the first time someone connects to it, with the All entry
 * added alongside the server folders. A contact that is created successfully is pushed on
 * ContactAdded, and ContactResolverService listens to that stream to clear its cache. Contact
 * searches filter the fetched page by display type after paging. Failed deletions are turned into
 * RpcExceptions.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CYTEREN.Domain.Models.Uci.AddressBook;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Contact.Models;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Utils;
using DynamicData;
using Grpc.Core;
using NLog;

namespace CYTEREN.Domain.Services.Contact;

/// <summary>The contacts and folders of the PBX's address book: read, create, change and delete over its REST contacts.</summary>
public class OneHubContactService : IOneHubContactService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Raised only after a create succeeds.
    /// </summary>
    private readonly ISubject<OneHubContact> _contactAdded = new Subject<OneHubContact>();
    /// <summary>
    /// Keyed by folder Id, so a folder with a repeated id replaces the earlier one.
    /// </summary>
    private readonly ISourceCache<OneHubContactFolder, string> _contactFolders = new SourceCache<OneHubContactFolder, string>(folder => folder.Id);
    private IRestContactsService? _restContactsService;
    /// <summary>
    /// Set before the load starts, so repeated calls start one load; LoadContactFoldersAsync clears
    /// it on failure so that a later call tries again.
    /// </summary>
    private bool _contactFoldersLoaded;

    public OneHubContactService(IRestContactsService? restContactsService = null)
    {
        _restContactsService = restContactsService;
    }

    /// <summary>
    /// Resolved once on first use and then kept.
    /// </summary>
    private IRestContactsService RestContactsService => _restContactsService = _restContactsService.EnsureService();

    public IObservable<OneHubContact> ContactAdded => _contactAdded.AsObservable();

    /// <summary>The folders, with <see cref="OneHubContactFolder.All"/> first; read from the PBX when first asked for.</summary>
    public IObservable<IChangeSet<OneHubContactFolder, string>> ConnectContactFolders()
    {
        if (!_contactFoldersLoaded)
        {
            _contactFoldersLoaded = true;
            // The load is not awaited: subscribers get the folders when they arrive, and errors
            // are only logged.
            _ = LoadContactFoldersAsync();
        }

        return _contactFolders.Connect();
    }

    public async Task<bool> CreateContactAsync(List<OneHubContactBlock> contactBlocks, string contactFolderId)
    {
        // A new contact with a Guid id, whose details take on these blocks.
        var contact = new OneHubContact(contactBlocks);
        // Both the tag's id and its name are the folder id, as in OneHubContactFolder.ToTag.
        contact.Details.Tags = new List<AddressBookTag> { new() { Id = contactFolderId, Name = contactFolderId } };

        // The flag is true here and false in UpdateContactAsync.
        if (!await RestContactsService.CreateOrUpdateAddressBookEntryDetailsAsync(contact.Details, true))
        {
            return false;
        }

        // Published only when the server accepted the contact.
        _contactAdded.OnNext(contact);
        return true;
    }

    public async Task<RpcException?> DeleteContactAsync(string contactId)
    {
        var apiException = await RestContactsService.DeleteContactsAsync(new List<string> { contactId });
        if (apiException == null)
        {
            return null;
        }

        Logger.Warn(apiException, $"Contact {contactId} not deleted");
        // Maps the REST error code to a gRPC status: 403 gives PermissionDenied, 404 gives
        // NotFound, and anything else (for example 500) gives Unknown.
        var statusCode = apiException.ErrorCode switch
        {
            403 => StatusCode.PermissionDenied,
            404 => StatusCode.NotFound,
            _ => StatusCode.Unknown
        };
        return new RpcException(new Status(statusCode, apiException.Message));
    }

    public async Task<OneHubContact> GetContactAsync(string contactId)
    {
        return new OneHubContact(await RestContactsService.GetAddressBookEntryDetailsAsync(contactId, true));
    }

    /// <summary>A page of the contacts that match the search term and have a value of the given kind (any phone number for
    /// <see cref="OneHubContactDisplayType.AllPhoneNumbers"/>).</summary>
    public async Task<List<OneHubContact>> GetContactsAsync(int pageSize, int page, string searchTerm, string contactFolderId,
        OneHubContactDisplayType contactDisplayType, OneHubOrderDirection orderDirection)
    {
        // Both ascending spellings count as ascending; any other value sorts descending.
        var ascending = orderDirection is OneHubOrderDirection.ASC or OneHubOrderDirection.Ascending;
        // The sort field is empty, and a null result becomes an empty list.
        var contacts = await RestContactsService.GetContactsAsync(contactFolderId, searchTerm, page, pageSize, string.Empty, ascending) ?? new List<OneHubContact>();

        // The filter runs after paging, so a page can hold fewer than pageSize contacts. With
        // EMAIL, for example, a contact is kept only if it has a non-empty attribute whose display
        // key maps to EMAIL.
        return contacts.Where(contact => contactDisplayType == OneHubContactDisplayType.AllPhoneNumbers
                ? contact.PhoneNumbers.Count != 0
                : contact.ContactBlocks.SelectMany(block => block.ContactAttributes)
                    .Any(attribute => attribute.ContactDisplayType == contactDisplayType && !string.IsNullOrEmpty(attribute.Value)))
            .ToList();
    }

    public async Task<List<OneHubContactFolder>> GetFoldersAsync()
    {
        // A null tag list gives no folders.
        var tags = await RestContactsService.GetAddressBookTagsAsync() ?? new List<AddressBookTag>();
        return tags.Select(OneHubContactFolder.FromTag).ToList();
    }

    /// <summary>The blocks of a new, empty contact card.</summary>
    public async Task<OneHubContactScheme> GetSchemeAsync()
    {
        var construct = await RestContactsService.CreateAddressBookEntryConstructAsync();
        // Returns null when the service gives no construct.
        return construct == null
            ? null
            : new OneHubContactScheme { DetailBlocks = construct.Blocks.Select(block => new OneHubContactBlock(block)).ToList() };
    }

    public async Task<bool> UpdateContactAsync(OneHubContact contact)
    {
        // A contact without a folder keeps the tags it already has.
        if (contact.ContactFolder != null)
        {
            contact.Details.Tags = new List<AddressBookTag> { contact.ContactFolder.ToTag() };
        }

        return await RestContactsService.CreateOrUpdateAddressBookEntryDetailsAsync(contact.Details, false);
    }

    private async Task LoadContactFoldersAsync()
    {
        try
        {
            var folders = await GetFoldersAsync();
            // A single edit, so subscribers see one change set: the cache is cleared and All is
            // added, followed by the server folders.
            _contactFolders.Edit(cache =>
            {
                cache.Clear();
                cache.AddOrUpdate(OneHubContactFolder.All);
                cache.AddOrUpdate(folders);
            });
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
            // Lets the next ConnectContactFolders call try the load again.
            _contactFoldersLoaded = false;
        }
    }
}
