/*
 * Envelope queued for webhook delivery, pairing subscriber and device identity with a
 * WebhookOperation. The parameterless constructor serves JSON deserialization. The other
 * constructor builds the envelope from an incoming operation, its target device and its result.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.Common.BluetoothDevice;
using Dratavo.IoT.Simulators.Common.GenericSim;
namespace Dratavo.IoT.Simulators.GenericThermal.Models.Webhook;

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

    /// <summary>
    /// Copies the token and message id from the incoming operation so the reply matches the
    /// request. It stores responseStatus as the result and puts payload and errorMsg in the
    /// resource; a null errorMsg replaces the resource's empty-string default. SubscriberId is left
    /// null, and device must not be null.
    /// </summary>
    public WebhookQueuebleMessage(string responseStatus, Operation operation, BluetoothDevice device, JsonNode payload, string errorMsg)
    {
        SubscriberId = null;
        DeviceId = device.deviceId;
        DeviceType = device.Model;
        Operation = new WebhookOperation()
        {
            OperationToken = operation.OperationToken,
            OperationResult = responseStatus,
            OperationMessageId = operation.OperationMessageId,
            Resource = new()
            {
                Value = payload,
                ErrorMsg = errorMsg
            }
        };
    }

    public static WebhookQueuebleMessage FromJson(string data)
    {
        return JsonSerializer.Deserialize<WebhookQueuebleMessage>(data, SerializerSettings.Settings);
    }
    public string ToJson()
    {
        return JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
