/*
 * Holds the agent's certificate sets in memory, keyed by configuration identifier, and exposes
 * them through IDictionary. The constructor fills a private Dictionary once from
 * ConfigurationCertificatesAccessor.Read(). Each member after that works on that Dictionary alone.
 * Additions, removals and replacements made here are therefore not written back to configuration,
 * and later configuration changes are not picked up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dratavo.NetCore.X509.Abstractions;

namespace Dratavo.CloudLink.GrpcServer.Services.CertificateManagement
{
    /// <summary>
    /// An IDictionary implementation backed by a local entry dictionary loaded from configuration on construction.
    /// </summary>
    public class AgentCertificatesCollection : IDictionary<string, CryptographyCertificates>
    {
        private readonly ConfigurationCertificatesAccessor _configurationCertificates;
        /// <summary>
        /// Starts empty, so the constructor's Add calls cannot collide, because Read returns a
        /// Dictionary whose keys are already unique.
        /// </summary>
        private readonly Dictionary<string, CryptographyCertificates> _cache = new Dictionary<string, CryptographyCertificates>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AgentCertificatesCollection"/> class.
        /// </summary>
        /// <param name="configurationCertificates">The configuration certificates.</param>
        public AgentCertificatesCollection(ConfigurationCertificatesAccessor configurationCertificates)
        {
            _configurationCertificates = configurationCertificates ?? throw new ArgumentNullException(nameof(configurationCertificates));

            // Read opens and parses the configuration file, so malformed stored Base64 or JSON
            // makes construction throw.
            foreach (var configCert in _configurationCertificates.Read())
            {
                _cache.Add(configCert.Key, configCert.Value);
            }
        }

        /// <inheritdoc />
        public CryptographyCertificates this[string key]
        {
            // The getter throws KeyNotFoundException for an unknown key; the setter adds a missing
            // key or replaces the existing value.
            get => _cache[key];
            set => _cache[key] = value;
        }

        /// <inheritdoc />
        public ICollection<string> Keys => _cache.Keys;

        /// <inheritdoc />
        public ICollection<CryptographyCertificates> Values => _cache.Values;

        /// <inheritdoc />
        public int Count => _cache.Count;

        /// <inheritdoc />
        public bool IsReadOnly => false;

        /// <inheritdoc />
        public void Add(string key, CryptographyCertificates value)
        {
            _cache.Add(key, value);
        }

        /// <inheritdoc />
        public void Add(KeyValuePair<string, CryptographyCertificates> item)
        {
            // Like the two-argument Add, this throws ArgumentException when the key is already
            // present.
            _cache.Add(item.Key, item.Value);
        }

        /// <inheritdoc />
        public void Clear()
        {
            _cache.Clear();
        }

        /// <inheritdoc />
        public bool Contains(KeyValuePair<string, CryptographyCertificates> item)
        {
            // Goes through the Dictionary's ICollection implementation, which finds the key and
            // then compares the stored value with the default equality comparer.
            return _cache.Contains(item);
        }

        /// <inheritdoc />
        public bool ContainsKey(string key)
        {
            return _cache.ContainsKey(key);
        }

        /// <inheritdoc />
        public void CopyTo(KeyValuePair<string, CryptographyCertificates>[] array, int arrayIndex)
        {
            foreach (var item in _cache)
            {
                // Writes Count entries in enumeration order, starting at arrayIndex. An array with
                // fewer free slots throws IndexOutOfRangeException after the entries that fit are
                // written.
                array[arrayIndex++] = new KeyValuePair<string, CryptographyCertificates>(item.Key, item.Value);
            }
        }

        /// <inheritdoc />
        public IEnumerator<KeyValuePair<string, CryptographyCertificates>> GetEnumerator()
        {
            return _cache.GetEnumerator();
        }

        /// <inheritdoc />
        public bool Remove(string key)
        {
            return _cache.Remove(key);
        }

        /// <inheritdoc />
        public bool Remove(KeyValuePair<string, CryptographyCertificates> item)
        {
            // Removes by key alone and does not compare the value in item, so a pair whose value
            // differs still removes the stored entry.
            return _cache.Remove(item.Key);
        }

        /// <inheritdoc />
        public bool TryGetValue(string key, out CryptographyCertificates value)
        {
            // Success is judged by the value rather than by the lookup result, so a key stored
            // with a null value returns false.
            _cache.TryGetValue(key, out value);
            return value != null;
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
