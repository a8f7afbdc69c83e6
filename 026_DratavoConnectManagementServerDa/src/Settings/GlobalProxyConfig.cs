using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// Stored setting: the proxy outgoing HTTP calls go through, with the hosts that bypass it.
/// </summary>
public class GlobalProxyConfig
{
    /// <summary>
    /// JsonPropertyName overrides the serializer's naming policy, so stored settings always use
    /// these exact keys.
    /// </summary>
    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    [JsonPropertyName("address")]
    public string Address { get; set; }

    [JsonPropertyName("port")]
    public int Port { get; set; }

    [JsonPropertyName("requireAuthentication")]
    public bool RequireAuthentication { get; set; }

    [JsonPropertyName("username")]
    public string Username { get; set; }

    [JsonPropertyName("password")]
    public string Password { get; set; }

    /// <summary>
    /// Has no initialiser, so it is null when the stored JSON lacks the key.
    /// </summary>
    [JsonPropertyName("domainExceptions")]
    public List<string> DomainExceptions { get; set; }

    [JsonPropertyName("testConnectionAddress")]
    public string TestConnectionAddress { get; set; }
}
