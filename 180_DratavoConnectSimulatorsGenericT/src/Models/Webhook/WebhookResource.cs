/*
 * Webhook resource holding an arbitrary JSON result under its mapped name, plus an error message.
 */
using Dratavo.Connect.Simulators.Common;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Webhook
{
    public class WebhookResource
    {
        [JsonPropertyName("aepDmOperationResult")]
        public JsonNode Value { get; set; }

        [JsonPropertyName("error_msg")]
        public string ErrorMsg { get; set; } = string.Empty;

        public static WebhookResource FromJson(string data) => JsonSerializer.Deserialize<WebhookResource>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
