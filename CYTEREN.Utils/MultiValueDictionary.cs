// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System.Collections.Generic;

namespace CYTEREN.Utils;

/// <summary>A dictionary of value sets: a key stays as long as its set holds a value.</summary>
public class MultiValueDictionary<TKey, TValue> : Dictionary<TKey, HashSet<TValue>>
{
    public void Add(TKey key, TValue value)
    {
        if (!TryGetValue(key, out var values))
        {
            values = new HashSet<TValue>();
            base.Add(key, values);
        }

        values.Add(value);
    }

    public bool Remove(TKey key, TValue value)
    {
        if (!TryGetValue(key, out var values) || !values.Remove(value))
        {
            return false;
        }

        if (values.Count == 0)
        {
            Remove(key);
        }

        return true;
    }
}
