/*
 * Sends an ErrorCode with a free-text parameter under the JSON keys errorCode and parameter, the
 * same for both serializers.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class ErrorView
    {
        [JsonProperty("errorCode")]
        [JsonPropertyName("errorCode")]
        public ErrorCode ErrorCode { get; set; }
        
        [JsonProperty("parameter")]
        [JsonPropertyName("parameter")]
        public string Parameter { get; set; }
    }
}
