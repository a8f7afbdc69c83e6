/*
 * Caches each user's group list, keyed by SID, in an in-process MemoryCache whose entries use a
 * sliding expiration. TryGet, Set and Clear each lock the cache instance before touching it, so
 * calls from several threads do not interleave.
 */
using Microsoft.Extensions.Caching.Memory;
using Dratavo.IoT.Directories.Models;

namespace Dratavo.IoT.Directories;

public class DirectoryUserGroupsCache(TimeSpan expiration)
{
    /// <summary>
    /// With a sliding expiration of five minutes, each successful TryGet restarts the five-minute
    /// window, and an entry left unread that long is dropped.
    /// </summary>
    private readonly MemoryCacheEntryOptions? cacheEntryOptions = new() { SlidingExpiration = expiration };
    private readonly MemoryCache userGroupsCache = new(new MemoryCacheOptions());

    public bool TryGet(string userPrincipalSid, out List<GroupPrincipal>? cachedGroups)
    {
        if (cacheEntryOptions == null)
        {
            cachedGroups = null;
            return false;
        }

        lock (userGroupsCache)
        {
            if (userGroupsCache.TryGetValue(userPrincipalSid, out cachedGroups))
            {
                return true;
            }
        }

        return false;
    }

    public void Set(string userPrincipalSid, List<GroupPrincipal> groups)
    {
        if (cacheEntryOptions == null)
        {
            return;
        }

        lock (userGroupsCache)
        {
            userGroupsCache.Set(userPrincipalSid, groups, cacheEntryOptions);
        }
    }

    public void Clear()
    {
        lock (userGroupsCache)
        {
            userGroupsCache?.Clear();
        }
    }
}
