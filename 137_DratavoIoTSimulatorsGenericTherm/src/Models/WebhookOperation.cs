using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models
{
    /// <summary>
    /// Operation
    /// </summary>
    public class WebhookOperation
    {
        /// <summary>
        /// operation token
        /// </summary>
        [JsonPropertyName("operationId")]
        public Guid OperationToken { get; set; } = Guid.NewGuid();
        /// <summary>
        /// operation result
        /// </summary>
        [JsonPropertyName("operationResult")]
        public string OperationResult { get; set; }
        /// <summary>
        /// operation message id
        /// </summary>
        [JsonPropertyName("operationMessageId")]
        public string OperationMessageId { get; set; }
        /// <summary>
        /// Resource
        /// </summary>
        [JsonPropertyName("resource")]
        public WebhookResource Resource { get; set; }

        /// <summary>
        /// Deserialize from json
        /// </summary>
        /// <param name="data">json</param>
        /// <returns>Operation</returns>
        public static WebhookOperation FromJson(string data) => JsonSerializer.Deserialize<WebhookOperation>(data, SerializerSettings.Settings);

        /// <summary>
        /// Serialize to json
        /// </summary>
        /// <returns>json string</returns>
        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
