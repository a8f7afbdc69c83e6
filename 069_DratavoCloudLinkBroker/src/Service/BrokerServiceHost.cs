/*
 * Starts one web host that combines the broker's pluggable services, picking the active ones from
 * the command-line arguments. Each service type is registered with a lazy factory. Every hosting
 * phase (app configuration, service registration, middleware, endpoints) walks the same fixed
 * list, and a service that is not selected is replaced by an EmptyPluggableService. Because the
 * lazies cache their result, a selected service is the same instance in every phase, so state it
 * keeps between phases carries over. Run blocks until the host stops.
 */
using Dratavo.CloudLink.Broker.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.WindowsServices;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.CloudLink.Broker.Service
{
    using Dratavo.NetCore.Web;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Hosting.WindowsServices;
    using System.Reflection;
    using Utils;

    internal static class BrokerServiceHost
    {
        /// <summary>
        /// One entry per startup type; Dictionary.Add throws if a type is registered twice.
        /// </summary>
        private static readonly Dictionary<Type, Lazy<IPluggableService>> Services = new Dictionary<Type, Lazy<IPluggableService>>();

        static BrokerServiceHost()
        {
            Add(typeof(Authorization.AuthorizationStartup), Authorization.AuthorizationStartup.Create);
            Add(typeof(DiscoveryService.DiscoveryServiceStartup), DiscoveryService.DiscoveryServiceStartup.Create);
            Add(typeof(Proxy.ProxyStartup), Proxy.ProxyStartup.Create);
            Add(typeof(HealthCheck.HealthCheckStartup), HealthCheck.HealthCheckStartup.Create);
            Add(typeof(AuthorizationService.AuthorizationServiceStartup), AuthorizationService.AuthorizationServiceStartup.Create);
            Add(typeof(Orchestration.OrchestrationStartup), Orchestration.OrchestrationStartup.Create);
            Add(typeof(Broker.BlockedCloudLinkConnectionManager.BlockedCloudLinkConnectionManagerStartup), Broker.BlockedCloudLinkConnectionManager.BlockedCloudLinkConnectionManagerStartup.Create);
        }

        public static void Run(string[] args)
        {
            // With no arguments, every service is selected, using the names produced by GetName.
            if (args.Length == 0)
            {
                args = new[]
                {
                    GetName(typeof(DiscoveryService.DiscoveryServiceStartup)),
                    GetName(typeof(Orchestration.OrchestrationStartup)),
                    GetName(typeof(Authorization.AuthorizationStartup)),
                    GetName(typeof(AuthorizationService.AuthorizationServiceStartup)),
                    GetName(typeof(HealthCheck.HealthCheckStartup)),
                    GetName(typeof(Proxy.ProxyStartup)),
                    GetName(typeof(Broker.BlockedCloudLinkConnectionManager.BlockedCloudLinkConnectionManagerStartup)),
                };
            }

            // Arguments are trimmed and compared ignoring case, so " proxy" selects the Proxy
            // service. Duplicates collapse, and names that match no registered type have no
            // effect.
            var set = new HashSet<string>(
                from t in args
                select t.Trim(), StringComparer.InvariantCultureIgnoreCase);

            var host = new WebHostBuilder()
                .ConfigureServices((ctx, s) => { s.AddCloudConfiguration(ctx); s.AddRouting(); })
                .ConfigureAppConfiguration((context, config) =>
                {
                    Action<IPluggableService> action = s => s.ConfigureAppConfiguration(context, config);
                    ForEachService(action);
                })
                .ConfigureAppConfiguration((ctx, config) =>
                {
                    // Added after the plugins' own configuration sources, so values in
                    // appsettings.json win where keys collide.
                    config.AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);
                })
                .ConfigureServices((context, services) =>
                {
                    Action<IPluggableService> action = s => s.ConfigureServices(context, services);
                    ForEachService(action);
                })
                .ConfigureKestrelServer()
                .Configure((context, app) =>
                {
                    // Routing comes before the plugins' middleware and endpoints are mapped after
                    // it, so plugin middleware runs between route matching and endpoint execution.
                    app.UseRouting();
                    void routing(IPluggableService s) => s.ConfigureApplication(context, app);

                    ForEachService(routing);

                    app.UseEndpoints(endpoints =>
                    {
                        void options(IPluggableService s) => s.ConfigureEndpoints(context, endpoints);

                        ForEachService(options);
                    });
                })
                .Build();

            // Both branches block until the host shuts down.
            if (WindowsServiceHelpers.IsWindowsService())
            {
                host.RunAsService();
            }
            else
            {
                host.Run();
            }

            // Called from the builder lambdas during Build, after the set is filled. Each call for
            // an unselected type creates a new EmptyPluggableService.
            IPluggableService Get(Type type) => set.Contains(GetName(type)) ? Services[type].Value : new EmptyPluggableService();

            // This order, not the order of args or of the static constructor, decides the order in
            // which services configure themselves in every phase.
            void ForEachService(Action<IPluggableService> action)
            {
                action(Get(typeof(DiscoveryService.DiscoveryServiceStartup)));
                action(Get(typeof(AuthorizationService.AuthorizationServiceStartup)));
                action(Get(typeof(Authorization.AuthorizationStartup)));
                action(Get(typeof(Orchestration.OrchestrationStartup)));
                action(Get(typeof(HealthCheck.HealthCheckStartup)));
                action(Get(typeof(Proxy.ProxyStartup)));
                action(Get(typeof(Broker.BlockedCloudLinkConnectionManager.BlockedCloudLinkConnectionManagerStartup)));
            }
        }

        /// <summary>
        /// Removes the suffix by length alone, so ProxyStartup becomes Proxy; every registered type
        /// name needs to end in Startup.
        /// </summary>
        public static string GetName(MemberInfo type) => type.Name.Substring(0, type.Name.Length - "Startup".Length);

        private static void Add(Type type, Func<IPluggableService> configuration)
        {
            // The factory runs at most once, on the first read of Value.
            Services.Add(type, new Lazy<IPluggableService>(configuration));
        }
    }
}
