/*
 * Copies a protocol adapter id and a range string out of an InventoryReportProtocolAdapterConfig
 * model into a view whose JSON names are the same under both Newtonsoft.Json and System.Text.Json.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class InventoryReportProtocolAdapterConfigView
    {
        public InventoryReportProtocolAdapterConfigView()
        {
        }

        public InventoryReportProtocolAdapterConfigView(InventoryReportProtocolAdapterConfig model)
        {
            // A null model leaves both properties null instead of throwing.
            if (model == null) return;
            ProtocolAdapterId = model.ProtocolAdapterId;
            Range = model.Range;
        }

        [JsonProperty("protocolAdapterId")]
        [JsonPropertyName("protocolAdapterId")]
        public int? ProtocolAdapterId { get; set; }

        [JsonProperty("range")]
        [JsonPropertyName("range")]
        public string Range { get; set; }
    }
}
