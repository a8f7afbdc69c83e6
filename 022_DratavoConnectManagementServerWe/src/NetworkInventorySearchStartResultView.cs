/*
 * Converts an InventoryStartSearchResult into a view with the expected search duration in seconds
 * and any per-adapter warnings. A null model leaves DurationSeconds at 0 and Warnings null.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class NetworkInventorySearchStartResultView
    {
        public NetworkInventorySearchStartResultView()
        {
        }

        public NetworkInventorySearchStartResultView(InventoryStartSearchResult? model)
        {
            if (model is null)
            {
                return;
            }

            DurationSeconds = model.DurationSeconds;
            // The model's ProtocolAdaptersWarnings is exposed as Warnings under the same
            // "warnings" key the report and statistics views use. A null source stays null.
            Warnings = model.ProtocolAdaptersWarnings?.Select(x => new NetworkInventoryReportWarningView(x)).ToList();
        }

        [JsonProperty("durationSeconds")]
        [JsonPropertyName("durationSeconds")]
        public int DurationSeconds { get; set; }

        [JsonProperty("warnings")]
        [JsonPropertyName("warnings")]
        public IEnumerable<NetworkInventoryReportWarningView> Warnings { get; set; }
    }
}
