/*
 * Caches the single connection configuration returned by ISabhaService, storing it under a fixed
 * key. The load goes through a client authenticated with a built-in service identity. The base
 * cache decides when PopulateItems runs, and the refresh timeout comes from the configuration
 * class, one hour by default.
 */
using System;
using System.Security.Claims;
using System.Security.Principal;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Configuration;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Service.Contracts.Sabha;

namespace Dratavo.HelpDesk.Service.Client.Caching
{
    public class SabhaConnectionCacheConfiguration
    {
        [ConfigurationSetting("SabhaConnectionCacheConfiguration.ConnectionRefreshTimeSpan")]
        public TimeSpan ConnectionRefreshTimeSpan { get; set; } = new TimeSpan(1, 0, 0);
    }

    public class SabhaConnectionCacheProvider : BaseCacheProvider<int, SabhaConnectionConfig>, ISabhaConnectionCacheProvider
    {
        /// <summary>
        /// The service returns one configuration, so every read and write uses this single key.
        /// </summary>
        private const int CacheKey = 1;

        public SabhaConnectionCacheProvider(IServiceClientFactory serviceClientFactory, ITokenGenerator tokenGenerator, SabhaConnectionCacheConfiguration cacheConfig)
            : base(serviceClientFactory, tokenGenerator, cacheConfig.ConnectionRefreshTimeSpan)
        {
        }

        protected override void PopulateItems()
        {
            // The client is disposed after each load attempt, whether or not the request succeeds.
            using (var serviceClient = CreateSabhaServiceClient())
            {
                try
                {
                    var sabhaConnection = serviceClient.GetConnectionAsync().GetAwaiter().GetResult();
                    CachedItems[CacheKey] = sabhaConnection;
                    // Set only after a successful fetch; a failed request is logged and leaves the
                    // cache unpopulated.
                    PopulateMethodCalled = true;
                    Log.DebugFormat("Sabha connection {0} loaded", sabhaConnection.ClientId);
                }
                catch (RestRequestException e)
                {
                    Log.Error("Failed to obtain Sabha Connecition.", e);
                }
            }
        }

        private ISabhaService CreateSabhaServiceClient()
        {
            // The token is generated for this service identity with its Service claim, not for any
            // caller.
            var identity = new ClaimsIdentity(new GenericIdentity("SabhaCacheProvider"));
            identity.AddClaim(new Claim("Service", "Sabha"));
            var token = TokenGenerator.GenerateHelpDeskToken(identity);
            var client = ServiceClientFactory.CreateServiceClient<ISabhaService>();
            client.Connection.ApplyToken(token);
            return client;
        }
    }
}
