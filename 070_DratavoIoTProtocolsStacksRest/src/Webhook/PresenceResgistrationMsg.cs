/*
 * PresenceRegistrationMsg wraps a device agent registration read from JSON under
 * "AgentRegistration". It also carries the API definition and discovery definition, which are
 * excluded from JSON and set in code. PicAgentRegistration maps the registration fields to JSON
 * names such as "PICAgentID" and "MACAddress".
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Webhook;

public class PresenceRegistrationMsg
{
    [JsonPropertyName("AgentRegistration")]
    public PicAgentRegistration AgentRegistration { get; set; }
    

    [JsonIgnore]
    public RestAPI ApiDefs { get; set; }

    [JsonIgnore]
    public ReqRespDefinition DiscoverDef { get; set; }
}

public class PicAgentRegistration
{
    [JsonPropertyName("PICAgentID")]
    public string PicAgentId { get; set; }

    [JsonPropertyName("ExtendedModelID")]
    public string ExtendedModelId { get; set; }

    [JsonPropertyName("DeviceID")]
    public string DeviceId { get; set; }

    [JsonPropertyName("SerialNumber")]
    public string SerialNumber { get; set; }

    [JsonPropertyName("FriendlyName")]
    public string FriendlyName { get; set; }

    [JsonPropertyName("DeviceModel")]
    public string DeviceModel { get; set; }

    [JsonPropertyName("MACAddress")]
    public string MacAddress { get; set; }

    [JsonPropertyName("PICAgentURL")]
    public string PicAgentUrl { get; set; }

    [JsonPropertyName("Login")]
    public string Login { get; set; }

    [JsonPropertyName("Password")]
    public string Password { get; set; }

    /// <summary>
    /// Builds a one-line summary of the identifying fields, leaving out Login and Password.
    /// </summary>
    public string ToStringSafe()
    {
        return
            $"PicAgentId={PicAgentId} PicAgentUrl={PicAgentUrl} ExtendedModelId={ExtendedModelId} SerialNumber={SerialNumber} MacAddr={MacAddress} DeviceId={DeviceId} FriendlyName={FriendlyName} DeviceModel={DeviceModel}";
    }
}
