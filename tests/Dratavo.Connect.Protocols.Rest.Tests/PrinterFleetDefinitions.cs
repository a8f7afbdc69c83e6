using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Rest.Tests;

/// <summary>
/// A REST API definition for the generic thermal printer fleet (simulator 180) as the server sends it in
/// InitializeProtocol4: a polled API with Basic auth, DiscoverDevices lists the printers, RebootPrinter calls
/// printers/{id}/cmd/reboot, ManageUsers is a user-management request, and a webhook definition turns the fleet's
/// pushes into ALARM messages.
/// </summary>
internal static class PrinterFleetDefinitions
{
    public const string ApiId = "generic-thermal-fleet";
    public const string SubscriberId = "subscriber-1";
    public const string AccessToken = "hook-token";

    /// <summary>
    /// One object shared by every definition; Definition clones it because a JsonNode can have only
    /// one parent, and adding it twice would throw.
    /// </summary>
    private static readonly JsonObject BasicAuth = new() { ["Authorization"] = "Basic $BASE64({Settings.ApiKey}:{Settings.ApiSecret})" };

    /// <summary>
    /// Paths without {device} leave the DeviceId parameter unused.
    /// </summary>
    private static JsonObject Definition(string name, RequestProcessingFlag flag, string verb, string path, string success, string successMessageId) => new()
    {
        ["Name"] = name,
        ["RequestProcessing"] = (int)flag,
        ["Verb"] = verb,
        ["UrlTemplate"] = "https://{address}/" + path,
        ["UrlParams"] = new JsonObject { ["address"] = "ApiIpAddress", ["device"] = "DeviceId" },
        ["HeaderParams"] = BasicAuth.DeepClone(),
        ["SuccessResponseMessageId"] = successMessageId,
        ["Response"] = new JsonObject { ["ParserInput"] = new JsonObject { ["Success"] = success, ["Error"] = "$.Error.ErrorMessage" } }
    };

    private static JsonObject Api()
    {
        var discover = Definition("DiscoverDevices", RequestProcessingFlag.DiscoverDevices, "GET", "printers", "$.GeneralInfo", "Success");
        // One id and one type per element of GeneralInfo.
        discover["DeviceIdPath"] = "$.GeneralInfo[*].DeviceId";
        discover["DeviceTypePath"] = "$.GeneralInfo[*].DeviceType";

        var interpreter = (string path) => new JsonObject { ["WhrInterpreterType"] = (int)WhrInterpreterValueType.JsonPath, ["InterpreterValue"] = path };
        return new JsonObject
        {
            ["Id"] = ApiId,
            ["ApiVersion"] = "1",
            ["ConnectionType"] = (int)ConnectionType.Pull,
            ["ApiType"] = (int)ApiType.Server,
            ["AuthorizationType"] = (int)AuthorizationType.Basic,
            ["MessageDefinitionsById"] = new JsonObject
            {
                ["DiscoverDevices"] = discover,
                ["RebootPrinter"] = Definition("RebootPrinter", RequestProcessingFlag.DeviceAction, "POST", "printers/{device}/cmd/reboot", "$.Success", "PrinterRebooted"),
                ["ManageUsers"] = Definition("ManageUsers", RequestProcessingFlag.UserManagement, "POST", "users", "$.Success", "Success")
            },
            ["WhrDefinitionsById"] = new JsonObject
            {
                ["PrinterEvent"] = new JsonObject
                {
                    ["Name"] = "PrinterEvent",
                    ["PropertyInterpreters"] = new JsonObject
                    {
                        ["EventId"] = interpreter("$.event_id"),
                        ["SubscriberId"] = interpreter("$.subscriber_id"),
                        ["DeviceId"] = interpreter("$.device_id"),
                        ["EventType"] = new JsonObject { ["WhrInterpreterType"] = (int)WhrInterpreterValueType.ConstantValue, ["InterpreterValue"] = "Alarm" }
                    }
                }
            }
        };
    }

    /// <summary>
    /// The Resource of InitializeProtocol4: the compressed definition file, the webhook session and, when given, the
    /// fleet registered at its address with its Basic credentials and this adapter's webhook subscriber (none when
    /// componentId is null).
    /// </summary>
    public static JsonNode InitializeResource(string componentId, string fleetAddress = null, string user = null, string password = null)
    {
        using var compressed = new MemoryStream();
        // leaveOpen with the inner block flushes the deflated data before compressed.ToArray.
        using (var deflate = new DeflateStream(compressed, CompressionLevel.Optimal, true))
        {
            deflate.Write(Encoding.UTF8.GetBytes(Api().ToJsonString()));
        }

        var message = new InitializeProtocolMessage();
        message.AddOrUpdateItem("File", new FileType("generic-thermal-fleet.json", "application/json", compressed.ToArray()));
        message.AddOrUpdateItem("TenantId", "tenant-1");
        message.AddOrUpdateItem("SessionId", "session-1");
        // Used when no fleet address is given, so the registration and the webhook subscriber
        // still share an instance id.
        var instance = fleetAddress ?? "127.0.0.1:9";
        var registration = new JsonObject
        {
            ["RestRegistrationSettings"] = new JsonObject { ["ApiIpAddress"] = instance, ["ApiKey"] = user, ["ApiSecret"] = password, ["UseTls"] = true }
        };
        // A null componentId registers no webhook subscriber, as in the --validate run.
        if (componentId != null)
        {
            registration["WhrSubscriberInfo"] = new JsonObject
            {
                [componentId] = new JsonArray(new JsonObject { ["SubscriberId"] = SubscriberId, ["AccessToken"] = AccessToken, ["ApiId"] = ApiId, ["ApiInstanceId"] = instance })
            };
        }
        // The single registration is passed as a JSON string inside an array.
        message.AddOrUpdateItem("RegisterAPISettings", new[] { registration.ToJsonString() });

        return new JsonObject { ["InitializeProtocolMessageContentsJson"] = "OBJECT:" + message.Serialize() };
    }
}
