using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.StoredProperties
{
    /// <summary>
    /// Data error description class.
    /// </summary>
    public class DataErrorDescription<TFailedRow> where TFailedRow : IImportFailedRow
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
        public List<TFailedRow> FailedRows { get; set; }

        /// <summary>
        /// Error of the import as a whole, when it stopped before or outside the rows.
        /// </summary>
        [JsonPropertyName("generalErrorCode")]
        [JsonProperty("generalErrorCode")]
        public ErrorCode? GeneralErrorCode { get; set; }

        /// <summary>
        /// Entities that blocked the import before any row was read.
        /// </summary>
        [JsonPropertyName("blockingDependencies")]
        [JsonProperty("blockingDependencies")]
        public EntityDependencyView BlockingDependencies { get; set; }
    }
}
