/*
 * A protocol adapter's answer to a remote-control request, kept as raw JSON and matched by
 * RequestId.
 */
using System.Text.Json.Nodes;

namespace Dratavo.IoT.TransactionEngine.Communication
{
    public class ProtocolAdapterRemoteControlResponse
    {
        public uint RequestId { get; set; }
        public string? ProtocolAdapterInternalId { get; set; }
        public JsonNode? RemoteControlResponseResource { get; set; }
    }
}
