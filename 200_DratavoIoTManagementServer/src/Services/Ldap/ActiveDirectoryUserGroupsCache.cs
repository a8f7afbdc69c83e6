/*
 * Keeps a per-SID, in-memory cache of a user's group list, so repeated group lookups need not
 * query the directory again. The constructor fixes one sliding expiration for every entry, and
 * TryGet and Set both lock on the same MemoryCache instance.
 */
using Microsoft.Extensions.Caching.Memory;

namespace Dratavo.IoT.ManagementServer.Services.Ldap;

public class ActiveDirectoryUserGroupsCache
{
    private readonly MemoryCacheEntryOptions cacheEntryOptions;
    private readonly MemoryCache userGroupsCache = new(new MemoryCacheOptions());

    public ActiveDirectoryUserGroupsCache(TimeSpan expiration)
    {
        // Sliding means each read of an entry restarts its window, so an entry is dropped only
        // after going unread for this long.
        cacheEntryOptions = new MemoryCacheEntryOptions { SlidingExpiration = expiration };
    }

    public bool TryGet(string userPrincipalSid, out List<GroupPrincipal>? cachedGroups)
    {
        if (cacheEntryOptions is null)
        {
            cachedGroups = null;
            return false;
        }

        lock (userGroupsCache)
        {
            return userGroupsCache.TryGetValue(userPrincipalSid, out cachedGroups);
        }
    }

    public void Set(string userPrincipalSid, List<GroupPrincipal> groups)
    {
        if (cacheEntryOptions is null)
        {
            return;
        }

        lock (userGroupsCache)
        {
            userGroupsCache.Set(userPrincipalSid, groups, cacheEntryOptions);
        }
    }
}
