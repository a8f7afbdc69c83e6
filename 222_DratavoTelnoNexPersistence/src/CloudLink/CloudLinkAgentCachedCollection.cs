using Microsoft.Extensions.Caching.Memory;
using Dratavo.TelnoNex.Persistence.Abstractions;
using Dratavo.NetStandard.Abstractions.Entities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Dratavo.TelnoNex.Persistence.CloudLink
{
    internal sealed class CloudLinkAgentCachedCollection : ICloudLinkAgentCollection
    {
        private const string Prefix = nameof(CloudLinkAgentCachedCollection);
        private const string IdKey = "id";
        private const string NameKey = "name";
        private const string ClientIdKey = "clientId";
        /// <summary>
        /// This field is static, so each new instance overwrites the lifetime for every instance.
        /// </summary>
        private static TimeSpan _cacheLifetime; //Define the timespan in which objects should be cached in memory.
        private readonly ICloudLinkAgentCollection _collection;
        private readonly IMemoryCache _cache;
        private readonly ConcurrentDictionary<string, byte> _secondaryKeys = new ConcurrentDictionary<string, byte>();

#nullable enable

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudLinkAgentCachedCollection"/> class with the provided collection.
        /// </summary>
        /// <param name="collection">The collection to which to add caching to.</param>
        /// <param name="cache">The memory cache instance to use to cache the collection's content.</param>
        /// <param name="cacheLifetime">The timespan in which objects should be cached in memory.</param>
        [ExcludeFromCodeCoverage]
        public CloudLinkAgentCachedCollection(ICloudLinkAgentCollection collection, IMemoryCache cache, TimeSpan cacheLifetime)
        {
            _collection = collection ?? throw new ArgumentNullException(nameof(collection));
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
            _cacheLifetime = cacheLifetime;
        }

#nullable restore

        public CloudLinkAgent SingleOrDefault(string identifier)
        {
            // Blank identifiers are rejected before the cache is read, so they never get a cache
            // entry.
            if (string.IsNullOrWhiteSpace(identifier))
            {
                throw new ArgumentException(nameof(identifier));
            }

            return _cache.GetValue(GetCacheKey(IdKey, identifier), () => _collection.SingleOrDefault(identifier), _cacheLifetime);
        }

        public IEnumerable<IEntity<CloudLinkAgent>> All(int take, int skip)
        {
            // This lock is redundant, because GetValue already locks on the same cache object.
            lock ((_cache))
            {
                // Each take and skip pair is cached separately, for example "0:50" and "50:50".
                var key = GetCacheKey(nameof(All), $"{take}:{skip}");
                _secondaryKeys.TryAdd(key, 0);
                return _cache.GetValue(key, () => _collection.All(take, skip), _cacheLifetime);
            }
        }

        public IEntity<CloudLinkAgent>? SingleOrDefaultByClientId(string clientId)
        {
            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentException(ClientIdKey);
            }

            var key = GetCacheKey(ClientIdKey, clientId);
            _secondaryKeys.TryAdd(key, 0);
            return _cache.GetValue(key, () => _collection.SingleOrDefaultByClientId(clientId), _cacheLifetime);
        }

        public IEntity<CloudLinkAgent>? SingleOrDefaultByName(string name)
        {
            // No check on name, and a null name yields the same key as an empty one.
            var key = GetCacheKey(NameKey, name);
            _secondaryKeys.TryAdd(key, 0);
            return _cache.GetValue(key, () => _collection.SingleOrDefaultByName(name), _cacheLifetime);
        }

        /// <inheritdoc />
        public string Create(CloudLinkAgent data)
        {
            // Nothing is cached on create; the first read then loads the new agent.
            return _collection.Create(data);
        }

        /// <inheritdoc />
        public void Update(string identifier, CloudLinkAgent data)
        {
            _collection.Update(identifier, data);
            // Only the entry keyed by id is refreshed; the entries keyed by name, client id and
            // the paged lists are removed and reload on the next read.
            _cache.Set(GetCacheKey(IdKey, identifier), data, _cacheLifetime);
            RemoveSecondaryEntries();
        }

        /// <inheritdoc />
        public bool Delete(string identifier)
        {
            // The entry is removed before the delete, so a read running at the same time can cache
            // the agent again.
            _cache.Remove(GetCacheKey(IdKey, identifier));
            var deleted = _collection.Delete(identifier);
            RemoveSecondaryEntries();
            return deleted;
        }

        private void RemoveSecondaryEntries()
        {
            foreach (var key in _secondaryKeys.Keys)
            {
                _secondaryKeys.TryRemove(key, out _);
                _cache.Remove(key);
            }
        }

        /// <inheritdoc />
        public IEnumerable<IEntity<CloudLinkAgent>> Where(Func<IEntity<CloudLinkAgent>, bool> predicate, int take, int skip)
        {
            // The predicate filters one cached page only, not the whole table.
            return All(take, skip).Where(predicate);
        }

        /// <summary>
        /// Group and token are joined with no separator, so different pairs can produce equal keys.
        /// </summary>
        private static string GetCacheKey(string group, string uniqueToken) => Prefix + group + uniqueToken;
    }
}
