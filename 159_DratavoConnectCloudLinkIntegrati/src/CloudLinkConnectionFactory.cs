using Microsoft.Extensions.DependencyInjection;
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.CertificateManagement;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.DirectoryServices;
using Dratavo.CloudLink.Abstractions.Heartbeat;
using Dratavo.CloudLink.Abstractions.Transport;
using Dratavo.CloudLink.Client.CertificateManagement;
using Dratavo.CloudLink.Client.DirectoryServices;
using Dratavo.CloudLink.Client.Heartbeat;
using Dratavo.CloudLink.Client.Transport;
using Dratavo.CloudLink.NetStandard;
using Dratavo.Connect.CloudLinkIntegration.Serializer;
using Dratavo.NetStandard.Abstractions;
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.CloudLinkIntegration;

/// <summary>
/// Represents a factory for creating Cloud Link Agent connections.
/// </summary>
/// <param name="configurationProvider">The configuration provider.</param>
public class CloudLinkConnectionFactory(ICloudLinkConfigurationProvider configurationProvider) : ICloudLinkConnectionFactory
{
    private JsonBinarySerializer JsonBinarySerializer { get; } = new JsonBinarySerializer();
    private ICloudLinkConfigurationProvider ConfigurationProvider { get; } = configurationProvider;
    private ITransportServiceFactory TransportFactory { get; set; }

    /// <summary>
    /// Initializes the factory.
    /// </summary>
    public void Initialize()
    {
        // Until this runs, every Create method throws InvalidOperationException, so the factory
        // must be initialized before any per-agent service is requested.
        TransportFactory = CreateTransportServiceFactory();
    }

    /// <summary>
    /// Sets the proxy configuration.
    /// </summary>
    /// <param name="proxyAddress">The proxy address.</param>
    /// <param name="domainExceptions">The domain exceptions.</param>
    public void SetProxyConfiguration(string proxyAddress, List<string> domainExceptions)
    {
        // Process-scoped environment variables are read by the gRPC transport, so this affects
        // every connection the process opens later, not only this factory's.
        Environment.SetEnvironmentVariable("grpc_proxy", proxyAddress, EnvironmentVariableTarget.Process);
        // A null or empty list becomes null, which removes no_grpc_proxy; otherwise the domains
        // are joined with commas, e.g. ["a.local","b.local"] gives "a.local,b.local".
        string exceptioins = domainExceptions is null || domainExceptions.Count == 0 ? null : string.Join(',', domainExceptions);
        Environment.SetEnvironmentVariable("no_grpc_proxy", exceptioins, EnvironmentVariableTarget.Process);
    }

    /// <summary>
    /// Creates a transport service.
    /// </summary>
    /// <param name="claId">The Cloud Link Agent ClaId.</param>
    /// <returns>An instance of <see cref="ITransportService"/>.</returns>
    public ITransportService CreateTransportService(string claId)
    {
        if (TransportFactory is null)
        {
            throw new InvalidOperationException("CloudLinkAgentConnectionService is not initialized");
        }

        // A null, empty or whitespace ClaId is rejected before it reaches the transport factory.
        if (string.IsNullOrWhiteSpace(claId))
        {
            throw new ArgumentException("ClaId is required", nameof(claId));
        }

        return TransportFactory.Create(claId);
    }

    /// <summary>
    /// Creates a certificate rotation manager.
    /// </summary>
    /// <param name="claId">The Cloud Link Agent ClaId.</param>
    /// <returns>An instance of <see cref="ICertificateRotationManager"/>.</returns>
    public ICertificateRotationManager CreateCertificateRotationManager(string claId)
    {
        // Each call builds a new transport service, so these per-agent services do not share one
        // transport instance.
        return new CertificateRotationManager(CreateTransportService(claId));
    }

    /// <summary>
    /// Creates a heartbeat service.
    /// </summary>
    /// <param name="claId">The Cloud Link Agent ClaId.</param>
    /// <returns>An instance of <see cref="IHeartbeatService"/>.</returns>
    public IHeartbeatService CreateHeartbeatService(string claId)
    {
        return new HeartbeatService(CreateTransportService(claId));
    }

    /// <summary>
    /// Creates a Remote ADCS Manager service.
    /// </summary>
    /// <param name="claId">The Cloud Link Agent ClaId.</param>
    /// <returns>An instance of <see cref="IRemoteAdcsManagerService"/>.</returns>
    public IRemoteAdcsManagerService CreateRemoteAdcsManagerService(string claId)
    {
        return new RemoteAdcsManagerService(CreateTransportService(claId));
    }

    /// <summary>
    /// Creates a Remote Context service.
    /// </summary>
    /// <param name="claId">The Cloud Link Agent ClaId.</param>
    /// <returns>An instance of <see cref="IRemoteContextService"/>.</returns>
    public IRemoteContextService CreateRemoteContextService(string claId)
    {
        return new RemoteContextService(CreateTransportService(claId));
    }

    private ITransportServiceFactory CreateTransportServiceFactory()
    {
        var transportFactory = new CloudLinkTransportFactory(() => CloudLinkTransportUtils.CreateDefaultCertificateStoreConfiguration());
        // The serializer and messenger delegates take the agent id, so certificates, broker
        // details and tokens are looked up per agent through the configuration provider.
        return new GrpcTransportServiceFactory(CreateSerializer, (id) =>
        {
            return transportFactory.CreateMessengerClient(() => ConfigurationProvider.GetBrokerDetails(id), () => ConfigurationProvider.GetAuthorizationTokenAsync(id));
        }, new TransportResponseLogger());
    }

    private IBinarySerializer CreateSerializer(string claId)
    {
        // The agent's active certificates are read when the serializer is built; a serializer
        // keeps the set it was given.
        var certificates = ConfigurationProvider.GetClaActiveCerts(claId);
        return new BinarySerializerWithCertificatesCryptography(JsonBinarySerializer, certificates);
    }
}
