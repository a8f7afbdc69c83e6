/*
 * Holds the settings for one RPC method: its request and response flows, the payload template and
 * parameters, and a table that turns numeric error codes into text.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities.Definitions;

using System.Collections.Generic;
using Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser;

public class MqttRpcMessageDefinition
{
    public string RpcMethodId { get; set; }

    public string ConnectMessageId { get; set; }

    public ResponseProcessingFlow ResponseFlow { get; set; }

    public RequestProcessingFlow RequestFlow { get; set; }

    public PayloadHandlingFlag PayloadHandlingFlag { get; set; }

    public string PayloadTemplate { get; set; }

    public Dictionary<string, string> PayloadParams { get; set; }

    /// <summary>
    /// Keys are numeric codes and values are their messages, the same shape as the static code
    /// tables on MqttRpcApi.
    /// </summary>
    public Dictionary<int, string> ErrorCodeMapper { get; set; }
}
