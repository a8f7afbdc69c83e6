using System.IO;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions;
using Dratavo.Connect.Protocols.Utilities.PACommon;

namespace Dratavo.Connect.Protocols.MqttRpc.Tests;

/// <summary>
/// A Zebra JSON-RPC protocol definition as the server sends it in InitializeProtocol: SetLocation calls the printer's
/// "settings" method with the location taken from the action's Resource and answers with the printer's result;
/// Frobnicate calls a method the printer does not know.
/// </summary>
internal static class ZebraDefinitions
{
    public const string ApiId = "zebra-json-rpc";

    public static MqttRpcApi Build()
    {
        var api = new MqttRpcApi
        {
            Id = ApiId, ApiVersion = "1",
            RpcResponseTopicTemplate = "{device}/response", RpcResponseTopicParams = new() { ["device"] = "DeviceId" },
            RpcNotifcationTopic = "+/notification", ZebraPresenceTopic = "+/connected"
        };
        api.AddMessageDefinition("SetLocation", new MqttRpcMessageDefinition
        {
            RpcMethodId = "settings", ConnectMessageId = "LocationSet", ResponseFlow = ResponseProcessingFlow.RpcInfo,
            PayloadTemplate = "{\"device-location\":\"(location)\"}", PayloadParams = new() { ["location"] = "Resource" },
            ErrorCodeMapper = MqttRpcApi.RpcErrorCodeMapper
        });
        api.AddMessageDefinition("Frobnicate", new MqttRpcMessageDefinition
        {
            RpcMethodId = "frobnicate", ConnectMessageId = "Frobnicated", ResponseFlow = ResponseProcessingFlow.RpcCommand,
            PayloadTemplate = "{}", ErrorCodeMapper = MqttRpcApi.RpcErrorCodeMapper
        });
        return api;
    }

    /// <summary>
    /// The Resource of an InitializeProtocol4 message: the compressed definition file and, when given, the registered
    /// MQTT server.
    /// </summary>
    public static JsonNode InitializeResource(MqttSettings server)
    {
        var json = JsonSerializer.SerializeToUtf8Bytes(Build(), JsonSerializerUtilities.DefaultOptions);
        using var compressed = new MemoryStream();
        using (var deflate = new DeflateStream(compressed, CompressionLevel.Optimal, true))
        {
            deflate.Write(json);
        }

        var message = new InitializeProtocolMessage();
        message.AddOrUpdateItem("File", new FileType("zebra-json-rpc.json", "application/json", compressed.ToArray()));
        message.AddOrUpdateItem("TenantId", "tenant-1");
        if (server != null)
        {
            message.AddOrUpdateItem("RegisterAPISettings", new[] { JsonSerializer.Serialize(server, server.GetType(), JsonSerializerUtilities.DefaultOptions) });
        }

        return new JsonObject { ["InitializeProtocolMessageContentsJson"] = "OBJECT:" + message.Serialize() };
    }
}
