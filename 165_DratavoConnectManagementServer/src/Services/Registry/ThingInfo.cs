/*
 * Describes one device as the registry sends it, with each property bound to a camelCase JSON name
 * and nested inside ThingNetworkInfo. It carries network identity, credentials and token endpoint
 * URLs, plus a certificate expiry flag.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.Services.Registry;

public class ThingInfo
{
    [JsonPropertyName("uuid")]
    public string Uuid { get; set; }

    [JsonPropertyName("type")]
    public string Type { get; set; }

    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("macAddress")]
    public string MacAddress { get; set; }

    [JsonPropertyName("ipAddress")]
    public string IpAddress { get; set; }

    [JsonPropertyName("ipv6")]
    public string Ipv6 { get; set; }

    [JsonPropertyName("hostname")]
    public string Hostname { get; set; }

    [JsonPropertyName("description")]
    public string Description { get; set; }

    [JsonPropertyName("apiKey")]
    public string ApiKey { get; set; }

    [JsonPropertyName("apiSecret")]
    public string ApiSecret { get; set; }

    [JsonPropertyName("clientId")]
    public string ClientId { get; set; }

    [JsonPropertyName("clientSecret")]
    public string ClientSecret { get; set; }

    [JsonPropertyName("authorizationMethod")]
    public string AuthorizationMethod { get; set; }

    [JsonPropertyName("authorizationUrl")]
    public string AuthorizationUrl { get; set; }

    [JsonPropertyName("accessTokenUrl")]
    public string AccessTokenUrl { get; set; }

    [JsonPropertyName("refreshTokenUrl")]
    public string RefreshTokenUrl { get; set; }

    /// <summary>
    /// A missing JSON value leaves this false.
    /// </summary>
    [JsonPropertyName("isCertExpired")]
    public bool IsCertExpired { get; set; }

    /// <summary>
    /// Only hostname, IP and MAC are printed, so the key, secret and client fields stay out of the
    /// debug log line that shows each item.
    /// </summary>
    public override string ToString()
    {
        return $"hostname:{Hostname} ip:{IpAddress} mac:{MacAddress}";
    }
}
