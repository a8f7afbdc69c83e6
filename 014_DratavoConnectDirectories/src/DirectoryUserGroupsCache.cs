using System;
using System.Collections.Generic;
using Microsoft.Extensions.Caching.Memory;

namespace Dratavo.Connect.Directories;

/// <summary>
/// Class that caches user groups for a given period of time
/// </summary>
public class DirectoryUserGroupsCache
{
    #region Private fields
    /// <summary>
    /// Built once in the constructor and never reassigned, so the null checks below never take the
    /// early exit.
    /// </summary>
    private readonly MemoryCacheEntryOptions cacheEntryOptions;
    /// <summary>
    /// Each instance owns its own MemoryCache, so two caches never share entries and Clear affects
    /// only this one.
    /// </summary>
    private readonly MemoryCache userGroupsCache = new MemoryCache(new MemoryCacheOptions());
    #endregion

    public DirectoryUserGroupsCache(TimeSpan expiration)
    {
        // Sliding expiration: every hit on an entry pushes its expiry forward by this span, so a
        // user whose groups are read often can keep a stale list indefinitely.
        cacheEntryOptions = new MemoryCacheEntryOptions()
        {
            SlidingExpiration = expiration
        };
    }

    /// <summary>
    /// Retrieves cached principal's groups
    /// </summary>
    /// <param name="userPrincipalSid">principal</param>
    /// <param name="cachedGroups">Cached groups that were found. The value is <c>null</c> if the cache has expired as well.</param>
    /// <returns>True if there is cache entry found, otherwise false</returns>
    public bool TryGet(string userPrincipalSid, out List<Models.GroupPrincipal>? cachedGroups)
    {
        if (cacheEntryOptions == null)
        {
            cachedGroups = null;
            return false;
        }
        // Reads and writes are serialized on the cache object so that a Set and a Clear never
        // interleave with a lookup.
        lock (userGroupsCache)
        {
            // A hit returns the very list that was stored, so callers that change it change the
            // cached copy too.
            if (userGroupsCache.TryGetValue(userPrincipalSid, out cachedGroups))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Caches principal's groups
    /// </summary>
    /// <param name="userPrincipalSid">principal</param>
    /// <param name="groups">groups to cache</param>
    public void Set(string userPrincipalSid, List<Models.GroupPrincipal> groups)
    {
        if (cacheEntryOptions == null)
        {
            return;
        }
        lock (userGroupsCache)
        {
            // Setting an existing key replaces the stored list and restarts its sliding window.
            userGroupsCache.Set(userPrincipalSid, groups, cacheEntryOptions);
        }
    }

    /// <summary>
    /// Wipes all currently cached entries for user groups
    /// </summary>
    public void Clear()
    {
        lock (userGroupsCache)
        {
            userGroupsCache?.Clear();
        }
    }
}
