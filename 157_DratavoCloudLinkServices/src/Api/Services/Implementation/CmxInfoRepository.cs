/*
 * Keeps CmxInfo objects in one shared in-memory cache keyed by their UniqueCharacteristic text, so
 * the key Add returns can later be passed to GetByKey.
 */
using System;
using System.Configuration;
using System.Runtime.Caching;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CmxServices.Requests;

namespace Dratavo.CloudLink.Services.Api.Services.Implementation
{
    public class CmxInfoRepository : ICmxInfoRepository
    {
        private static readonly MemoryCache Cache = new MemoryCache(nameof(CmxInfoRepository));

        /// <summary>
        /// Read once as hours from the CacheExpiryTimeInHrs setting; each read of an entry restarts
        /// its sliding window.
        /// </summary>
        private static readonly TimeSpan _cacheExpiryTimeout = TimeSpan.FromHours(Convert.ToDouble(ConfigurationManager.AppSettings["CacheExpiryTimeInHrs"]));

        public string Add(CmxInfo cmxInfo)
        {
            if (cmxInfo == null)
            {
                throw new ArgumentNullException(nameof(cmxInfo));
            }

            var key = cmxInfo.UniqueCharacteristic.ToString();
            // If the key is already cached, MemoryCache.Add keeps the old entry, but the key is
            // still returned.
            Cache.Add(new CacheItem(key, cmxInfo), new CacheItemPolicy
            {
                SlidingExpiration = _cacheExpiryTimeout
            });
            return key;
        }

        public CmxInfo GetByKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("Cannot be null, empty or whitespace", nameof(key));
            }

            // A missing or expired key yields null.
            return Cache[key] as CmxInfo;
        }
    }
}
