using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Protocols.Stacks.Snmp;
using Dratavo.Connect.Protocols.Stacks.Snmp.Utilities;
using Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.Definitions;
using Dratavo.Connect.Protocols.Utilities.PACommon;

namespace Dratavo.Connect.Protocols.Snmp.Tests;

/// <summary>
/// A small SNMP protocol definition as the server sends it in InitializeProtocol: GetInfo reads the printer's name
/// and model, SetLocation writes sysLocation, and PrinterAlert turns the printer's enterprise trap into an alert.
/// </summary>
internal static class SnmpDefinitions
{
    public const string ApiId = "snmp-printers";
    public const string AlertEnterprise = "1.3.6.1.4.1.10642.0.1";

    public static SnmpApi Build()
    {
        var api = new SnmpApi { Id = ApiId, ApiVersion = "1" };
        // Each message identifies the device by the serial OID and its type by the model OID.
        api.AddMessageDefinition("GetInfo", new SnmpMessage
        {
            Name = "GetInfo", DeviceIdPath = SnmpAgent.SerialOid, DeviceTypePath = SnmpAgent.ModelOid, SuccessResponseMessageId = "Info",
            RequestProcessingFlag = RequestProcessingFlag.Get, Timeout = 2, NumberOfRetries = 1,
            Payload = [new SnmpPayloadData(SnmpAgent.SysNameOid), new SnmpPayloadData(SnmpAgent.ModelOid)]
        });
        api.AddMessageDefinition("SetLocation", new SnmpMessage
        {
            Name = "SetLocation", DeviceIdPath = SnmpAgent.SerialOid, DeviceTypePath = SnmpAgent.ModelOid,
            RequestProcessingFlag = RequestProcessingFlag.Set, Timeout = 2, NumberOfRetries = 1,
            Payload = [new SnmpPayloadData(SnmpAgent.SysLocationOid, PropertyType.@string)]
        });
        api.AddMessageDefinition("PrinterAlert", new SnmpMessage
        {
            Name = "PrinterAlert", DeviceIdPath = SnmpAgent.SerialOid, DeviceTypePath = SnmpAgent.ModelOid,
            RequestProcessingFlag = RequestProcessingFlag.Trap,
            TrapTemplate = new TrapTemplate
            {
                Oid = AlertEnterprise, AlertIdKey = "code", AlertIdsToFilter = [2, 7], AlertDescriptionKey = "text",
                VariableBindings = new Dictionary<string, int> { ["code"] = 0, ["text"] = 1 }
            }
        });
        return api;
    }

    /// <summary>
    /// The Resource of an InitializeProtocol4 message: the compressed definition file, the tenant and, when given,
    /// the registered agent.
    /// </summary>
    public static JsonNode InitializeResource(SnmpSettings agent)
    {
        var json = JsonSerializer.SerializeToUtf8Bytes(Build(), JsonSerializerUtilities.DefaultOptions);
        using var compressed = new MemoryStream();
        // Deflate output is complete only once the stream is disposed. leaveOpen keeps compressed
        // usable for ToArray afterwards.
        using (var deflate = new DeflateStream(compressed, CompressionLevel.Optimal, true))
        {
            deflate.Write(json);
        }

        var message = new InitializeProtocolMessage();
        message.AddOrUpdateItem("File", new FileType("snmp-printers.json", "application/json", compressed.ToArray()));
        message.AddOrUpdateItem("TenantId", "tenant-1");
        // With a null agent, no API settings are registered.
        if (agent != null)
        {
            message.AddOrUpdateItem("RegisterAPISettings", new[] { JsonSerializer.Serialize(agent, JsonSerializerUtilities.DefaultOptions) });
        }

        return new JsonObject { ["InitializeProtocolMessageContentsJson"] = "OBJECT:" + message.Serialize() };
    }
}
