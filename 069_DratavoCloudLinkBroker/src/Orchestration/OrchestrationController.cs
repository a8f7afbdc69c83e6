/*
 * Forwards agent discovery, certificate configuration and client-certificate lookups from three
 * authorized routes under "orchestration" to the orchestration service. Each action takes an
 * endpoint template from the configuration and hands it to the shared proxy. The proxy obtains and
 * attaches the bearer token and deserializes the remote JSON that is returned to the caller.
 */
using System.Net.Http.Headers;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Broker.Abstractions;

namespace Dratavo.CloudLink.Broker.Orchestration;

/// <summary>
/// Controller used to discover and configure agents and their certificates through the orchestration service.
/// </summary>
[Authorize]
[ApiController]
[Route("orchestration")]
public sealed class OrchestrationController : ControllerBase
{
    private readonly OrchestrationConfiguration _configuration;
    private readonly OrchestrationProxy _proxy;

    public OrchestrationController(OrchestrationConfiguration configuration, OrchestrationProxy proxy)
    {
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _proxy = proxy ?? throw new ArgumentNullException(nameof(proxy));
    }

    /// <summary>
    /// The proxy's GET helper escapes the route identifier and formats it into the discovery
    /// template, so the template needs a {0} placeholder.
    /// </summary>
    [HttpGet("discover/{agentIdentifier}")]
    public async Task<CloudLinkDiscoveryResponse> Discover(string agentIdentifier)
    {
        CloudLinkDiscoveryResponse result
            = await _proxy.Get<CloudLinkDiscoveryResponse>(_configuration.DiscoveryEndpoint, agentIdentifier);

        return result;
    }

    [HttpPut("configure")]
    public async Task Configure(CloudLinkConfigurationRequest request)
    {
        // Serialized as JSON with exactly these two property names; the agent identifier goes in
        // the URL, not the body.
        var body = new { EncryptionCertificate = request.AgentEncryptionCertificate, SigningCertificate = request.AgentSigningCertificate };

        // The identifier is escaped and formatted here because VoidRequest sends to the endpoint
        // as given, without substituting anything.
        string endpoint = string.Format(_configuration.ConfigurationEndpoint, Uri.EscapeDataString(request.AgentIdentifier));
        await _proxy.VoidRequest(HttpMethod.Put, endpoint, body);
    }

    /// <summary>
    /// Same path as Discover, using the client-certificates template instead.
    /// </summary>
    [HttpGet("certificates/{agentIdentifier}")]
    public async Task<CloudLinkClientCertificatesResponse> GetClientCertificates(string agentIdentifier)
    {
        CloudLinkClientCertificatesResponse result
            = await _proxy.Get<CloudLinkClientCertificatesResponse>(
                _configuration.ClientCertificatesEndpoint,
                agentIdentifier);

        return result;
    }
}
