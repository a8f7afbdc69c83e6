/*
 * Names a property to export and the column title to give it, in the shape IColumnExportConfig
 * requires, with the same JSON names under both serializers.
 */
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class NetworkInventoryExportColumnView: IColumnExportConfig
    {
        [JsonProperty("propertyId")]
        [JsonPropertyName("propertyId")]
        public string PropertyId { get; set; }

        [JsonProperty("columnTitle")]
        [JsonPropertyName("columnTitle")]
        public string ColumnTitle { get; set; }
    }
}
