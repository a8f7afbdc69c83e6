/*
 * Carries a cloud link agent identifier with its signature validation and encryption certificates,
 * all as optional strings.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.CloudLink;

public class CloudLinkAgentConfigureRequest
{
    /// <summary>
    /// Nothing here checks the format of any of the three strings.
    /// </summary>
    [JsonProperty("claIdentifier")]
    [JsonPropertyName("claIdentifier")]
    public string? ClaIdentifier { get; set; }

    [JsonProperty("signatureValidationCertificate")]
    [JsonPropertyName("signatureValidationCertificate")]
    public string? SignatureValidationCertificate { get; set; }

    [JsonProperty("encryptionCertificate")]
    [JsonPropertyName("encryptionCertificate")]
    public string? EncryptionCertificate { get; set; }
}
