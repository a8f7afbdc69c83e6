using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.Common.BluetoothDevice;
using Dratavo.IoT.Simulators.Common.GenericSim;

namespace Dratavo.IoT.Simulators.GenericThermal.Models
{
    /// <summary>
    /// Queueble Webhook Message
    /// </summary>
    public class WebhookQueuebleMessage
    {
        /// <summary>
        /// subscriber id
        /// </summary>
        [JsonPropertyName("subscriber_id")]
        public string? SubscriberId { get; set; }
        /// <summary>
        /// device id
        /// </summary>
        [JsonPropertyName("device_id")]
        public string DeviceId { get; set; }
        /// <summary>
        /// device type
        /// </summary>
        [JsonPropertyName("device_type")]
        public string DeviceType { get; set; }
        /// <summary>
        /// operation
        /// </summary>
        [JsonPropertyName("operation")]
        public WebhookOperation Operation { get; set; }

        /// <summary>
        /// Queueble Webhook Message constructor
        /// </summary>
        /// <param name="responseStatus"></param>
        /// <param name="operation"></param>
        /// <param name="device"></param>
        /// <param name="payload"></param>
        /// <param name="errorMsg"></param>
        public WebhookQueuebleMessage(string responseStatus, 
            Operation operation, 
            BluetoothDevice device, 
            JsonNode payload,
            string errorMsg
            )
        {
            // This constructor never fills the subscriber; it stays null until a caller assigns
            // it.
            SubscriberId = null; ;
            // The device_type field carries the device's Model value.
            DeviceId = device.deviceId;
            DeviceType = device.Model;
            // The token and message id are copied from the incoming operation so the result can be
            // matched to its request. This overrides the fresh Guid that WebhookOperation would
            // otherwise generate. Payload and error message are both stored whatever the status,
            // so a result can carry a value and an error text together.
            Operation = new WebhookOperation
            {
                OperationToken = operation.OperationToken,
                OperationResult = responseStatus,
                OperationMessageId = operation.OperationMessageId,
                Resource = new WebhookResource
                {
                    Value = payload,
                    ErrorMsg = errorMsg
                }
            };
        }
        /// <summary>
        /// Deserialize from json
        /// </summary>
        /// <param name="data">json</param>
        /// <returns>Thermal message operation</returns>
        public static WebhookQueuebleMessage FromJson(string data) => JsonSerializer.Deserialize<WebhookQueuebleMessage>(data, SerializerSettings.Settings);

        /// <summary>
        /// Serialize to json
        /// </summary>
        /// <returns>json</returns>
        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
