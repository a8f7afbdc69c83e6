/*
 * Request body carrying only a label for root certificate generation, named "label" for both
 * serializers.
 */
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{

    public class RootCertificateGenerateRequest
    {
        [JsonProperty("label")] 
        [JsonPropertyName("label")]
        public string Label { get; set; }
    }
}
