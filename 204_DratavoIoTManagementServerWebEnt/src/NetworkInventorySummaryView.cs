/*
 * Represents one inventory summary row, a manufacturer and model with a device count, copied from
 * the summary model. A null model leaves both strings null and Count at zero.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class NetworkInventorySummaryView
    {
        public NetworkInventorySummaryView() { }
        public NetworkInventorySummaryView(InventorySummary model)
        {
            if (model is null)
            {
                return;
            }

            Manufacturer = model.Manufacturer;
            Model = model.Model;
            Count = model.Count;
        }

        [JsonProperty("manufacturer")]
        [JsonPropertyName("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("model")]
        [JsonPropertyName("model")]
        public string Model { get; set; }

        [JsonProperty("count")]
        [JsonPropertyName("count")]
        public int Count { get; set; }
    }
}
