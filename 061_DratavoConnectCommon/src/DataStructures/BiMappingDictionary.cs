namespace Dratavo.Connect.Common.DataStructures;

/// <summary>
/// A many-to-many map that can be read from either side: each key has a set of values and each
/// value the set of keys that map to it. Not thread safe.
/// </summary>
public class BiMappingDictionary<TKey, TValue> where TKey : notnull where TValue : notnull
{
    private readonly Dictionary<TKey, HashSet<TValue>> valuesByKey = new();
    private readonly Dictionary<TValue, HashSet<TKey>> keysByValue = new();

    public void Add(TKey key, TValue value)
    {
        // Both maps are updated together so the pair can be found from either side. Adding a pair
        // that already exists changes nothing, because both sets ignore duplicates.
        GetOrAdd(valuesByKey, key).Add(value);
        GetOrAdd(keysByValue, value).Add(key);
    }

    /// <summary>
    /// The out set is the one stored in the map, so changing it bypasses the reverse map.
    /// </summary>
    public bool TryGetValue(TKey key, out HashSet<TValue> values) => valuesByKey.TryGetValue(key, out values);

    public bool TryGetKeys(TValue value, out HashSet<TKey> keys) => keysByValue.TryGetValue(value, out keys);

    public List<TKey> GetAllKeys() => valuesByKey.Keys.ToList();

    public List<TValue> GetAllValues() => keysByValue.Keys.ToList();

    public bool RemoveByKey(TKey key, out HashSet<TValue> values)
    {
        if (!valuesByKey.Remove(key, out values)) return false;
        // Each value loses this key from its key set, and a value left with no keys is dropped.
        foreach (var value in values) RemoveFrom(keysByValue, value, key);
        return true;
    }

    public bool RemoveByValue(TValue value, out HashSet<TKey> keys)
    {
        if (!keysByValue.Remove(value, out keys)) return false;
        foreach (var key in keys) RemoveFrom(valuesByKey, key, value);
        return true;
    }

    public void Clear()
    {
        valuesByKey.Clear();
        keysByValue.Clear();
    }

    private static HashSet<TItem> GetOrAdd<TOwner, TItem>(Dictionary<TOwner, HashSet<TItem>> map, TOwner owner) where TOwner : notnull
    {
        if (!map.TryGetValue(owner, out var set)) map[owner] = set = new HashSet<TItem>();
        return set;
    }

    private static void RemoveFrom<TOwner, TItem>(Dictionary<TOwner, HashSet<TItem>> map, TOwner owner, TItem item) where TOwner : notnull
    {
        // Emptied sets are removed so GetAllKeys and GetAllValues list only entries that still
        // have a pair.
        if (map.TryGetValue(owner, out var set) && set.Remove(item) && set.Count == 0) map.Remove(owner);
    }
}
