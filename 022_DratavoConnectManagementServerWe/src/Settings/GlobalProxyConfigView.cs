/*
 * Maps the stored global proxy settings into a JSON view: switch, host, port, credentials,
 * exempted domains and a test address. The stored password is not assigned directly; it is wrapped
 * in a SecretView that records only whether one exists. Both Newtonsoft.Json and System.Text.Json
 * attributes give each property the same key, so the JSON names match whichever serializer handles
 * it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

using Newtonsoft.Json;

using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;
#pragma warning disable CA1056
public class GlobalProxyConfigView
{
    public GlobalProxyConfigView()
    {
    }

    public GlobalProxyConfigView(GlobalProxyConfig globalProxyConfig)
    {
        Enabled = globalProxyConfig.Enabled;
        Address = globalProxyConfig.Address;
        Port = globalProxyConfig.Port;
        RequireAuthentication = globalProxyConfig.RequireAuthentication;
        Username = globalProxyConfig.Username;
        // Only the presence of a password survives here; the view's Secret text stays null.
        Password = new SecretView(globalProxyConfig.Password);
        // The list reference is shared, not copied, so changing the view's list also changes the
        // config's list.
        DomainExceptions = globalProxyConfig.DomainExceptions;
        TestConnectionAddress = globalProxyConfig.TestConnectionAddress;
    }

    [JsonProperty("enabled")]
    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("address")]
    [JsonPropertyName("address")]
    public string Address { get; set; }

    [JsonProperty("port")]
    [JsonPropertyName("port")]
    public int Port { get; set; }

    [JsonProperty("requireAuthentication")]
    [JsonPropertyName("requireAuthentication")]
    public bool RequireAuthentication { get; set; }

    [JsonProperty("username")]
    [JsonPropertyName("username")]
    public string Username { get; set; }

    [JsonProperty("password")]
    [JsonPropertyName("password")]
    public SecretView Password { get; set; }

    [JsonProperty("domainExceptions")]
    [JsonPropertyName("domainExceptions")]
    public List<string> DomainExceptions { get; set; }

    [JsonProperty("testConnectionAddress")]
    [JsonPropertyName("testConnectionAddress")]
    public string TestConnectionAddress { get; set; } = "https://dratavo.net";
}
#pragma warning restore CA1056
