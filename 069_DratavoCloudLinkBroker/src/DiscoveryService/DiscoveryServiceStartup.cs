/*
 * Registers the discovery service components. It binds the DiscoveryServiceConfiguration section
 * and copies its fields into the options object. It also adds the HTTP client factory, a memory
 * cache and three singletons (token generator, broadcast handler and discovery handler), so each
 * is shared as one instance across the application.
 */
using System.Net.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.CloudLink.Broker.AccessTokenHandler;
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.CloudLink.Broker.DiscoveryService.HttpHandlers;
using Dratavo.NetCore.Web;

namespace Dratavo.CloudLink.Broker.DiscoveryService
{
    internal static class DiscoveryServiceStartup
    {
        public static IPluggableService Create()
        {
            return new PluggableServiceBuilder()
            .WithServices((context, services) =>
            {
                var configuration = context.Configuration.GetSection(nameof(DiscoveryServiceConfiguration)).Get<DiscoveryServiceConfiguration>();
                // Only the eight properties listed here reach the options. The section must exist,
                // because a missing section leaves configuration null and this copy throws when
                // the options are first resolved.
                services.Configure<DiscoveryServiceConfiguration>(s =>
                {
                    s.AddConnectionInfoEndpoint = configuration.AddConnectionInfoEndpoint;
                    s.ClientId = configuration.ClientId;
                    s.ClientSecret = configuration.ClientSecret;
                    s.DeleteConnectionInfoEndpoint = configuration.DeleteConnectionInfoEndpoint;
                    s.Enabled = configuration.Enabled;
                    s.GetConnectionInfoEndpoint = configuration.GetConnectionInfoEndpoint;
                    s.Scope = configuration.Scope;
                    s.TokenEndpoint = configuration.TokenEndpoint;
                });
                services.AddHttpClient();
                services.AddMemoryCache();
                services.AddSingleton<IAccessTokenGenerator, AccessTokenGenerator>();
                services.AddSingleton<BroadcastHandler.IBrokerBroadcastHandler, BroadcastHandler.BrokerBroadcastHandler>();
                // As a singleton, the discovery handler keeps the single HttpClient it creates in
                // its constructor for the life of the application.
                services.AddSingleton<IDiscoveryServiceHandler, DiscoveryServiceHandler>();
            })
            .Build();
        }
    }
}
