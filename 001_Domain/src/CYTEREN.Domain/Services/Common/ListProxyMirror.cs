using DynamicData;

namespace CYTEREN.Domain.Services.Common;

/// <summary>
/// Keeps a cache of newer entries in step with the entries of an older list proxy: an entry is made once and kept
/// while the proxy holds it; what changes later reaches it through the older entry's streams.
/// </summary>
internal static class ListProxyMirror
{
    public static IDisposable MirrorInto<TSource, TEntry>(this IObservable<IChangeSet<TSource>> source, Func<TSource, string> keySelector,
        SourceCache<TEntry, string> entries, Func<TSource, TEntry> createEntry) where TSource : notnull where TEntry : notnull =>
        source.AddKey(keySelector)
            .Subscribe(changes => entries.Edit(updater =>
            {
                foreach (var change in changes)
                {
                    if (change.Reason == ChangeReason.Remove)
                    {
                        updater.RemoveKey(change.Key);
                    }
                    else if (!updater.Lookup(change.Key).HasValue)
                    {
                        updater.AddOrUpdate(createEntry(change.Current));
                    }
                }
            }));
}
