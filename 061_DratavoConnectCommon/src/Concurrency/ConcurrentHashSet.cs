/*
 * Thread-safe set built on ConcurrentDictionary with ignored byte values; Add and Remove return
 * whether the set changed. They hide rather than override the base members, so calls through a
 * dictionary-typed reference reach the dictionary versions.
 */
using System.Collections.Concurrent;
using JetBrains.Annotations;
/// <summary>
///     A thread safe hash set
/// </summary>
namespace Dratavo.Connect.Common.Concurrency;

[PublicAPI]
public class ConcurrentHashSet<T> : ConcurrentDictionary<T, byte>
{
    public new bool Add(T key)
    {
        return TryAdd(key, 0);
    }

    public bool Contains(T key)
    {
        return ContainsKey(key);
    }

    public new bool Remove(T key)
    {
        return TryRemove(key, out _);
    }

    public HashSet<T> ToHashSet()
    {
        return new HashSet<T>(Keys);
    }
}
