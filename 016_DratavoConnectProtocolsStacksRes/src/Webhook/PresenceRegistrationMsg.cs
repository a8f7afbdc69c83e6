/*
 * Defines the JSON shape of a presence registration message, whose AgentRegistration object
 * carries an agent's identity, address, model and credentials under PascalCase names. ApiDefs and
 * DiscoverDef are marked JsonIgnore, so they travel with the message in memory but don't appear in
 * its JSON.
 */
using System.Text.Json.Serialization;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Webhook;

public class PresenceRegistrationMsg
{
    [JsonPropertyName("AgentRegistration")]
    public PicAgentRegistration? AgentRegistration { get; set; }

    [JsonIgnore]
    public RestAPI? ApiDefs { get; set; }

    [JsonIgnore]
    public ReqRespDefinition? DiscoverDef { get; set; }
}

public class PicAgentRegistration
{
    /// <summary>
    /// The serialized names keep the upper-case PIC and ID spelling, which differs from the C#
    /// property names.
    /// </summary>
    [JsonPropertyName("PICAgentID")]
    public string? PicAgentId { get; set; }

    [JsonPropertyName("ExtendedModelID")]
    public string? ExtendedModelId { get; set; }

    // DRATAVO Solution Device Id
    [JsonPropertyName("DeviceID")]
    public string? DeviceId { get; set; }

    [JsonPropertyName("SerialNumber")]
    public string? SerialNumber { get; set; }

    [JsonPropertyName("FriendlyName")]
    public string? FriendlyName { get; set; }

    [JsonPropertyName("DeviceModel")]
    public string? DeviceModel { get; set; }

    [JsonPropertyName("MACAddress")]
    public string? MacAddress { get; set; }

    [JsonPropertyName("PICAgentURL")]
    public string? PicAgentUrl { get; set; }

    [JsonPropertyName("Login")]
    public string? Login { get; set; }

    [JsonPropertyName("Password")]
    public string? Password { get; set; }

    /// <summary>
    /// Builds a one-line summary of the identity fields; Login and Password are left out of it.
    /// </summary>
    public string ToStringSafe()
    {
        return $"PicAgentId={PicAgentId} " +
               $"PicAgentUrl={PicAgentUrl} " +
               $"ExtendedModelId={ExtendedModelId} " +
               $"SerialNumber={SerialNumber} " +
               $"MacAddr={MacAddress} " +
               $"DeviceId={DeviceId} " +
               $"FriendlyName={FriendlyName} " +
               $"DeviceModel={DeviceModel}";
    }
}
