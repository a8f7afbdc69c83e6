/*
 * Builds the pluggable service that hosts the orchestration controller. Service registration adds
 * a configuration accessor whose connection string is decrypted with the "Aws" parameter-store
 * settings. That accessor is then resolved at once to validate the orchestration endpoints, and
 * the endpoint URLs are printed. Controllers, the bound configuration and the proxy are then
 * registered. Endpoint mapping routes incoming requests to those controllers.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using Newtonsoft.Json;

using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.CloudLink.Broker.EndpointHandler;
using Dratavo.CloudLink.Broker.Utils;
using Dratavo.NetCore.Web;

namespace Dratavo.CloudLink.Broker.Orchestration;

internal static class OrchestrationStartup
{
    public static IPluggableService Create()
    {
        IPluggableService service = new PluggableServiceBuilder()
                                    .WithServices(
                                        (context, services) =>
                                            {
                                                // This factory runs when the accessor is first
                                                // resolved, and that first resolution happens a few
                                                // lines below.
                                                services.AddSingleton(_ => new ConfigurationAccessor(
                                                    DecryptionUtility.DecryptText(
                                                        context.Configuration.GetSection("DatabaseConfiguration")
                                                            .Get<DatabaseConfiguration>()!.ConnectionString.Value,
                                                        context.Configuration.GetSection("Aws").Get<CloudParameterStoreConfiguration>())));

                                                // The null-forgiving operator means a missing
                                                // section is not reported here; the first member
                                                // access on the result would throw.
                                                OrchestrationConfiguration orchestrationConfiguration = context.Configuration
                                                                                                               .GetSection("OrchestrationConfiguration")
                                                                                                               .Get<OrchestrationConfiguration>()!;

                                                // The temporary provider forces decryption and
                                                // endpoint validation to run during registration
                                                // rather than on a first request.
                                                services.BuildServiceProvider().GetRequiredService<ConfigurationAccessor>()
                                                        .ValidateEndpoints(orchestrationConfiguration);

                                                OrchestrationConfiguration urlConfiguration = context.Configuration.GetSection("OrchestrationConfiguration").Get<OrchestrationConfiguration>()!;
                                                // Only the four URLs are printed, so the user name,
                                                // password, client id and secret stay out of the
                                                // console output.
                                                Console.WriteLine($"Urls used for orchestration: {JsonConvert.SerializeObject(new { urlConfiguration.AuthorizationEndpoint, urlConfiguration.DiscoveryEndpoint, urlConfiguration.ConfigurationEndpoint, urlConfiguration.ClientCertificatesEndpoint })}");

                                                _ = services.AddControllers();
                                                // The controller and the proxy share this one bound
                                                // instance.
                                                services.AddSingleton<OrchestrationConfiguration>(orchestrationConfiguration);
                                                // Registered as a singleton so the proxy's cached
                                                // token and expiry survive across requests.
                                                _ = services.AddSingleton<OrchestrationProxy>();
                                            })
                                    .WithEndpoints((context, endpoints) => endpoints.MapControllers())
                                    .Build();

        return service;
    }
}
