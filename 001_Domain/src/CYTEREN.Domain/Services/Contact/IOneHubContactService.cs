/*
 * Contract for the address book: fetching single contacts, paged searches, folder and scheme
 * reads, creation, update and deletion. ContactAdded and the folder change sets let callers follow
 * new contacts and folders. Deletion reports failure as an RpcException and success as null.
 */
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Contact.Models;
using DynamicData;
using Grpc.Core;

namespace CYTEREN.Domain.Services.Contact;

public interface IOneHubContactService
{
    IObservable<OneHubContact> ContactAdded { get; }
    IObservable<IChangeSet<OneHubContactFolder, string>> ConnectContactFolders();
    Task<bool> CreateContactAsync(List<OneHubContactBlock> contactBlocks, string contactFolderId);
    Task<RpcException?> DeleteContactAsync(string contactId);
    Task<OneHubContact> GetContactAsync(string contactId);
    Task<List<OneHubContact>> GetContactsAsync(int pageSize, int page, string searchTerm, string contactFolderId, OneHubContactDisplayType contactDisplayType, OneHubOrderDirection orderDirection);
    Task<List<OneHubContactFolder>> GetFoldersAsync();
    Task<OneHubContactScheme> GetSchemeAsync();
    Task<bool> UpdateContactAsync(OneHubContact contact);
}
