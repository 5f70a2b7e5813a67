/*
 * The connection to an account: sign in and out, the connected user name and state, a cache of
 * contact folders, and the folder ids marked as preferred.
 */
using CYTEREN.Domain.Services.Outlook.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Outlook;

public interface IOutlookService
{
    string ConnectedUsername { get; }
    IObservable<bool> IsConnectedChanged { get; }
    Task CacheContactsAsync();
    IObservable<IChangeSet<ContactFolderEx, string>> CachedContactFolders();
    Task<bool> TryConnectAsync();
    Task<bool> TryDisconnectAsync();
    void UpdatePreferredContactFolders(List<string> preferredFolderIds);
}
