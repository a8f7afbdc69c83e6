/*
 * Carries the identifier and two certificate strings that configure an agent, named identically
 * for both JSON serializers.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.CloudLink;

using Newtonsoft.Json;
using System.Text.Json.Serialization;

public class CloudLinkAgentConfigureRequest
{
  [JsonProperty("claIdentifier")]
  [JsonPropertyName("claIdentifier")]
  public string ClaIdentifier { get; set; }

  [JsonProperty("signatureValidationCertificate")]
  [JsonPropertyName("signatureValidationCertificate")]
  public string SignatureValidationCertificate { get; set; }

  [JsonProperty("encryptionCertificate")]
  [JsonPropertyName("encryptionCertificate")]
  public string EncryptionCertificate { get; set; }
}
