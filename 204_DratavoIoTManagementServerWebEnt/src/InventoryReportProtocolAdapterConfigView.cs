/*
 * Carries a protocol adapter id and its range string between an
 * InventoryReportProtocolAdapterConfig and JSON, with the same wire names under both
 * Newtonsoft.Json and System.Text.Json.
 */
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class InventoryReportProtocolAdapterConfigView
    {
        public InventoryReportProtocolAdapterConfigView()
        {
        }
        public InventoryReportProtocolAdapterConfigView(InventoryReportProtocolAdapterConfig model)
        {
            // A null model leaves both properties null instead of throwing.
            if (model == null)
                return;
            this.ProtocolAdapterId = model.ProtocolAdapterId;
            this.Range = model.Range;
        }
        [JsonProperty("protocolAdapterId")]
        [JsonPropertyName("protocolAdapterId")]
        public int? ProtocolAdapterId { get; set; }

        [JsonProperty("range")]
        [JsonPropertyName("range")]
        public string Range { get; set; }
    }
}
