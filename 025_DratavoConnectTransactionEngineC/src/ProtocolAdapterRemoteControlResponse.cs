using System.Text.Json.Nodes;

namespace Dratavo.Connect.TransactionEngine.Communication;

public class ProtocolAdapterRemoteControlResponse
{
    /// <summary>
    /// Gets or sets the request identifier.
    /// </summary>
    /// <value>
    /// The request identifier.
    /// </value>
    public uint RequestId { get; set; }

    public string ProtocolAdapterInternalId { get; set; }
    /// <summary>
    /// The response is kept as a raw JsonNode and its shape is not checked here.
    /// </summary>
    public JsonNode RemoteControlResponseResource { get; set; }
}
