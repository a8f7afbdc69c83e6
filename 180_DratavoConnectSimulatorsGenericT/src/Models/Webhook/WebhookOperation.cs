/*
 * Operation section of a webhook message, read from and written to JSON with the shared serializer
 * settings. Each new instance starts with a fresh random operation id.
 */
using System;
using System.Text.Json.Serialization;
using Dratavo.Connect.Simulators.Common;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Webhook
{
    public class WebhookOperation
    {
        /// <summary>
        /// The random default is replaced whenever a caller assigns the token or JSON supplies
        /// operationId, as the queueable message constructor does.
        /// </summary>
        [JsonPropertyName("operationId")]
        public Guid OperationToken { get; set; } = Guid.NewGuid();

        [JsonPropertyName("operationResult")]
        public string OperationResult { get; set; }

        [JsonPropertyName("operationMessageId")]
        public string OperationMessageId { get; set; }

        [JsonPropertyName("resource")]
        public WebhookResource Resource { get; set; }
        public static WebhookOperation FromJson(string data)
        {
            return System.Text.Json.JsonSerializer.Deserialize<WebhookOperation>(data, SerializerSettings.Settings);
        }

        public string ToJson()
        {
            return System.Text.Json.JsonSerializer.Serialize(this, SerializerSettings.Settings);
        }
    }
}
