/*
 * Mirrors the server's function keys and any running function key searches, and passes key presses
 * and detail queries on to the UCI request interface. On connect the full key list is loaded
 * through the event queue. Server pushes then either replace the whole list or update one key in
 * place, both in the main cache and in every search result with the same key id. Search results
 * are indexed by search id and by key id, and the server search ends once its last result key is
 * disposed. Avatars are fetched off-thread and shared by image hash.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DynamicData;
using java.util;
using NLog;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Models.Uci.FunctionKeys;
using CYTEREN.Domain.Models.Uci.Redirect;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.Utils;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;
using Integer = java.lang.Integer;

namespace CYTEREN.Domain.Services.Uci;

/// <summary>
/// Implements the UCI event interface itself, so server callbacks arrive in the methods of the
/// IUciFunctionKeyResponse region alongside the service API.
/// </summary>
public class UciFunctionKeyService : UciService<UciFunctionKeyEvents, UciFunctionKeyRequests>, IUciFunctionKeyService, UciFunctionKeyEvents
{
    /// <summary>
    /// Guards the main cache list, its id dictionary and both search indexes together, so a state
    /// update never sees a half-rebuilt cache.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// Backing list for Connect; SetFunctionKeyCache replaces its whole content in one edit.
    /// </summary>
    private readonly ISourceList<UciFunctionKey> _cachedUciFunctionKeys = new SourceList<UciFunctionKey>();
    /// <summary>
    /// Holds the same objects as the list, keyed by Id, so single-key state updates find their
    /// target without scanning.
    /// </summary>
    private readonly Dictionary<string, UciFunctionKey> _cachedFunctionKeyDictionary = new();
    /// <summary>
    /// Maps a search id to the keys that search returned; a search counts as live locally only
    /// while its id is still present here.
    /// </summary>
    private readonly MultiValueDictionary<string, UciFunctionKey> _searchedFunctionKeysBySearchId = new();
    /// <summary>
    /// Reverse index from key id to every search-result object for that key, so one id can point to
    /// objects from several concurrent searches.
    /// </summary>
    private readonly MultiValueDictionary<string, UciFunctionKey> _searchedFunctionKeysByKeyId = new();
    /// <summary>
    /// Maps an image hash to a converted image, so keys sharing a hash share one ImageSource; it is
    /// locked on itself, not on _lock.
    /// </summary>
    private readonly Dictionary<string, global::System.Windows.Media.ImageSource> _avatarCache = new();

    #region IUciFunctionKeyService

    public UciFunctionKeyService(IUciConnectionService? uciConnectionService = null,
        CYTEREN.Domain.Services.Events.Interfaces.IEventService? eventService = null, string? agentName = null) : base(
        uciConnectionService, eventService, agentName)
    {
        // Starte die Queue für Events
        BeginQueueing();
    }

    public IObservable<IChangeSet<UciFunctionKey>> Connect()
    {
        return _cachedUciFunctionKeys.Connect();
    }

    public async Task PressKeyAsync(string functionKeyId, string param)
    {
        await Task.Run(() =>
        {
            try
            {
                // A null or empty param selects the single-argument overload; exceptions are only
                // logged, so the awaiting caller cannot see a failure.
                if (string.IsNullOrEmpty(param))
                {
                    Logger.Info(functionKeyId);
                    Requests?.pressKey(functionKeyId);
                }
                else
                {
                    Logger.Info(functionKeyId + ", " + param);
                    Requests?.pressKey(functionKeyId, param);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        });
    }

    public async Task<List<UciRedirectSetting>> GetRedirectionSettingsForKeyAsync(string functionKeyId)
    {
        var uciRedirectSettings = new List<UciRedirectSetting>();

        // Without this permission or without an id, the caller gets an empty list and no request
        // is sent.
        if (!IsPermissionGranted("fkey_show_forward_always_detail")) return uciRedirectSettings;
        if (string.IsNullOrEmpty(functionKeyId)) return uciRedirectSettings;

        await Task.Run(() =>
        {
            Logger.Trace(functionKeyId);

            // This lambda has no try/catch, so an exception from the request reaches the awaiting
            // caller.
            var javaUciRedirectSettings = Requests?.getRedirectSettingsForKey(functionKeyId);

            if (javaUciRedirectSettings != null)
                for (var i = 0; i < javaUciRedirectSettings.size(); i++)
                {
                    var uciRedirectSetting = new UciRedirectSetting((RedirectSetting)javaUciRedirectSettings.get(i));

                    uciRedirectSettings.Add(uciRedirectSetting);
                }
        });

        return uciRedirectSettings;
    }

    public async Task<List<UciCallInfo>> GetCallInfoForKeyAsync(string functionKeyId)
    {
        var uciCallInfos = new List<UciCallInfo>();

        await Task.Run(() =>
        {
            Logger.Trace(functionKeyId);

            // Unlike the redirect query, no permission or empty-id check applies here.
            var javaUciCallInfos = Requests?.getCallInfoForKey(functionKeyId);

            if (javaUciCallInfos != null)
                for (var i = 0; i < javaUciCallInfos.size(); i++)
                {
                    var uciCallInfo = new UciCallInfo((CallInfo)javaUciCallInfos.get(i));

                    uciCallInfos.Add(uciCallInfo);
                }
        });

        return uciCallInfos;
    }

    public async Task<List<UciFunctionKey>?> SearchFunctionKeysAsync(string searchTerm, UciFunctionKeySearchType searchType, bool includeAvatar)
    {
        List<UciFunctionKey>? uciFunctionKeys = null;

        await Task.Run(() =>
        {
            try
            {
                FunctionKeySearchResult? functionKeySearchResult = null;

                if (Requests != null)
                {
                    // Each search gets a fresh id; it tags the returned keys and later serves to
                    // terminate the search on the server.
                    var searchId = Guid.NewGuid().ToString();
                    var term = searchTerm.Trim(); // SSCLIENT-3321

                    Logger.Trace($"'{term}', {searchType}, {searchId}");

                    switch (searchType)
                    {
                        case UciFunctionKeySearchType.SearchByEMail:

                            functionKeySearchResult = Requests?.searchFunctionKeysByEmail(term, searchId);

                            break;

                        case UciFunctionKeySearchType.SearchByJabberId:

                            functionKeySearchResult = Requests?.searchFunctionKeysByJabberId(term, searchId);

                            break;

                        case UciFunctionKeySearchType.SearchByAccountId:

                            // A term that is not a valid integer throws here; the outer catch logs
                            // it and the method returns an empty list.
                            functionKeySearchResult =
                                Requests?.searchFunctionKeysByAccountId(Integer.valueOf(term), searchId);

                            break;


                        default:
                            functionKeySearchResult = Requests?.searchFunctionKeys(term, searchId);

                            break;
                    }

                    if (functionKeySearchResult != null)
                        try
                        {
                            // Search results carry the search id and a reference to this service,
                            // unlike the main cache, which converts with an empty id and no
                            // service.
                            uciFunctionKeys = ConvertFunctionKeyCollection(
                                functionKeySearchResult.getResultList().values(), includeAvatar, searchId, this);

                            // Indexes the results only after conversion has succeeded, so a failed
                            // conversion leaves no entry to terminate later.
                            CacheSearchResults(searchId, uciFunctionKeys);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        });

        // Returns an empty list rather than null when Requests is null or the search fails.
        return uciFunctionKeys ?? new List<UciFunctionKey>();
    }

    public async Task TerminateSearchRequestAsync(string searchId, UciFunctionKey disposedUciFunctionKey)
    {
        Logger.Trace(searchId);

        // For example, if search S returned keys A and B, disposing A leaves B, so nothing is
        // sent; disposing B then empties S and the server request is terminated. An unknown search
        // id also counts as last, so termination is still sent.
        RemoveCachedSearchResults(searchId, disposedUciFunctionKey, out var wasLastKeyForSearchId);

        if (!wasLastKeyForSearchId) return;

        await Task.Run(() =>
        {
            try
            {
                Requests?.terminateSearchRequest(searchId);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        });
    }

    public async Task TerminateAllSearchRequestsAsync()
    {
        Logger.Trace("");

        List<string>? searchIds = null;

        // The ids are copied and both indexes cleared in one locked step, so terminate requests go
        // out only after the local state is already empty.
        lock (_lock)
        {
            searchIds = new List<string>(_searchedFunctionKeysBySearchId.Keys);

            RemoveCachedSearchResults();
        }

        if (searchIds?.Count == 0) return;

        await Task.Run(() =>
        {
            try
            {
                foreach (var searchId in searchIds)
                {
                    Logger.Trace(searchId);

                    Requests?.terminateSearchRequest(searchId);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        });
    }

    #endregion

    #region IUciFunctionKeyResponse

    public void receiveFunctionKeyState(FunctionKey functionKey) // wird jetzt einzeln pro verändertem Key geschickt
    {
        // Work is handed to the base class queue rather than run on the calling thread.
        Enqueue(() => HandleFunctionKeyState(functionKey));
    }

    public void functionKeysChanged(List functionKeys)
    {
        // A full list push; the handler replaces the entire main cache.
        Enqueue(() => HandleFunctionKeysChanged(functionKeys));
    }


    public void functionKeySearchTerminates(string searchId)
    {
        // The server ended the search itself, so only local entries are dropped (null disposed
        // key) and no terminate request is sent back.
        Task.Run(() =>
        {
            Logger.Trace(searchId);

            RemoveCachedSearchResults(searchId, null, out _);
        });
    }

    #endregion

    #region Overridden Methods

    protected override void OnConnect()
    {
        base.OnConnect();

        // Loading goes through the same queue as event handling, not directly.
        Enqueue(CacheFunctionKeys);
    }

    protected override void OnDisconnect()
    {
        base.OnDisconnect(); // Queue bereinigen

        // Runs after the base class has handled its queue, then empties the main cache and both
        // search indexes.
        ClearFunctionKeyCacheAndSearchResults();
    }
    #endregion

    #region Private cache methods

    private void ClearFunctionKeyCacheAndSearchResults()
    {
        Logger.Trace("");

        RemoveCachedSearchResults();

        SetFunctionKeyCache(null);
    }

    private async Task CacheFunctionKeys()
    {
        // Loading is skipped unless logged in and the quickdial permission is granted; in that
        // case the cache keeps its current content.
        if (UciConnectionService.ConnectionState != Domain.Models.Events.UciConnectionState.ConnectionStateLoggedIn)
        {
            Logger.Trace("Don't get function keys, UCI not connected.");
            return;
        }

        if (!IsPermissionGranted("quickdial"))
            return;

        try
        {
            SetFunctionKeyCache(await GetFunctionKeysAsync());
        }
        catch (Exception e)
        {
            Logger.Error(e);
            // On failure the cache is emptied rather than left with stale keys.
            SetFunctionKeyCache(null);
        }
    }

    private async Task<List<UciFunctionKey>> GetFunctionKeysAsync()
    {
        List<UciFunctionKey>? uciFunctionKeys = null;

        await Task.Run(() =>
        {
            try
            {
                Logger.Trace("");

                var functionKeys = Requests?.getFunctionKeys();

                uciFunctionKeys = ConvertFunctionKeyCollection(functionKeys);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        });

        return uciFunctionKeys ?? new List<UciFunctionKey>();
    }

    private List<UciFunctionKey> ConvertFunctionKeyCollection(java.util.Collection functionKeys)
    {
        return ConvertFunctionKeyCollection(functionKeys, true, string.Empty, null);
    }

    /// <summary>
    /// Returns an empty list for a null or empty collection. A null element is skipped, and an
    /// element that throws is logged and skipped, so one bad key never drops the rest.
    /// </summary>
    private List<UciFunctionKey> ConvertFunctionKeyCollection(java.util.Collection functionKeys, bool includeAvatar,
        string searchId,
        IUciFunctionKeyService? uciFunctionKeyService)
    {
        var uciFunctionKeys = new List<UciFunctionKey>();

        if (functionKeys == null)
            return uciFunctionKeys;

        if (functionKeys.isEmpty())
            return uciFunctionKeys;

        var iterator = functionKeys.iterator();

        while (iterator.hasNext())
            try
            {
                var functionKey = (FunctionKey)iterator.next();

                if (functionKey == null)
                    continue;

                uciFunctionKeys.Add(ConvertFunctionKey(functionKey, includeAvatar, searchId, uciFunctionKeyService));
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

        return uciFunctionKeys;
    }

    private UciFunctionKey ConvertFunctionKey(FunctionKey functionKey, bool includeAvatar, string searchId,
        IUciFunctionKeyService? uciFunctionKeyService)
    {
        var uciFunctionKey = new UciFunctionKey(functionKey, searchId, uciFunctionKeyService);

        // Without avatars the key is returned as-is; otherwise the avatar is filled in later in
        // the background, after this method has returned.
        if (!includeAvatar) return uciFunctionKey;

        GetAvatarFromCacheOrServer(uciFunctionKey);

        return uciFunctionKey;
    }

    private async void GetAvatarFromCacheOrServer(UciFunctionKey functionKey)
    {
        await Task.Run(() =>
        {
            // Keys without an image hash get a null avatar and cause no server request.
            if (string.IsNullOrEmpty(functionKey.ImageHash))
            {
                functionKey.Avatar = null;

                return;
            }

            try
            {
                // The lock is released before the server call, so slow image fetches do not block
                // other cache readers.
                lock (_avatarCache)
                {
                    if (_avatarCache.TryGetValue(functionKey.ImageHash, out var avatarCached))
                    {
                        functionKey.Avatar = avatarCached;

                        return;
                    }
                }

                var avatar =
                    UciUtils.ConvertJavaImageToImageSource(Requests.getImageForKey(functionKey.Id));

                functionKey.Avatar = avatar;

                // Only non-null images are cached, so a key whose image could not be loaded is
                // asked for again next time.
                if (avatar != null)
                    lock (_avatarCache)
                        _avatarCache[functionKey.ImageHash] = avatar;
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        });
    }

    private void CacheSearchResults(string searchId, List<UciFunctionKey> uciFunctionKeys)
    {
        lock (_lock)
        {
            // Both directions are filled under one lock, so the two indexes always agree on which
            // result objects exist.
            _searchedFunctionKeysBySearchId.Add(searchId, new HashSet<UciFunctionKey>(uciFunctionKeys.ToArray()));

            foreach (var uciFunctionKey in uciFunctionKeys)
                _searchedFunctionKeysByKeyId.Add(uciFunctionKey.Id, uciFunctionKey);
        }
    }

    #endregion

    #region Private event handling

    private async Task HandleFunctionKeysChanged(List functionKeys)
    {
        await Task.Run(() =>
        {
            try
            {
                // The pushed list replaces the cache completely, including keys that are not in
                // it.
                var uciFunctionKeys = ConvertFunctionKeyCollection(functionKeys);

                SetFunctionKeyCache(uciFunctionKeys);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        });
    }

    private async Task HandleFunctionKeyState(FunctionKey functionKey)
    {
        await Task.Run(() =>
        {
            try
            {
                lock (_lock)
                {
                    Logger.Trace($"Key: {functionKey.getType()} {functionKey.getId()}, state: {functionKey.getState()}");

                    if (_cachedFunctionKeyDictionary.TryGetValue(functionKey.getId(), out var uciFunctionKey))
                    {
                        // The hash is compared before the update is applied, and the avatar is
                        // refetched only when it differs.
                        var avatarChanged = !string.Equals(functionKey.getImageHash(), uciFunctionKey.ImageHash);

                        uciFunctionKey.UpdateFunctionKey(functionKey);

                        if (avatarChanged)
                            GetAvatarFromCacheOrServer(uciFunctionKey);
                    }

                    // The same server key may appear in the main cache and in several searches;
                    // each copy is updated so all views stay in sync.
                    if (_searchedFunctionKeysByKeyId.TryGetValue(functionKey.getId(),
                            out var uciFunctionKeysSearched))
                        foreach (var searchedFunctionKey in uciFunctionKeysSearched)
                        {
                            var avatarChanged = !string.Equals(functionKey.getImageHash(), searchedFunctionKey.ImageHash);

                            searchedFunctionKey.UpdateFunctionKey(functionKey);

                            if (avatarChanged)
                                GetAvatarFromCacheOrServer(searchedFunctionKey);
                        }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        });
    }

    private void SetFunctionKeyCache(List<UciFunctionKey>? uciFunctionKeys)
    {
        Logger.Trace($"Cache {uciFunctionKeys?.Count} function keys");

        lock (_lock)
        {
            // One Edit call produces a single change set for subscribers of Connect instead of a
            // separate clear and add.
            _cachedUciFunctionKeys.Edit(innerList =>
            {
                innerList.Clear();

                if (uciFunctionKeys != null)
                    innerList.AddRange(uciFunctionKeys);
            });

            _cachedFunctionKeyDictionary.Clear();

            if (uciFunctionKeys == null)
                return;

            // If ids repeat, the last key with that id wins in the dictionary, while the list
            // keeps every entry.
            foreach (var uciFunctionKey in uciFunctionKeys)
                _cachedFunctionKeyDictionary[uciFunctionKey.Id] = uciFunctionKey;
        }
    }

    #endregion

    #region Private search result handling

    private void RemoveCachedSearchResults(string searchId, UciFunctionKey? disposedUciFunctionKey,
        out bool wasLastKeyForSearchId)
    {
        lock (_lock)
        {
            // Defaults to true so an unknown search id reports itself as finished.
            wasLastKeyForSearchId = true;

            if (!_searchedFunctionKeysBySearchId.ContainsKey(searchId))
                return;

            // With a disposed key, only that key is removed; the whole search is cleared only when
            // no key remains for the id.
            if (disposedUciFunctionKey != null)
            {
                _searchedFunctionKeysBySearchId.Remove(searchId, disposedUciFunctionKey);

                _searchedFunctionKeysByKeyId.Remove(disposedUciFunctionKey.Id, disposedUciFunctionKey);

                wasLastKeyForSearchId = !_searchedFunctionKeysBySearchId.ContainsKey(searchId);

                if (!wasLastKeyForSearchId) return;
            }

            // Drops the reverse-index entries of every remaining key of the search before removing
            // the search id itself.
            if (_searchedFunctionKeysBySearchId.TryGetValue(searchId, out var functionKeys))
                foreach (var functionKey in functionKeys)
                    _searchedFunctionKeysByKeyId.Remove(functionKey.Id, functionKey);

            _searchedFunctionKeysBySearchId.Remove(searchId);
        }
    }

    private void RemoveCachedSearchResults()
    {
        lock (_lock)
        {
            _searchedFunctionKeysBySearchId.Clear();
            _searchedFunctionKeysByKeyId.Clear();
        }
    }

    #endregion
}
