using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Dratavo.CloudLink.Abstractions.CertificateManagement;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.Heartbeat;
using Dratavo.CloudLink.Abstractions.Transport;
using Dratavo.CloudLink.GrpcServer.Extensions;
using Dratavo.CloudLink.GrpcServer.Services.CertificateManagement;
using Dratavo.CloudLink.GrpcServer.Services.HeartBeatService;
using Dratavo.CloudLink.NetStandard;
using Dratavo.CloudLink.Server;
using Dratavo.CloudLink.Server.CertificateManagement;
using Dratavo.CloudLink.Server.DirectoryServices;
using Dratavo.CloudLink.Server.HeartbeatService;
using Dratavo.CloudLink.Services.Api.Services;
using Dratavo.CloudLink.Services.Api.Services.Implementation;
using Dratavo.CloudLinkAgent.NetCore.AppConfig;
using Dratavo.CloudLinkAgent.NetCore.Setup;
using Dratavo.DirectoryServices;
using Dratavo.NetCore.X509.Abstractions;
using Dratavo.NetStandard.Abstractions;
using Dratavo.NetStandard.Http;
using Dratavo.NetStandard.Json;

namespace Dratavo.CloudLink.GrpcServer
{
    /// <summary>
    /// The CloudLink agent: connects to the broker named in the "outbound" section of
    /// Dratavo.CloudLink.GrpcServer.dll.config and answers its requests until stopped.
    /// The agent (broker entry name) is the first argument, or the first entry.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // GetSection returns null when the section is absent, and the next line then fails.
            var outbound = (BrokerConfigurationSection)ConfigurationManager.GetSection("outbound");
            // The agent is the first argument that does not start with "-", so host switches are
            // skipped. With no such argument and no broker entries at all, First() throws and the
            // process stops before the host exists.
            var agent = args.FirstOrDefault(a => !a.StartsWith("-", StringComparison.Ordinal))
                        ?? outbound.Brokers.Cast<BrokerConfigurationElement>().First().Name;
            // The entry's value is Base64 of UTF-8 JSON. Invalid Base64 or JSON throws here,
            // before any service is registered or started.
            var data = JsonConvert.DeserializeObject<CloudLinkAgentConfigurationData>(
                Encoding.UTF8.GetString(Convert.FromBase64String(outbound.Brokers[agent].Value)));

            // A single AgentCertificatesCollection instance is registered once and exposed again
            // as IDictionary through a factory, so both resolve to the same object. The serializer
            // takes a delegate and looks that dictionary up on each use rather than capturing it
            // at construction. CertificateRotationManager is shared behind both of its interfaces
            // in the same way. The broker's root certificate is looked up by subject name in the
            // LocalMachine Root store; the name defaults to "CloudLink" unless
            // BrokerRootCertificate is set. The empty Configure call supplies an application
            // pipeline, without which the web host refuses to build.
            Host.CreateDefaultBuilder(args)
                .UseWindowsService()
                .ConfigureWebHostDefaults(web => web.ConfigureServices((context, services) => services
                    .AddSingleton(LoggingUtils.CloudLinkLogger(context))
                    .AddSingleton(data)
                    .AddSingleton((ITransportConfiguration)ConfigurationManager.GetSection("transport"))
                    .AddSingleton(new ConfigurationCertificatesAccessor(agent))
                    .AddSingleton<AgentCertificatesCollection>()
                    .AddSingleton<IDictionary<string, CryptographyCertificates>>(sp => sp.GetRequiredService<AgentCertificatesCollection>())
                    .AddSingleton<ICloudLinkAgentBinarySerializer>(sp => new CloudLinkAgentBinarySerializer(new JsonBinarySerializer(),
                        () => sp.GetRequiredService<IDictionary<string, CryptographyCertificates>>()))
                    .AddSingleton(new HttpClientCollection<int>())
                    .AddSingleton<CachedAuthorizationTokenSupplier>()
                    .AddSingleton<ServerAuthorizationTokenSupplier>(sp => sp.GetRequiredService<CachedAuthorizationTokenSupplier>().GetAuthorizationTokenResponse)
                    .AddSingleton<BrokerUriSupplier>(() => new Uri(data.BrokerEndpoint))
                    .AddSingleton<CloudLinkAgentNodeIdSupplier>(() => Environment.MachineName)
                    .AddSingleton<CloudLinkAgentCertificateCollectionSupplier>(sp => sp.GetRequiredService<ConfigurationCertificatesAccessor>().GetCloudLinkAgentConfigurationCertificates)
                    .AddSingleton(new CloudLinkTransportFactory(() => new[]
                    {
                        new CertificateStoreSearchConfiguration(System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine,
                            System.Security.Cryptography.X509Certificates.StoreName.Root, System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName,
                            context.Configuration["BrokerRootCertificate"] ?? "CloudLink")
                    }))
                    .AddSingleton<Services.CertificateManagement.TaskScheduler>()
                    .AddSingleton<CertificateRotationManager>()
                    .AddSingleton<ICertificateRotationManager>(sp => sp.GetRequiredService<CertificateRotationManager>())
                    .AddSingleton<IClaCertificateRotationManager>(sp => sp.GetRequiredService<CertificateRotationManager>())
                    .AddSingleton<ICertificateRevocationCheckerService, CertificateRevocationCheckerService>()
                    .AddSingleton<IHeartbeatService, HeartbeatService>()
                    .AddSingleton<ILdapTimeoutSettings>(new Services.DirectoryServices.LdapTimeoutSettings(context.Configuration))
                    .AddSingleton<IDirectoryService, LdapService>()
                    .AddSingleton<ILdapConnectionHashProvider, LdapConnectionHashProvider>()
                    .AddSingleton<ILdapConnectionInfoRepository, LdapConnectionInfoRepository>()
                    .AddSingleton<Abstractions.Directory.IDirectoryService, Services.DirectoryServices.DirectoryService>()
                    .AddSingleton<Abstractions.DirectoryServices.IRemoteContextService, Services.RemoteDirectoryServices.RemoteContextService>()
                    .AddSingleton(new BrokerServerActions().AddHeartbeatRemoteActions().AddCertificateManagementRemoteActions().AddDirectoryServicesRemoteActions())
                    .AddHostedService<BrokerServer>())
                    .Configure(_ => { }))
                .Build()
                .Run();
        }
    }
}
