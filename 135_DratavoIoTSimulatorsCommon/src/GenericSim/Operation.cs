/*
 * Tracks a device management operation by token, status code and status text, converting to and
 * from JSON with the shared options.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class Operation
    {
        /// <summary>
        /// Each new instance gets a fresh random Guid. So deserializing input that lacks this key
        /// yields a new token, not an empty one.
        /// </summary>
        [JsonPropertyName("aepDmOperationToken")]
        public Guid OperationToken { get; set; } = Guid.NewGuid();

        [JsonPropertyName("aepDmOperationStatus")]
        public int? OperationStatus { get; set; }

        [JsonPropertyName("aepDmOperationStatusText")]
        public string OperationStatusText { get; set; } = string.Empty;

        /// <summary>
        /// JsonIgnore drops this property in both directions, so a ToJson then FromJson round trip
        /// returns it as null.
        /// </summary>
        [JsonIgnore]
        public string OperationMessageId { get; set; }

        public static Operation FromJson(string data) => System.Text.Json.JsonSerializer.Deserialize<Operation>(data, SerializerSettings.Settings);
        public string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
