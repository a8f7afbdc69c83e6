/*
 * Base for cache providers that load their data through service clients. It holds the client
 * factory and token generator that derived providers use to build authenticated clients, and it
 * passes the refresh timeout to the underlying cache.
 */
using System;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Caching;
using Dratavo.HelpDesk.Framework.Security.Clients;

namespace Dratavo.HelpDesk.Service.Client.Caching
{
    public abstract class BaseCacheProvider<TKey, TValue> : AbstractCacheProvider<TKey, TValue>
    {
        protected IServiceClientFactory ServiceClientFactory { get; }
        protected ITokenGenerator TokenGenerator { get; }

        protected BaseCacheProvider(IServiceClientFactory serviceClientFactory, ITokenGenerator tokenGenerator, TimeSpan cacheRefreshTimeout)
            : base(cacheRefreshTimeout)
        {
            ServiceClientFactory = serviceClientFactory ?? throw new ArgumentNullException(nameof(serviceClientFactory));
            TokenGenerator = tokenGenerator ?? throw new ArgumentNullException(nameof(tokenGenerator));
        }
    }
}
