using System.Text.Json.Nodes;

namespace Dratavo.Connect.TransactionEngine.Communication;

/// <summary>
/// Notify the server with protocol health check state.
/// </summary>
public class ProtocolAdapterHealthCheckState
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
    /// The result is kept as a raw JsonNode, so its shape is not checked by this type.
    /// </summary>
    public JsonNode HealthCheckStateResponse { get; set; }
}
