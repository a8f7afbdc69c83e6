using Dratavo.CloudLink.Abstractions.CertificateManagement;
using Dratavo.CloudLink.Abstractions.DirectoryServices;
using Dratavo.CloudLink.Abstractions.Heartbeat;
using Dratavo.CloudLink.Abstractions.Transport;
using System.Collections.Generic;

namespace Dratavo.Connect.CloudLinkIntegration;

/// <summary>
/// Represents a factory for creating Cloud Link Agent connections.
/// </summary>
public interface ICloudLinkConnectionFactory
{
    /// <summary>
    /// Initializes the factory.
    /// </summary>
    void Initialize();

    /// <summary>
    /// Sets the proxy configuration.
    /// </summary>
    /// <param name="proxyAddress">The proxy address.</param>
    /// <param name="domainExceptions">The domain exceptions.</param>
    void SetProxyConfiguration(string proxyAddress, List<string> domainExceptions);

    /// <summary>
    /// Creates a transport service.
    /// </summary>
    /// <param name="claId">The Cloud Link Agent ClaId.</param>
    /// <returns>An instance of <see cref="ITransportService"/>.</returns>
    ITransportService CreateTransportService(string claId);

    /// <summary>
    /// Creates a certificate rotation manager.
    /// </summary>
    /// <param name="claId">The Cloud Link Agent ClaId.</param>
    /// <returns>An instance of <see cref="ICertificateRotationManager"/>.</returns>
    ICertificateRotationManager CreateCertificateRotationManager(string claId);

    /// <summary>
    /// Creates a heartbeat service.
    /// </summary>
    /// <param name="claId">The Cloud Link Agent ClaId.</param>
    /// <returns>An instance of <see cref="IHeartbeatService"/>.</returns>
    IHeartbeatService CreateHeartbeatService(string claId);

    /// <summary>
    /// Creates a Remote ADCS Manager service.
    /// </summary>
    /// <param name="claId">The Cloud Link Agent ClaId.</param>
    /// <returns>An instance of <see cref="IRemoteAdcsManagerService"/>.</returns>
    IRemoteAdcsManagerService CreateRemoteAdcsManagerService(string claId);

    /// <summary>
    /// Creates a Remote Context service.
    /// </summary>
    /// <param name="claId">The Cloud Link Agent ClaId.</param>
    /// <returns>An instance of <see cref="IRemoteContextService"/>.</returns>
    IRemoteContextService CreateRemoteContextService(string claId);
}
