/*
 * Message reporting an operation's outcome for one device, serialized with subscriber, device,
 * device type and a nested operation. The full constructor copies the device id and model from the
 * Bluetooth device and reuses the incoming operation's token and message id. It wraps the payload
 * and the optional error text in a resource. The parameterless constructor is the one FromJson
 * relies on.
 */
using System.Text.Json.Nodes;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.BluetoothDevice;
using Dratavo.Connect.Simulators.Common.GenericSim;
using Dratavo.Connect.Simulators.GenericThermal.Models.Webhook;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Webhook
{
    public class WebhookQueuebleMessage
    {
        [JsonPropertyName("subscriber_id")]
        public string SubscriberId { get; set; }

        [JsonPropertyName("device_id")]
        public string DeviceId { get; set; }

        [JsonPropertyName("device_type")]
        public string DeviceType { get; set; }

        [JsonPropertyName("operation")]
        public WebhookOperation Operation { get; set; }

        public WebhookQueuebleMessage()
        {
        }

        public WebhookQueuebleMessage(string responseStatus, Operation operation, Simulators.Common.BluetoothDevice.BluetoothDevice device, JsonNode payload, string errorMsg = null)
        {
            // Messages built from a device never carry a subscriber id; the property stays null
            // here.
            SubscriberId = null;
            DeviceId = device.deviceId;
            // The device type is taken from the Bluetooth device's model, not from a separate type
            // field.
            DeviceType = device.Model;
            // Copying OperationToken replaces WebhookOperation's random Guid default, so the reply
            // carries the same operationId as the operation it answers. The status string and the
            // error text pass through unchanged.
            Operation =
                new WebhookOperation
                {
                    OperationToken = operation.OperationToken,
                    OperationResult = responseStatus,
                    OperationMessageId = operation.OperationMessageId,
                    Resource = new WebhookResource()
                    {
                        Value = payload,
                        ErrorMsg = errorMsg
                    }
                };
        }
        /// <summary>
        /// Deserializes through the parameterless constructor.
        /// </summary>
        public static WebhookQueuebleMessage FromJson(string data)
        {
            return System.Text.Json.JsonSerializer.Deserialize<WebhookQueuebleMessage>(data, SerializerSettings.Settings);
        }

        public string ToJson()
        {
            return System.Text.Json.JsonSerializer.Serialize(this, SerializerSettings.Settings);
        }

    }
}
