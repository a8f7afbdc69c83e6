/*
 * Holds the metadata fetched for an agent: its two certificate strings and an encryption
 * configuration identifier.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.CloudLink;

using Newtonsoft.Json;
using System.Text.Json.Serialization;

public class CloudLinkAgentMetadataResponse
{
  [JsonProperty("signatureValidationCertificate")]
  [JsonPropertyName("signatureValidationCertificate")]
  public string SignatureValidationCertificate { get; set; }

  [JsonProperty("encryptionCertificate")]
  [JsonPropertyName("encryptionCertificate")]
  public string EncryptionCertificate { get; set; }

  /// <summary>
  /// Sits beside the two certificates that the configure request also carries, but the request has
  /// no counterpart to this identifier.
  /// </summary>
  [JsonProperty("encryptionConfigurationIdentifier")]
  [JsonPropertyName("encryptionConfigurationIdentifier")]
  public string EncryptionConfigurationIdentifier { get; set; }
}
