using System.Text.Json.Serialization;
using Dratavo.Connect.Email;
using Dratavo.Connect.ManagementServer.DataStructures.Common;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// Password, ClientSecret and RefreshToken are the sensitive fields. ClearSensitiveData nulls them,
/// for example before the config is sent out.
/// </summary>
public class EmailServerConfig : IHasSensitiveData, IJsonOnDeserialized
{
    [JsonPropertyName("host")]
    public string Host { get; set; }

    [JsonPropertyName("port")]
    public int? Port { get; set; }

    [JsonPropertyName("authenticationType")]
    public EmailAuthenticationType AuthenticationType { get; set; }

    [JsonPropertyName("username")]
    public string Username { get; set; }

    [JsonPropertyName("password")]
    public string Password { get; set; }

    [JsonPropertyName("clientId")]
    public string ClientId { get; set; }

    [JsonPropertyName("tenantId")]
    public string TenantId { get; set; }

    [JsonPropertyName("clientSecret")]
    public string ClientSecret { get; set; }

    [JsonPropertyName("refreshToken")]
    public string RefreshToken { get; set; }

    [JsonPropertyName("enableSsl")]
    public bool EnableSsl { get; set; }

    [JsonPropertyName("fromAddress")]
    public string FromAddress { get; set; }

    [JsonPropertyName("fromDisplayName")]
    public string FromDisplayName { get; set; }

    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    public void ClearSensitiveData()
    {
        Password = null;
        ClientSecret = null;
        RefreshToken = null;
    }
    
    //BACKWARDS COMPATIBILITY
    //We want to set the authentication type according to the username and password ignoring the authtype defaulted to 0
    public void OnDeserialized()
    {
        if (AuthenticationType == EmailAuthenticationType.None)
        {
            if (!string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password))
                AuthenticationType = EmailAuthenticationType.Basic;
        }
    }
}
