namespace Dratavo.Connect.Common.DataStructures;

/// <summary>
/// One-to-one map that can be looked up from either side. Thread-safe: every member takes the
/// same lock, so both directions always agree.
/// </summary>
public class BiDictionary<TFirst, TSecond>
    where TFirst : notnull
    where TSecond : notnull
{
    private readonly Dictionary<TFirst, TSecond> firstToSecond = new();
    private readonly Dictionary<TSecond, TFirst> secondToFirst = new();
    private readonly object sync = new();

    /// <summary>
    /// Adds the pair; throws ArgumentException when either side is already mapped.
    /// </summary>
    public void Add(TFirst first, TSecond second)
    {
        if (!TryAdd(first, second))
        {
            throw new ArgumentException($"Duplicate mapping {first} <-> {second}");
        }
    }

    /// <summary>
    /// Adds the pair unless either side is already mapped; returns whether it was added.
    /// </summary>
    public bool TryAdd(TFirst first, TSecond second)
    {
        lock (sync)
        {
            if (firstToSecond.ContainsKey(first) || secondToFirst.ContainsKey(second))
            {
                return false;
            }

            firstToSecond.Add(first, second);
            secondToFirst.Add(second, first);
            return true;
        }
    }

    public bool ContainsByFirst(TFirst first)
    {
        lock (sync) return firstToSecond.ContainsKey(first);
    }

    public bool ContainsBySecond(TSecond second)
    {
        lock (sync) return secondToFirst.ContainsKey(second);
    }

    public bool TryGetByFirst(TFirst first, out TSecond second)
    {
        lock (sync) return firstToSecond.TryGetValue(first, out second!);
    }

    public bool TryGetBySecond(TSecond second, out TFirst first)
    {
        lock (sync) return secondToFirst.TryGetValue(second, out first!);
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unknown key.
    /// </summary>
    public TSecond GetByFirst(TFirst first)
    {
        lock (sync) return firstToSecond[first];
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unknown key.
    /// </summary>
    public TFirst GetBySecond(TSecond second)
    {
        lock (sync) return secondToFirst[second];
    }

    /// <summary>
    /// Removes the pair holding first; returns false when it was not mapped.
    /// </summary>
    public bool RemoveByFirst(TFirst first)
    {
        lock (sync)
        {
            if (!firstToSecond.Remove(first, out var second))
            {
                return false;
            }

            secondToFirst.Remove(second);
            return true;
        }
    }

    /// <summary>
    /// Replaces the whole content with the given pairs (keyed by the first side).
    /// </summary>
    public void ClearAndPopulate(IDictionary<TFirst, TSecond> pairs)
    {
        lock (sync)
        {
            firstToSecond.Clear();
            secondToFirst.Clear();
            foreach (var (first, second) in pairs)
            {
                firstToSecond.Add(first, second);
                secondToFirst.Add(second, first);
            }
        }
    }

    /// <summary>
    /// A snapshot of the pairs, taken under the lock.
    /// </summary>
    public IEnumerable<(TFirst First, TSecond Second)> Enumerate()
    {
        lock (sync) return firstToSecond.Select(kvp => (kvp.Key, kvp.Value)).ToList();
    }
}
