/*
 * Converts an InventorySummary into a view holding one manufacturer-and-model pair and its Count.
 * A null model returns early and leaves the strings null and Count at 0.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class NetworkInventorySummaryView
    {
        public NetworkInventorySummaryView()
        {
        }

        public NetworkInventorySummaryView(InventorySummary? model)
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
