/*
 * Wraps another broker collection, caching its reads for a fixed lifetime and passing writes
 * straight through. Cache keys join the class name, method name and argument, so GetBroker(7) is
 * stored under "CloudLinkBrokerCachedCollectionGetBroker7". Writes evict nothing, so cached reads
 * can return the old values until their lifetime runs out.
 */
using Microsoft.Extensions.Caching.Memory;
using Dratavo.TelnoNex.Persistence.Abstractions;
using Dratavo.NetStandard.Abstractions.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dratavo.TelnoNex.Persistence.CloudLink
{
    internal sealed class CloudLinkBrokerCachedCollection : ICloudLinkBrokerCollection
    {
        private readonly ICloudLinkBrokerCollection _brokerCollection;
        private readonly TimeSpan _cacheLifetime;
        private readonly IMemoryCache _cache;
        private const string Prefix = nameof(CloudLinkBrokerCachedCollection);

        public CloudLinkBrokerCachedCollection(
            ICloudLinkBrokerCollection brokerCollection,
            IMemoryCache cache,
            TimeSpan cacheLifetime)
        {
            _brokerCollection = brokerCollection ?? throw new ArgumentNullException(nameof(brokerCollection));
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
            _cacheLifetime = cacheLifetime;
        }

        /// <summary>
        /// The identifier is treated as a broker name: the cached FindIdByName finds the id, then
        /// the cached GetBroker loads the broker, and an unknown name gives null.
        /// </summary>
        public CloudLinkBroker SingleOrDefault(string identifier) => WithId(identifier, GetBroker);

        public void Update(string identifier, CloudLinkBroker data) => _brokerCollection.Update(identifier, data);

        public bool Delete(string identifier) => _brokerCollection.Delete(identifier);

        /// <summary>
        /// Cached separately for each take:skip pair, so All(10, 0) and All(10, 20) get their own
        /// entries.
        /// </summary>
        public IEnumerable<IEntity<CloudLinkBroker>> All(int take, int skip) =>
            _cache.GetValue(
                GetCacheKey(nameof(All), $"{take}:{skip}"),
                () => _brokerCollection.All(take, skip),
                _cacheLifetime);

        public string Create(CloudLinkBroker data) => _brokerCollection.Create(data);

        /// <summary>
        /// GetIdByName and FindIdByName use different key groups, so a cached int and a cached int?
        /// for the same name never collide.
        /// </summary>
        public int GetIdByName(string name) => _cache.GetValue(
            GetCacheKey(nameof(GetIdByName), name),
            () => _brokerCollection.GetIdByName(name),
            _cacheLifetime);

        public int? FindIdByName(string name) => _cache.GetValue(
            GetCacheKey(nameof(FindIdByName), name),
            () => _brokerCollection.FindIdByName(name),
            _cacheLifetime);

        public CloudLinkBroker GetBroker(int id) => _cache.GetValue(
            GetCacheKey(nameof(GetBroker), $"{id}"),
            () => _brokerCollection.GetBroker(id),
            _cacheLifetime);

        public CloudLinkBroker RecordToBroker(IDataRecord record) => _brokerCollection.RecordToBroker(record);

        /// <summary>
        /// Filters the cached All result in memory, so the predicate sees only the page that take
        /// and skip select.
        /// </summary>
        public IEnumerable<IEntity<CloudLinkBroker>> Where(
            Func<IEntity<CloudLinkBroker>, bool> predicate,
            int take,
            int skip) => All(take, skip).Where(predicate);

        private static string GetCacheKey(string group, string uniqueToken) => Prefix + group + uniqueToken;

        private T WithId<T>(string name, Func<int, T> operation)
        {
            var id = FindIdByName(name);
            return id.HasValue
                ? operation(id.Value)
                : default;
        }
    }
}
