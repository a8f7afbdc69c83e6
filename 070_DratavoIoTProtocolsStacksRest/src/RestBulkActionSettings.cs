/*
 * JSON-bound bulk action settings, with defaults of 1000 per batch request and 1500 ms
 * accumulation time.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    public class RestBulkActionSettings
    {
        [JsonPropertyName("maxDevicesPerBatchRequest")]
        public int MaxDevicesPerBatchRequest { get; set; } = 1000;

        [JsonPropertyName("maxAccumulationTimePerBatchRequestMs")]
        public int MaxAccumulationTimePerBatchRequestMs { get; set; } = 1500;
    }
}
