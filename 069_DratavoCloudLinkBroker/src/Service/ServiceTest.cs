/*
 * Runs a reduced broker with only the orchestration, authorization service and authorization
 * plugins. Each is created fresh through its Create method instead of being taken from
 * BrokerServiceHost's registry. Unlike the full host, it uses ConfigureDefaultKestrelHost and adds
 * neither the cloud configuration nor appsettings.json.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.CloudLink.Broker.AuthorizationService;
using Dratavo.NetCore.Web;
using Dratavo.NetCore.Web.Extended;

namespace Dratavo.CloudLink.Broker.Service
{
    using Orchestration;
    using Authorization;

    internal static class ServiceTest
    {
        public static void Run()
        {
            var orchestration = OrchestrationStartup.Create();
            var authorization = AuthorizationStartup.Create();
            var authorizationService = AuthorizationServiceStartup.Create();

            new WebHostBuilder().ConfigureDefaultKestrelHost("CloudLinkBroker", "DRATAVO")
                .ConfigureServices((context, services) =>
                {
                    orchestration.ConfigureServices(context, services);
                    authorizationService.ConfigureServices(context, services);
                    authorization.ConfigureServices(context, services);
                })
                .Configure((context, app) =>
                {
                    // Authorization middleware sits between routing and endpoints, and only
                    // orchestration maps endpoints here.
                    app.UseRouting();
                    authorization.ConfigureApplication(context, app);
                    authorizationService.ConfigureApplication(context, app);
                    app.UseEndpoints(endpoints => { orchestration.ConfigureEndpoints(context, endpoints); });
                })
                .Build()
                .Run();
        }
    }
}
