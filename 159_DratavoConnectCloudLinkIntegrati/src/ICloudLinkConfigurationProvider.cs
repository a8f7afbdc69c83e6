using Dratavo.CloudLink.Abstractions.Data;
using System.Threading.Tasks;

namespace Dratavo.Connect.CloudLinkIntegration;

/// <summary>
/// Represents a provider of Cloud Link Agent configuration.
/// </summary>
public interface ICloudLinkConfigurationProvider
{
    /// <summary>
    /// Retrieves the certificates of a Cloud Link Agent.
    /// </summary>
    /// <param name="claId">The Cloud Link Agent ClaId.</param>
    /// <returns>The certificates of a Cloud Link Agent.</returns>
    CloudLinkAgentCertificates GetClaActiveCerts(string claId);

    /// <summary>
    /// Retrieves the broker details of a Cloud Link Agent.
    /// </summary>
    /// <param name="claId">The Cloud Link Agent ClaId.</param>
    /// <returns>The broker details of a Cloud Link Agent.</returns>
    BrokerEndpointDetails GetBrokerDetails(string claId);

    /// <summary>
    /// Retrieves the authorization token of a Cloud Link Agent.
    /// </summary>
    /// <param name="claId">The Cloud Link Agent ClaId.</param>
    /// <returns>The authorization token of a Cloud Link Agent.</returns>
    Task<AuthorizationTokenResponse> GetAuthorizationTokenAsync(string claId);
}
