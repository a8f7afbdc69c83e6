/*
 * Builds the pluggable service that hosts the gRPC proxy. The services callback registers gRPC
 * with a receive-size limit, the proxy configuration section, authorization, the broker dispatcher
 * and its client and server factories, and a connection guard. The endpoints callback maps
 * MessageService as the only gRPC endpoint. The size limit and the choice of guard are fixed once,
 * when services are registered.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.CloudLink.Broker.Proxy.BrokerDispatcher;
using Dratavo.CloudLink.Broker.Service;
using Dratavo.NetCore.Web;

namespace Dratavo.CloudLink.Broker.Proxy
{
    internal static class ProxyStartup
    {
        public static IPluggableService Create()
        {
            var builder = new PluggableServiceBuilder();

            _ = builder.WithServices((context, services) =>
            {
                // This sets a process-wide environment variable, so it applies to anything in the
                // process that reads GRPC_DNS_RESOLVER afterwards.
                Environment.SetEnvironmentVariable(variable: "GRPC_DNS_RESOLVER", value: "native");
                // A temporary provider is built from the registrations made so far, only to
                // resolve ConfigurationExtensions for decrypting settings below.
                var service = services.BuildServiceProvider()
                    .GetService<Abstractions.ConfigurationExtensions>();
                Abstractions.ProxyConfiguration configuration = context.Configuration.GetSection(key: "ProxyConfiguration").Get<Abstractions.ProxyConfiguration>();
                // MaxStreamSize is in megabytes. Empty or missing gives 4, meaning 4 MiB, while 16
                // gives 1024*1024*16 = 16,777,216 bytes. A non-numeric value makes Convert.ToInt32
                // throw.
                int maxStreamLength = string.IsNullOrEmpty(context.Configuration[key: "MaxStreamSize"]) ? 4 : Convert.ToInt32(context.Configuration[key: "MaxStreamSize"]);

                _ = services.AddGrpc(options =>
                {
                    options.EnableDetailedErrors = true;
                    options.MaxReceiveMessageSize = 1024 * 1024 * maxStreamLength;
                });

                // Every registration here is a singleton, so one dispatcher, one authorization
                // instance and one guard are shared by all calls.
                _ = services.AddSingleton(configuration);
                _ = services.AddSingleton<FileSystemAccess>();
                _ = services.AddSingleton<ProxyAuthorization>();

                _ = services.AddSingleton<IBrokerDispatcherClientFactory, BrokerDispatcherClientFactory>();
                _ = services.AddSingleton<IBrokerDispatcherServerFactory, BrokerDispatcherServerFactory>();
                _ = services.AddSingleton<IBrokerDispatcher, BrokerDispatcher.BrokerDispatcher>();

                // bool.TryParse ignores case. Any decrypted text other than "true" or "false"
                // leaves connectionBlockingDisabled false, so the blocking ConnectionGuard is
                // registered.
                _ = bool.TryParse(service.DecryptText(configuration.ConnectionBlockingDisabled), out bool connectionBlockingDisabled);
                if (connectionBlockingDisabled)
                {
                    _ = services.AddSingleton<IConnectionGuard, DisabledConnectionGuard>();
                }
                else
                {
                    _ = services.AddSingleton<IConnectionGuard, ConnectionGuard>();
                }
            });

            _ = builder.WithEndpoints((context, endpoints) =>
            {
                _ = endpoints.MapGrpcService<MessageService>();
            });

            return builder.Build();
        }
    }
}
