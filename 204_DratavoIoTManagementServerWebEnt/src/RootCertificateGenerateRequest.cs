/*
 * A request body with the label for a root certificate that is to be generated.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class RootCertificateGenerateRequest
    {
        [JsonProperty("label")]
        [JsonPropertyName("label")]
        public string Label { get; set; }
    }
}
