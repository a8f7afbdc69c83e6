/*
 * Collects sync output as one item set per content tag, creating each set on first request, and
 * can absorb another result into itself.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Cache.Orchestration;

public class CachesSyncResults<TItem> : ICachesSyncResults<TItem>
{
    private Dictionary<CacheContentTagId, HashSet<TItem>> results = new();

    public HashSet<TItem> GetResultHashSet(CacheContentTagId tagId)
    {
        if (!results.TryGetValue(tagId, out var result))
        {
            result = new HashSet<TItem>();
            results[tagId] = result;
        }

        return result;
    }

    /// <summary>
    /// Shared tags are unioned, then removed from the source, and the source's remaining sets are
    /// moved over by reference. Example: this {A:{1}} and source {A:{2},B:{3}} become
    /// {A:{1,2},B:{3}}, leaving the source {B:{3}}.
    /// </summary>
    public void Devour(CachesSyncResults<TItem> resultToDevour)
    {
        if (resultToDevour is null)
        {
            return;
        }

        foreach (var result in results)
        {
            if (resultToDevour.results.Remove(result.Key, out var resultToDevourValue))
            {
                result.Value.UnionWith(resultToDevourValue);
            }
        }

        foreach (var resultToDevourValue in resultToDevour.results)
        {
            results[resultToDevourValue.Key] = resultToDevourValue.Value;
        }
    }
}
