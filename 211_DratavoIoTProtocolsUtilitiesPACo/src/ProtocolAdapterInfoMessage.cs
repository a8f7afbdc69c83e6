/*
 * Describes a protocol adapter with a message id, type and initial connection parameters, using
 * short JSON property names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Dratavo.IoT.NetStandardCommon;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public class ProtocolAdapterInfoMessage
    {
        [JsonProperty("mid")]
        public string MessageId { get; set; }

        [JsonProperty("patype")]
        public string PaType { get; set; }

        [JsonProperty("initConnParams")]
        public Dictionary<string, object> InitialConnectionParams { get; set; }

        public override string ToString()
        {
            return $"mid: {MessageId}, patype: {PaType}, initConnParams: " +
                $"{(InitialConnectionParams?.Count > 0 ? string.Join(", ", InitialConnectionParams.Keys) : "none")}";
        }

        public string Serialize()
        {
            return MessageSerializer<ProtocolAdapterInfoMessage>.SerializeToJson(this);
        }
    }
}
