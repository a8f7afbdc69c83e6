namespace Dratavo.Connect.Common.DataStructures;

/// <summary>
/// Maps each key to the group it belongs to, and each group to its keys. Thread-safe: every member
/// takes the same lock.
/// </summary>
public class BiGroupDictionary<TKey, TGroup>
    where TKey : notnull
    where TGroup : notnull
{
    private readonly Dictionary<TKey, TGroup> keyToGroup = new();
    private readonly Dictionary<TGroup, HashSet<TKey>> groupToKeys = new();
    private readonly object sync = new();

    /// <summary>
    /// Throws ArgumentException when the key already has a group.
    /// </summary>
    public void Add(TKey key, TGroup group)
    {
        if (!TryAdd(key, group))
        {
            throw new ArgumentException($"Key {key} already has a group");
        }
    }

    public bool TryAdd(TKey key, TGroup group)
    {
        lock (sync)
        {
            if (!keyToGroup.TryAdd(key, group))
            {
                return false;
            }

            if (!groupToKeys.TryGetValue(group, out var keys))
            {
                groupToKeys[group] = keys = new HashSet<TKey>();
            }

            keys.Add(key);
            return true;
        }
    }

    public bool TryGetValue(TKey key, out TGroup group)
    {
        lock (sync) return keyToGroup.TryGetValue(key, out group!);
    }

    /// <summary>
    /// Removes the key from its group; returns false when the key was unknown.
    /// </summary>
    public bool RemoveByKey(TKey key, out TGroup group)
    {
        lock (sync)
        {
            if (!keyToGroup.Remove(key, out group!))
            {
                return false;
            }

            var keys = groupToKeys[group];
            keys.Remove(key);
            if (keys.Count == 0)
            {
                groupToKeys.Remove(group);
            }

            return true;
        }
    }
}
