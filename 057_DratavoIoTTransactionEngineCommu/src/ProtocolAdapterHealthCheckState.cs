/*
 * A protocol adapter's answer to a health-check request, kept as raw JSON and matched by
 * RequestId.
 */
using System.Text.Json.Nodes;

namespace Dratavo.IoT.TransactionEngine.Communication
{
    public class ProtocolAdapterHealthCheckState
    {
        public uint RequestId { get; set; }
        public string? ProtocolAdapterInternalId { get; set; }
        public JsonNode? HealthCheckStateResponse { get; set; }
    }
}
