using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models
{
    /// <summary>
    /// Resource
    /// </summary>
    public class WebhookResource
    {
        /// <summary>
        /// error message
        /// </summary>
        [JsonPropertyName("error_msg")]
        public string ErrorMsg { get; set; } = string.Empty;
        /// <summary>
        /// resource
        /// </summary>
        [JsonPropertyName("aepDmOperationResult")]
        public JsonNode? Value { get; set; }

        /// <summary>
        /// Deserialize from json
        /// </summary>
        /// <param name="data">json</param>
        /// <returns>Resource</returns>
        public static WebhookResource FromJson(string data) => JsonSerializer.Deserialize<WebhookResource>(data, SerializerSettings.Settings);

        /// <summary>
        /// Serialize to json
        /// </summary>
        /// <returns>json string</returns>
        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
