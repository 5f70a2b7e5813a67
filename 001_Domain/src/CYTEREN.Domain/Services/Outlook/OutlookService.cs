/*
 * Signs an account in and out, publishing the connection state, and on request copies the
 * account's contact folders into a cache keyed by folder id. The preferred folder ids are loaded
 * from an XML file when the service is built and saved back on each update. They set each cached
 * folder's IsPreferred both when the cache is filled and when the ids change. Signing out empties
 * the cache.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CYTEREN.Domain.Services.Outlook.Models;
using CYTEREN.Utils;
using DynamicData;
using Microsoft365StandIn;
using NLog;

namespace CYTEREN.Domain.Services.Outlook;

/// <summary>
/// The connection to the user's Microsoft 365 account: the connected user's name, the account's contact folders (cached
/// when asked to) and which of them the user prefers, kept in a settings file.
/// </summary>
public class OutlookService : IOutlookService
{
    private const string XmlRoot = "PreferredContactFolders";

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly MicrosoftAccount _account;
    private readonly string _filePath;
    /// <summary>
    /// Starts false; IsConnectedChanged hands a new subscriber the current value and then only
    /// changes.
    /// </summary>
    private readonly BehaviorSubject<bool> _isConnected = new(false);
    private readonly ISourceCache<ContactFolderEx, string> _contactFolders = new SourceCache<ContactFolderEx, string>(folder => folder.Id);
    private List<string> _preferredFolderIds;

    public OutlookService(MicrosoftAccount? account = null, string? filePath = null)
    {
        _account = account ?? new MicrosoftAccount();
        _filePath = filePath ?? CommonUtils.GetCombinedSettingsPath("preferredcontactfolders.xml");
        // When loading gives null, the list starts empty and no folder is preferred.
        _preferredFolderIds = XmlUtils.LoadXmlFile<List<string>>(_filePath, null, XmlRoot) ?? new List<string>();
    }

    public string ConnectedUsername => _account.UserName ?? string.Empty;

    public IObservable<bool> IsConnectedChanged => _isConnected.DistinctUntilChanged();

    public async Task<bool> TryConnectAsync()
    {
        try
        {
            var isConnected = await _account.SignInAsync();
            // A failed sign-in publishes false; one that throws is logged and leaves the published
            // state as it was.
            _isConnected.OnNext(isConnected);
            return isConnected;
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
            return false;
        }
    }

    public async Task<bool> TryDisconnectAsync()
    {
        try
        {
            await _account.SignOutAsync();
            // Runs only after sign-out succeeds; if sign-out throws, the cache and the state are
            // kept.
            _contactFolders.Clear();
            _isConnected.OnNext(false);
            return true;
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
            return false;
        }
    }

    /// <summary>Reads the contact folders of the connected account into the cache, each marked preferred or not.</summary>
    public async Task CacheContactsAsync()
    {
        if (!_isConnected.Value)
        {
            return;
        }

        var folders = await _account.GetContactFoldersAsync();
        // Clearing and refilling in one Edit hands subscribers a single change set; if fetching
        // the folders throws, the exception reaches the caller and the cache is untouched.
        _contactFolders.Edit(cache =>
        {
            cache.Clear();
            cache.AddOrUpdate(folders.Select(folder => new ContactFolderEx
            {
                Id = folder.Id,
                DisplayName = folder.DisplayName,
                IsPreferred = _preferredFolderIds.Contains(folder.Id)
            }));
        });
    }

    public IObservable<IChangeSet<ContactFolderEx, string>> CachedContactFolders() => _contactFolders.Connect();

    public void UpdatePreferredContactFolders(List<string> preferredFolderIds)
    {
        // Copied, so later changes to the caller's list don't reach the service. Ids of folders
        // not in the cache are kept too and mark those folders when the cache is next filled.
        _preferredFolderIds = preferredFolderIds.ToList();
        XmlUtils.SaveXmlFile(_filePath, _preferredFolderIds, XmlRoot);

        foreach (var folder in _contactFolders.Items)
        {
            folder.IsPreferred = _preferredFolderIds.Contains(folder.Id);
        }
    }
}
