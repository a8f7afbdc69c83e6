/*
 * A plain settable holder for one response outcome: an error flag and message, a JSON result node
 * and payload node, XML text, and a nullable device-disconnected flag.
 */
using System.Text.Json.Nodes;

namespace Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;

public class ResponseState
{
    public bool IsError { get; set; }

    public string? ErrorMsg { get; set; }

    public JsonNode? Result { get; set; }

    public JsonNode? JsonNode { get; set; }

    public string? XmlNode { get; set; }

    public bool? IsDeviceDisconnected { get; set; }
}
