using System.Text.Json.Serialization;

using Newtonsoft.Json;

using Dratavo.Connect.Email;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

/// <summary>
/// Settings view for the outgoing mail server, built from an EmailServerConfig; stored secrets are
/// reduced to a presence flag.
/// </summary>
public class EmailServerConfigView
{
    /// <summary>
    /// Marked for both JSON libraries so deserialization uses this parameterless constructor and
    /// then fills properties.
    /// </summary>
    [Newtonsoft.Json.JsonConstructor]
    [System.Text.Json.Serialization.JsonConstructor]
    public EmailServerConfigView()
    {
    }

    public EmailServerConfigView(EmailServerConfig emailServerConfig)
    {
        Host = emailServerConfig.Host;
        Port = emailServerConfig.Port;
        AuthenticationType = emailServerConfig.AuthenticationType;
        Username = emailServerConfig.Username;
        ClientId = emailServerConfig.ClientId;
        TenantId = emailServerConfig.TenantId;
        EnableSsl = emailServerConfig.EnableSsl;
        FromAddress = emailServerConfig.FromAddress;
        FromDisplayName = emailServerConfig.FromDisplayName;
        Enabled = emailServerConfig.Enabled;
        // The stored password is never copied out; SecretView only records whether one is set, so
        // a round trip sends back no secret text.
        Password = new SecretView(emailServerConfig.Password);
        // Same as Password: only the presence of a client secret leaves the server.
        ClientSecret = new SecretView(emailServerConfig.ClientSecret);
        RefreshToken = new SecretView(emailServerConfig.RefreshToken);
    }

    [JsonProperty("host")]
    [JsonPropertyName("host")]
    public string Host {get; set;}

    /// <summary>
    /// Nullable so a request can leave the port unset instead of sending zero.
    /// </summary>
    [JsonProperty("port")]
    [JsonPropertyName("port")]
    public int? Port {get; set;}

    [JsonProperty("authenticationType")]
    [JsonPropertyName("authenticationType")]
    public EmailAuthenticationType AuthenticationType {get; set;}

    [JsonProperty("username")]
    [JsonPropertyName("username")]
    public string Username {get; set;}

    [JsonProperty("password")]
    [JsonPropertyName("password")]
    public SecretView Password {get; set;}

    [JsonProperty("clientId")]
    [JsonPropertyName("clientId")]
    public string ClientId {get; set;}

    [JsonProperty("tenantId")]
    [JsonPropertyName("tenantId")]
    public string TenantId {get; set;}

    [JsonProperty("clientSecret")]
    [JsonPropertyName("clientSecret")]
    public SecretView ClientSecret {get; set;}

    [JsonProperty("refreshToken")]
    [JsonPropertyName("refreshToken")]
    public SecretView RefreshToken {get; set;}

    [JsonProperty("enableSsl")]
    [JsonPropertyName("enableSsl")]
    public bool EnableSsl {get; set;}

    [JsonProperty("fromAddress")]
    [JsonPropertyName("fromAddress")]
    public string FromAddress {get; set;}

    [JsonProperty("fromDisplayName")]
    [JsonPropertyName("fromDisplayName")]
    public string FromDisplayName {get; set;}

    [JsonProperty("enabled")]
    [JsonPropertyName("enabled")]
    public bool Enabled {get; set;}
}
