/*
 * Stores LDAP connection settings in memory under a key derived from them, so that a later request
 * can refer to the settings by that key alone.
 */
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices;
using System;
using System.Runtime.Caching;

namespace Dratavo.CloudLink.Services.Api.Services.Implementation
{
    internal class LdapConnectionInfoRepository : ILdapConnectionInfoRepository
    {
        /// <summary>
        /// Static, so every repository instance shares one cache.
        /// </summary>
        private static readonly ObjectCache Cache = new MemoryCache(nameof(LdapConnectionInfoRepository));

        private const int DefaultCacheDurationInHours = 12;

        private readonly ILdapConnectionHashProvider _connectionHashProvider;

        public LdapConnectionInfoRepository(ILdapConnectionHashProvider connectionHashProvider)
        {
            _connectionHashProvider = connectionHashProvider;
        }

        public string Add(LdapConnectionInfo ldapConnectionInfo)
        {
            // Entries stay for 12 hours after their last use.
            return Add(ldapConnectionInfo, TimeSpan.FromHours(DefaultCacheDurationInHours));
        }

        public LdapConnectionInfo GetByKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("Cannot be null, empty or whitespace", nameof(key));
            }

            // Returns null when the key is unknown or its entry has expired.
            return Cache.Get(key) as LdapConnectionInfo;
        }

        internal string Add(LdapConnectionInfo ldapConnectionInfo, TimeSpan cacheDuration)
        {
            if (ldapConnectionInfo == null)
            {
                throw new ArgumentNullException(nameof(ldapConnectionInfo));
            }

            // The key comes from ILdapConnectionHashProvider, so settings that are identical apart
            // from the password produce the same key.
            var hash = _connectionHashProvider.GetHash(ldapConnectionInfo);

            var item = new CacheItem(hash, ldapConnectionInfo);

            // MemoryCache.Add leaves an existing entry with the same key in place. Re-adding
            // matching settings therefore keeps the first stored object and its password, while
            // still returning the key.
            Cache.Add(item, new CacheItemPolicy { SlidingExpiration = cacheDuration });

            return hash;
        }
    }
}
