/*
 * Wraps the result of checking whether an inventory search can start: a flag plus the protocol
 * adapters that are unavailable, each turned into an adapter config view.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class NetworkInventorySearchCheckResultView
    {
        public NetworkInventorySearchCheckResultView() { }
        public NetworkInventorySearchCheckResultView(InventoryCheckSearchResult model)
        {
            if (model is null)
            {
                return;
            }

            CanBestarted = model.CanBestarted;
            // No ToList here, so the projection is deferred: views are created afresh each time
            // the sequence is enumerated, for example during serialization, from the model
            // collection as it is at that moment. A null collection stays null.
            UnavailableProtocolAdapters = model.UnavailableProtocolAdapters?.Select(x =>
            new InventoryReportProtocolAdapterConfigView(x));
        }

        [JsonProperty("canBestarted")]
        [JsonPropertyName("canBestarted")]
        public bool CanBestarted { get; set; }

        [JsonProperty("unavailableProtocolAdapters")]
        [JsonPropertyName("unavailableProtocolAdapters")]
        public IEnumerable<InventoryReportProtocolAdapterConfigView> UnavailableProtocolAdapters { get; set; }
    }
}
