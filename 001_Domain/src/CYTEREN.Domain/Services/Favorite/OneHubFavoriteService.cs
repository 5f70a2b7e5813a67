/*
 * Exposes the user's function keys on the PBX as a cache of favourite categories. Every operation
 * goes through ChangeAsync, which holds a one-entry lock while it reads the keys. It splits them
 * into leading non-favourite keys and separator-led categories, applies the change to that split,
 * renumbers the keys and writes them back only if they differ. After a write it reads the keys
 * again, and it always publishes at the end. Connect and GetFavoriteCategories start one first
 * load; GetFavoriteCategories returns the cache as it stands, which may be empty until that load
 * ends. Positions given by callers count from 1 and are clamped.
 */
using CYTEREN.Domain.Services.Favorite.Models;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Services.User.Models;
using CYTEREN.Domain.Utils;
using DynamicData;
using IO.Swagger.Model;
using NLog;
using KeyType = IO.Swagger.Model.FunctionKey.FunctionKeyTypeEnum;

namespace CYTEREN.Domain.Services.Favorite;

/// <summary>
/// The favourites, kept in the user's function key set on the PBX: a category is a separator key named like the category,
/// its favourites are the keys after it (busy lamp field for a user, group login for a group, quick dial for a number).
/// Keys before the first separator are not favourites and stay as they are. Positions count from 1.
/// </summary>
public class OneHubFavoriteService : IOneHubFavoriteService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Keyed by the id of the separator key.
    /// </summary>
    private readonly ISourceCache<OneHubFavoriteGroup, string> _categories = new SourceCache<OneHubFavoriteGroup, string>(category => category.Id);
    /// <summary>
    /// Serializes ChangeAsync, so read-change-write cycles cannot interleave and overwrite each
    /// other.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1);
    private IRestFunctionKeysService? _restFunctionKeysService;
    /// <summary>
    /// Keys before the first separator, written back first and unchanged.
    /// </summary>
    private List<FunctionKey> _otherKeys = new();
    /// <summary>
    /// Each category is its separator plus the keys after it, in order; every ReadAsync rebuilds
    /// this list.
    /// </summary>
    private List<(FunctionKey Separator, List<FunctionKey> Keys)> _keySet = new();
    /// <summary>
    /// Set once, so later calls to Connect or GetFavoriteCategories start no further load.
    /// </summary>
    private Task? _loading;

    public OneHubFavoriteService(IRestFunctionKeysService? restFunctionKeysService = null)
    {
        _restFunctionKeysService = restFunctionKeysService;
    }

    public IObservable<IChangeSet<OneHubFavoriteGroup, string>> Connect()
    {
        // An empty change: it reads and publishes, and writes only if renumbering alters the keys.
        _loading ??= ChangeAsync(() => { });
        return _categories.Connect();
    }

    public IEnumerable<OneHubFavoriteGroup> GetFavoriteCategories()
    {
        _loading ??= ChangeAsync(() => { });
        return _categories.Items.OrderBy(category => category.Position).ToList();
    }

    public Task CreateFavoriteCategoryAsync(string name, int position, IEnumerable<IOneHubNewFavorite> favorites) => ChangeAsync(() =>
    {
        // Sorted by position and converted lazily. An unknown kind throws during the ToList below,
        // inside the change, so nothing is written and ChangeAsync logs and rethrows.
        var keys = favorites.OrderBy(favorite => favorite.Position).Select(favorite => favorite switch
        {
            OneHubNewUserFavorite user => UserKey(user.Name, user.UserId),
            OneHubNewCategoryFavorite group => GroupKey(group.Name, group.GroupId),
            OneHubNewDirectCallFavorite directCall => DirectCallKey(directCall.Name, directCall.PhoneNumber),
            _ => throw new ArgumentException($"Unknown favourite {favorite.GetType().Name}")
        });
        // The new separator has no id; the re-read after the write picks up the id the PBX gives
        // it. Position 1 gives index 0, so the category becomes the first.
        _keySet.Insert(Index(position, _keySet.Count), (new FunctionKey(functionKeyType: KeyType.SEPARATOR, name: name), keys.ToList()));
    });

    public Task CreateUserFavoriteAsync(string categoryId, string name, int position, string userId) =>
        ChangeAsync(() => Insert(categoryId, position, UserKey(name, userId)));

    public Task CreateCategoryFavoriteAsync(string categoryId, string name, int position, string groupId) =>
        ChangeAsync(() => Insert(categoryId, position, GroupKey(name, groupId)));

    public Task CreateDirectCallFavoriteAsync(string categoryId, string name, int position, string phoneNumber) =>
        ChangeAsync(() => Insert(categoryId, position, DirectCallKey(name, phoneNumber)));

    /// <summary>
    /// KeysOf throws KeyNotFoundException when no category holds the id.
    /// </summary>
    public Task DeleteFavoriteAsync(string favoriteId) => ChangeAsync(() => KeysOf(favoriteId).Keys.Remove(Key(favoriteId)));

    /// <summary>
    /// Removes the separator and all keys after it.
    /// </summary>
    public Task DeleteFavoriteCategoryAsync(string categoryId) => ChangeAsync(() => _keySet.RemoveAt(CategoryIndex(categoryId)));

    public Task MoveFavoriteAsync(string favoriteId, int position) => ChangeAsync(() =>
    {
        var (_, keys) = KeysOf(favoriteId);
        var key = Key(favoriteId);
        // Removed before the index is computed, so the count excludes the key: position 3 in a
        // list of five puts the key at index 2 of the remaining four.
        keys.Remove(key);
        keys.Insert(Index(position, keys.Count), key);
    });

    public Task MoveFavoriteCategoryAsync(string categoryId, int position) => ChangeAsync(() =>
    {
        var category = _keySet[CategoryIndex(categoryId)];
        _keySet.Remove(category);
        _keySet.Insert(Index(position, _keySet.Count), category);
    });

    /// <summary>
    /// Changes the key in place; it then differs from the copy read before and is written.
    /// </summary>
    public Task RenameFavoriteAsync(string favoriteId, string name) => ChangeAsync(() => Key(favoriteId).Name = name);

    public Task RenameFavoriteCategoryAsync(string categoryId, string name) => ChangeAsync(() => _keySet[CategoryIndex(categoryId)].Separator.Name = name);

    /// <summary>Reads the key set, applies the change (if it changes anything, writes the key set back and reads it again for the
    /// ids the PBX gave) and updates the categories.</summary>
    private async Task ChangeAsync(Action change)
    {
        // Resolved outside the lock, before the first read.
        _restFunctionKeysService = _restFunctionKeysService.EnsureService();
        await _lock.WaitAsync();
        try
        {
            // Holds copies of the keys, so in-place edits to the stored keys show up as
            // differences.
            var before = await ReadAsync();
            change();
            // Flattens to other keys first, then each separator followed by its keys.
            var keys = _otherKeys.Concat(_keySet.SelectMany(category => category.Keys.Prepend(category.Separator))).ToList();
            for (var position = 0; position < keys.Count; position++)
            {
                // Positions here count from 0: two other keys and one category with one key are
                // numbered 0 to 3.
                keys[position].Position = position;
            }

            if (!keys.SequenceEqual(before))
            {
                await _restFunctionKeysService.UpdateFunctionKeysAsync(keys);
                // Reads again so that new keys get their PBX ids before they are published.
                await ReadAsync();
            }

            // Runs whether or not anything was written.
            Publish();
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
            // Publish is skipped, and _keySet may hold the unsaved change until the next ReadAsync
            // replaces it.
            throw;
        }
        finally
        {
            // Released even when the read, the change or the write fails.
            _lock.Release();
        }
    }

    private async Task<List<FunctionKey>> ReadAsync()
    {
        // A null response counts as no keys.
        var keys = (await _restFunctionKeysService!.GetFunctionKeysAsync() ?? new List<FunctionKey>()).OrderBy(key => key.Position).ToList();
        // -1 when there is no separator: every key is then an other key and there are no
        // categories.
        var firstSeparator = keys.FindIndex(key => key.FunctionKeyType == KeyType.SEPARATOR);
        _otherKeys = firstSeparator < 0 ? keys.ToList() : keys.Take(firstSeparator).ToList();
        _keySet = new List<(FunctionKey, List<FunctionKey>)>();
        foreach (var key in keys.Skip(_otherKeys.Count))
        {
            if (key.FunctionKeyType == KeyType.SEPARATOR)
            {
                _keySet.Add((key, new List<FunctionKey>()));
            }
            else
            {
                // A last category exists here, because the first key after the other keys is a
                // separator.
                _keySet[^1].Keys.Add(key);
            }
        }

        // Copies the fields so that later changes to the stored keys do not change this baseline.
        return keys.Select(key => new FunctionKey(functionKeyType: key.FunctionKeyType, id: key.Id, name: key.Name, position: key.Position,
            blfAccountId: key.BlfAccountId, directCallTargetnumber: key.DirectCallTargetnumber, groupIds: key.GroupIds)).ToList();
    }

    private void Publish()
    {
        // Categories are numbered from 1 in key order.
        var categories = _keySet.Select((category, index) => ToCategory(category.Separator, category.Keys, index + 1)).ToList();
        _categories.Edit(cache =>
        {
            // Drops the categories whose separator is gone.
            cache.RemoveKeys(cache.Keys.Except(categories.Select(category => category.Id)).ToList());
            foreach (var category in categories)
            {
                var existing = cache.Lookup(category.Id);
                if (!existing.HasValue)
                {
                    cache.AddOrUpdate(category);
                    continue;
                }

                // Existing objects are updated in place, so subscribers keep them; Refresh signals
                // the replaced Favorites list.
                existing.Value.Name = category.Name;
                existing.Value.Position = category.Position;
                existing.Value.Favorites = category.Favorites;
                cache.Refresh(existing.Value);
            }
        });
    }

    private void Insert(string categoryId, int position, FunctionKey key)
    {
        var keys = _keySet[CategoryIndex(categoryId)].Keys;
        // Index clamps the position: 0 or less puts the key first, and beyond the count puts it
        // last.
        keys.Insert(Index(position, keys.Count), key);
    }

    private int CategoryIndex(string categoryId)
    {
        var index = _keySet.FindIndex(category => category.Separator.Id == categoryId);
        return index >= 0 ? index : throw new KeyNotFoundException($"No favourite category {categoryId}");
    }

    private (FunctionKey Separator, List<FunctionKey> Keys) KeysOf(string favoriteId) =>
        _keySet.FirstOrDefault(category => category.Keys.Any(key => key.Id == favoriteId)) is { Keys: not null } category
            ? category
            : throw new KeyNotFoundException($"No favourite {favoriteId}");

    private FunctionKey Key(string favoriteId) => KeysOf(favoriteId).Keys.First(key => key.Id == favoriteId);

    /// <summary>
    /// For example, Index(1, 4) = 0, Index(9, 4) = 4 (appended) and Index(0, 4) = 0.
    /// </summary>
    private static int Index(int position, int count) => Math.Clamp(position - 1, 0, count);

    /// <summary>
    /// int.Parse throws on a non-numeric id inside the change, so nothing is written.
    /// </summary>
    private static FunctionKey UserKey(string name, string userId) =>
        new(functionKeyType: KeyType.BUSYLAMPFIELD, name: name, blfAccountId: int.Parse(userId));

    private static FunctionKey GroupKey(string name, string groupId) =>
        new(functionKeyType: KeyType.GROUPLOGIN, name: name, groupIds: new List<int?> { int.Parse(groupId) });

    private static FunctionKey DirectCallKey(string name, string phoneNumber) =>
        new(functionKeyType: KeyType.QUICKDIAL, name: name, directCallTargetnumber: phoneNumber);

    private static OneHubFavoriteGroup ToCategory(FunctionKey separator, List<FunctionKey> keys, int position) => new()
    {
        Id = separator.Id,
        Name = separator.Name,
        Position = position,
        Favorites = keys.Select((key, index) => ToFavorite(key, index + 1)).Where(favorite => favorite.Content != null).ToList()
    };

    private static OneHubFavorite ToFavorite(FunctionKey key, int position) => new()
    {
        Id = key.Id,
        Name = key.Name,
        Position = position,
        Content = key.FunctionKeyType switch
        {
            KeyType.BUSYLAMPFIELD => new OneHubUserFavoriteContent { User = new OneHubUser { Id = key.BlfAccountId.ToString(), Name = key.Name } },
            KeyType.GROUPLOGIN => new OneHubGroupFavoriteContent { Group = new OneHubGroup { Id = key.GroupIds?.FirstOrDefault()?.ToString(), Name = key.Name } },
            KeyType.QUICKDIAL => new OneHubDirectCallFavoriteContent { PhoneNumber = key.DirectCallTargetnumber },
            _ => null
        }
    };
}
