/*
 * Shows a cloud link agent with its client credentials and connection endpoints. The constructor
 * takes values from three sources: the stored agent record, its connection info, and a plain
 * client secret passed in separately. It also sets fixed application and scope strings.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.CloudLink;

namespace Dratavo.IoT.ManagementServer.WebEntities.CloudLink;
public class CloudLinkAgentView
{
    public CloudLinkAgentView()
    {

    }

    /// <summary>
    /// The secret comes from the caller, not from the agent record, and is stored as given.
    /// cla.ApiClient is dereferenced, so an agent whose ApiClient is null throws.
    /// </summary>
    public CloudLinkAgentView(CloudLinkAgent cla, CloudLinkAgentConnectionInfo connectionInfo, string plainClientSecret)
    {
        Id = cla.Id;
        IsActive = cla.IsActive;
        AgentName = cla.Name;
        AgentClientId = cla.ApiClient.ClientId;
        AgentClientSecret = plainClientSecret;
        // Every agent gets the same Application and Scope constants. The parameterless constructor
        // leaves both null.
        Application = "Connect";
        Scope = "CloudLinkAgent";
        AuthorizationEndpoint = connectionInfo.AuthorizationEndpoint;
        ConfigurationEndpoint = connectionInfo.ConfigurationEndpoint;
    }

    [JsonProperty("id")]
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonProperty("isActive")]
    [JsonPropertyName("isActive")]
    public bool IsActive { get; set; }

    [JsonProperty("agentName")] [JsonPropertyName("agentName")]
    public string? AgentName { get; set; }

    [JsonProperty("agentClientId")] [JsonPropertyName("agentClientId")]
    public string? AgentClientId { get; set; }

    [JsonProperty("agentClientSecret")] [JsonPropertyName("agentClientSecret")]
    public string? AgentClientSecret { get; set; }

    [JsonProperty("application")]
    [JsonPropertyName("application")]
    public string? Application { get; set; }

    [JsonProperty("authorizationEndpoint")]
    [JsonPropertyName("authorizationEndpoint")]
    public string? AuthorizationEndpoint { get; set; }

    [JsonProperty("configurationEndpoint")]
    [JsonPropertyName("configurationEndpoint")]
    public string? ConfigurationEndpoint { get; set; }

    [JsonProperty("scope")]
    [JsonPropertyName("scope")]
    public string? Scope { get; set; }
}
