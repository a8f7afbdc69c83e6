/*
 * Holds one export column, a property identifier and a column title, exposed through
 * IColumnExportConfig with the same JSON names under Newtonsoft.Json and System.Text.Json.
 */
using Dratavo.Connect.ManagementServer.DataStructures;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class NetworkInventoryExportColumnView : IColumnExportConfig
    {
        [JsonProperty("propertyId")]
        [JsonPropertyName("propertyId")]
        public string PropertyId { get; set; }

        [JsonProperty("columnTitle")]
        [JsonPropertyName("columnTitle")]
        public string ColumnTitle { get; set; }
    }
}
