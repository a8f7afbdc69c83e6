/*
 * Carries the outcome of starting an inventory search: the duration in seconds and per-adapter
 * warnings. The warnings are converted through NetworkInventoryReportWarningView, so they share
 * the warning shape used by the report view.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class NetworkInventorySearchStartResultView
    {
        public NetworkInventorySearchStartResultView() { }
        public NetworkInventorySearchStartResultView(InventoryStartSearchResult model)
        {
            if (model is null)
            {
                return;
            }

            DurationSeconds = model.DurationSeconds;
            // The model's ProtocolAdaptersWarnings feed the JSON key warnings; a null list stays
            // null, otherwise the views are built once into a list.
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
