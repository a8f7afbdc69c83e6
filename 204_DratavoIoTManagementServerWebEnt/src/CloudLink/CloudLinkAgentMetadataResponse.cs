/*
 * Carries a cloud link agent's signature validation and encryption certificates and an encryption
 * configuration identifier, all as optional strings.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.CloudLink;

public class CloudLinkAgentMetadataResponse
{
    [JsonProperty("signatureValidationCertificate")]
    [JsonPropertyName("signatureValidationCertificate")]
    public string? SignatureValidationCertificate { get; set; }

    [JsonProperty("encryptionCertificate")]
    [JsonPropertyName("encryptionCertificate")]
    public string? EncryptionCertificate { get; set; }

    /// <summary>
    /// Deserializes to null when the key is missing.
    /// </summary>
    [JsonProperty("encryptionConfigurationIdentifier")]
    [JsonPropertyName("encryptionConfigurationIdentifier")]
    public string? EncryptionConfigurationIdentifier { get; set; }
}
