/*
 * Builds the view of a CloudLink agent with the credentials and endpoints it uses to connect. Ids
 * and names come from the agent entity, endpoints come from the connection info, and the client
 * secret is passed in as plain text. CloudLinkBrokerView holds a single broker address.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.CloudLink;

namespace Dratavo.Connect.ManagementServer.WebEntities.CloudLink;

public class CloudLinkAgentView
{
    public CloudLinkAgentView() { }

    /// <summary>
    /// The secret comes from the caller rather than the entity. cla.ApiClient is dereferenced, so a
    /// null ApiClient throws here.
    /// </summary>
    public CloudLinkAgentView(CloudLinkAgent cla, CloudLinkAgentConnectionInfo connectionInfo, string plainClientSecret)
    {
        Id = cla.Id;
        IsActive = cla.IsActive;
        AgentName = cla.Name;
        AgentClientId = cla.ApiClient.ClientId;
        AgentClientSecret = plainClientSecret;
        // Application and Scope are fixed strings, not read from the entity, so every view built
        // by this constructor reports the same two values.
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

    [JsonProperty("agentName")]
    [JsonPropertyName("agentName")]
    public string? AgentName { get; set; }

    [JsonProperty("agentClientId")]
    [JsonPropertyName("agentClientId")]
    public string? AgentClientId { get; set; }
    
    [JsonProperty("agentClientSecret")]
    [JsonPropertyName("agentClientSecret")]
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

public class CloudLinkBrokerView
{
    [JsonProperty("address")]
    [JsonPropertyName("address")]
    public string Address { get; set; }
}
