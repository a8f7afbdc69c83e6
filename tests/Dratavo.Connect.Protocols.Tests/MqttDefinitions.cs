using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions;
using Dratavo.Connect.Protocols.Utilities.PACommon;

namespace Dratavo.Connect.Protocols.Tests;

/// <summary>
/// A small MQTT protocol definition as the server sends it in InitializeProtocol: the adapter announces itself on
/// a presence topic, sends SetLed to devices/{id}/cmd and reads the device's answer from devices/+/status.
/// </summary>
internal static class MqttDefinitions
{
    public const string ApiId = "mqtt-led-devices";

    public static MqttApi Build()
    {
        var api = new MqttApi { Id = ApiId, ApiVersion = "1" };
        // The Connect flag publishes this once the adapter connects to the broker. The device test
        // waits for exactly this payload.
        api.AddMessageDefinition("Presence", new PublishDefinition
        {
            Name = "Presence", TopicTemplate = "dratavo/presence", PayloadTemplate = "{\"online\":true}",
            RequestProcessing = RequestProcessingFlag.Connect, QOS = 1
        });
        // {device} is filled from the input's DeviceId and (trid) from its TransactionId.
        // Transaction 42 for led-1 goes to devices/led-1/cmd as {"led":"on","trid":42}.
        api.AddMessageDefinition("SetLed", new PublishDefinition
        {
            Name = "SetLed", TopicTemplate = "devices/{device}/cmd", TopicParams = new() { ["device"] = "DeviceId" },
            PayloadTemplate = "{\"led\":\"on\",\"trid\":(trid)}", PayloadParams = new() { ["trid"] = "TransactionId" }, QOS = 1
        });
        // The + wildcard matches any device id. Every status message is handed to LedResult.
        api.AddMessageDefinition("DeviceStatus", new SubscribeDefinition
        {
            Name = "DeviceStatus", TopicTemplate = "devices/+/status", AutoSubscribe = true, Notifications = ["LedResult"]
        });
        // A message counts only when $.kind is "led". The ETL parameters carry trid and device
        // back into the input so the answer pairs with its request, and $.led becomes the result.
        api.AddMessageDefinition("LedResult", new NotifyDefinition
        {
            Name = "LedResult", ProcessingFlag = NotificationProcessingFlag.Response, MessageTag = "led", MessageTagPath = "$.kind",
            ResponseResult = new ResponseInterpreter { Success = "$.led" },
            ETLParams = new() { ["Input.TransactionId"] = "$.trid", ["Input.DeviceId"] = "$.device" }
        });
        return api;
    }

    /// <summary>
    /// The Resource of an InitializeProtocol4 message: the compressed definition file, the tenant and, when given,
    /// the registered MQTT server.
    /// </summary>
    public static JsonNode InitializeResource(MqttSettings server)
    {
        var json = JsonSerializer.SerializeToUtf8Bytes(Build(), JsonSerializerUtilities.DefaultOptions);
        using var compressed = new MemoryStream();
        // The deflate stream leaves compressed open and must be disposed before ToArray, or the
        // tail of the data is never flushed.
        using (var deflate = new DeflateStream(compressed, CompressionLevel.Optimal, true))
        {
            deflate.Write(json);
        }

        var message = new InitializeProtocolMessage();
        message.AddOrUpdateItem("File", new FileType("mqtt-led-devices.json", "application/json", compressed.ToArray()));
        message.AddOrUpdateItem("TenantId", "tenant-1");
        // With no server, RegisterAPISettings is left out altogether.
        if (server != null)
        {
            message.AddOrUpdateItem("RegisterAPISettings", new[] { JsonSerializer.Serialize(server, JsonSerializerUtilities.DefaultOptions) });
        }

        return new JsonObject { ["InitializeProtocolMessageContentsJson"] = "OBJECT:" + message.Serialize() };
    }
}
