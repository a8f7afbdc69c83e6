/*
 * Wraps a ClientSupplier in an in-memory cache keyed by client id, with a sliding expiration taken
 * from configuration. The wrapped delegate is called only on a cache miss.
 */
using Microsoft.Extensions.Caching.Memory;
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.IdentityServer4.Models;
using System;
using System.Threading.Tasks;

namespace Dratavo.CloudLink.Broker.AuthorizationService
{
    internal sealed class CachedClientSupplierDecorator
    {
        private readonly IMemoryCache _cache;
        private readonly ClientSupplier _clientSupplier;

        private readonly AuthorizationServiceConfiguration _configuration;

        public CachedClientSupplierDecorator(IMemoryCache cache, ClientSupplier clientSupplier, AuthorizationServiceConfiguration configuration)
        {
            _clientSupplier = clientSupplier ?? throw new ArgumentNullException(nameof(clientSupplier));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        public async Task<Client?> FindClientById(string clientId)
        {
            // A null result from the inner supplier is cached as well, so an unknown id is not
            // looked up again until its entry expires. Example: with 300 seconds of sliding
            // expiration, a hit at second 200 moves the expiry to second 500.
            if (!_cache.TryGetValue(clientId, out Client? client))
            {
                var client2 = await _clientSupplier.Invoke(clientId).ConfigureAwait(false);
                client = client2;
                _cache.Set(
                    key: clientId,
                    value: client,
                    options: new MemoryCacheEntryOptions().SetSlidingExpiration(TimeSpan.FromSeconds(_configuration.ClientCacheSlidingExpirationSeconds)));
            }

            return client;
        }
    }
}
