using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.StoredProperties
{
    /// <summary>
    /// Bulk import web response model.
    /// </summary>
    public class BulkImportStoredPropertiesResponse<TFailedRow> where TFailedRow : IImportFailedRow
    {
        /// <summary>
        /// Boolean value to indicate bulk import is successful.
        /// </summary>
        [JsonPropertyName("success")]
        [JsonProperty("success")]
        public bool Success { get; set; }

        /// <summary>
        /// CSV error description.
        /// </summary>
        [JsonPropertyName("csvErrorDescription")]
        [JsonProperty("csvErrorDescription")]
        public CsvErrorDescription CsvErrorDescription { get; set; }

        /// <summary>
        /// Reports row-level results. CsvErrorDescription instead reports problems with the file as
        /// a whole.
        /// </summary>
        [JsonPropertyName("dataErrorDescription")]
        [JsonProperty("dataErrorDescription")]
        public DataErrorDescription<TFailedRow> DataErrorDescription { get; set; }

        /// <summary>
        /// Rows imported successfully, also set when the import succeeds.
        /// </summary>
        [JsonPropertyName("successCount")]
        [JsonProperty("successCount")]
        public int SuccessCount { get; set; }
    }
}
