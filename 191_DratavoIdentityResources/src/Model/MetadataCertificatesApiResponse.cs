/*
 * Deserialized holder of two certificate strings; Json.NET writes the private setters because they
 * carry JsonProperty.
 */
using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model
{
    public class MetadataCertificatesApiResponse
    {
        [JsonConstructor]
        public MetadataCertificatesApiResponse()
        {
        }

        [JsonProperty]
        public string SignatureValidationCertificate { get; private set; }

        [JsonProperty]
        public string EncryptionCertificate { get; private set; }
    }
}
