using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities.StoredProperties
{
    /// <summary>
    /// Data error description class.
    /// </summary>
    public class DataErrorDescription
    {
        /// <summary>
        /// Success count.
        /// </summary>
        [JsonPropertyName("successCount")]
        [JsonProperty("successCount")]
        public int SuccessCount { get; set; }

        /// <summary>
        /// Failed count.
        /// </summary>
        [JsonPropertyName("failedCount")]
        [JsonProperty("failedCount")]
        public int FailedCount { get; set; }

        /// <summary>
        /// Failed rows list.
        /// </summary>
        [JsonPropertyName("failedRows")]
        [JsonProperty("failedRows")]
        public List<FailedRow> FailedRows { get; set; }
    }
}
